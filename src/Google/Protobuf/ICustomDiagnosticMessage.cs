/*
 * A message that supplies its own diagnostic string form through ToDiagnosticString.
 */
namespace Google.Protobuf
{
    public interface ICustomDiagnosticMessage : IMessage
    {
        string ToDiagnosticString();
    }
}
