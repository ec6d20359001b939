using System.Collections.Generic;

/// <summary>
/// The translation table that I18N.TR holds: Table maps a key text to its entry, and an entry's
/// Translate lists its translations, the first being the one used.
/// </summary>
public class TranslateData
{
    public class Item
    {
        public List<string> Translate;
    }

    public class Root
    {
        public Dictionary<string, Item> Table;
    }
}
