/*
 * Exposes a LanguageSourceData through SourceData, which can be both read and replaced.
 */
namespace I2.Loc
{
	public interface ILanguageSource
	{
        LanguageSourceData SourceData { get; set; }
	}
}
