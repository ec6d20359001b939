/*
 * Spreadsheet update modes: none, replace, merge, or add only new terms.
 */
namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms
    }
}
