/*
 * UI event ids with explicit values: language change is 0 and config load finish is 1.
 */
namespace Torrevan.UI
{
    public enum UIEvent
    {
        LanguageChange = 0,  
        ConfigLoadFinish = 1,
    }
}
