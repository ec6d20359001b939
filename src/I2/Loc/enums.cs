/*
 * TranslationFlag packs its values into a byte, and eLanguageDataFlags uses distinct shifted bits,
 * so flags of either enum can be combined with OR.
 */
using System;
using System.Xml.Serialization;

namespace I2.Loc
{
    public enum TranslationFlag : byte
    {
        Normal = 0x01,
        AutoTranslated = 0x02
    }
    #region General - Flags

    public enum eLanguageDataFlags
    {
        DISABLED = 1 << 0,
        KEEP_LOADED = 1 << 1,
        NOT_LOADED = 1 << 2
    }

    #endregion
}
