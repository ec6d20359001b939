/*
 * Callback that reports an update check's result: its state, a version, a download size, error
 * text and a caller-supplied string.
 */
namespace Fenleno.ResManagement
{
    public delegate void CheckUpdateCallback( CheckUpdateState state, string version, uint needDownloadSize, string errorMsg, string userDefineStr );
}
