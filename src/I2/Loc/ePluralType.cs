/*
 * Plural categories from Zero through Plural, implicitly numbered zero to five.
 */
namespace I2.Loc
{
    #region Support Plurals

    public enum ePluralType
    {
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural
    }

    #endregion
}
