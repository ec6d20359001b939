/*
 * Translates Chinese UI strings through a lookup table. Translate turns runs of digits into
 * circled-number placeholders to build the lookup key, takes the first translation found, then
 * puts the original digits back where those placeholders appear. TranslateWithArgs translates a
 * format string and each argument before formatting. TextI18N sends each text assignment, and the
 * initial text in play mode, through Translate. BitConverterWithoutGC writes numbers into a byte
 * array the caller supplies.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class I18N
{
    /// <summary>
    /// Until TR is assigned, Translate returns every string unchanged.
    /// </summary>
    public static TranslateData.Root TR = null;
    public static string Translate(string keyText)
    {
        if (keyText == null || !HasChinese(keyText) || TR == null)
        {
            return keyText;
        }

        // counter numbers the extracted values, so the first run becomes ① and the second ②.
        int counter = -1;
        int specialSign = -100;
        List<char> key = new List<char>();
        List<string> values = new List<string>();
        List<char> valueCache = new List<char>();
        for (int i = 0; i < keyText.Length; i++)
        {
            char txt = keyText[i];
            if ((txt >= '0' && txt <= '9') || txt == '%' || txt >= '①'  && txt <= '⑩')
            {
                // Characters within six positions after the last '#', or right after '{', stay
                // literal in the key, so format markers like {0} survive as written.
                if (i - specialSign <= 6 || i != 0 && keyText[i - 1] == '{')
                {
                    key.Add(txt);
                }
                else
                {
                    // A digit run gets one placeholder: "第12关" gives key "第①关" and values ["12"].
                    if (valueCache.Count == 0)
                    {
                        counter++;
                        key.Add((char)(counter + '①'));
                    }
                    valueCache.Add(txt);
                }
            }
            else
            {
                if (txt == '#')
                {
                    specialSign = i;
                }

                if (valueCache.Count > 0)
                {
                    values.Add(new string(valueCache.ToArray()));
                    valueCache.Clear();
                }
                key.Add(txt);
            }
        }
        // This flushes a digit run that ends the string.
        if (valueCache.Count > 0)
        {
            values.Add(new string(valueCache.ToArray()));
            valueCache.Clear();
        }
        string keyStr = new string(key.ToArray());
        if (!TR.Table.ContainsKey(keyStr))
        {
            return keyText;
        }
        // Only the first entry of Translate is used.
        string result = TR.Table[keyStr].Translate[0];
        if (values.Count == 0)
        {
            return result;
        }
        key.Clear();
        for (int i = 0; i < result.Length; i++)
        {
            char txt = result[i];
            if (txt >= '①' && txt <= '⑩')
            {
                // ① maps back to values[0], so a translation "Level ①" with values ["12"] yields
                // "Level 12".
                counter = txt - '①';
                string v = values[counter];
                for (int j = 0; j < v.Length; j++)
                {
                    key.Add(v[j]);
                }
            }
            else
            {
                key.Add(txt);
            }
        }
        return new string(key.ToArray());
    }
    public static string TranslateWithArgs(string main, params string[] args)
    {
        main = Translate(main);
        List<string> newArgs = new List<string>();
        foreach (string arg in args)
        {
            newArgs.Add(Translate(arg));
        }
        return string.Format(main, newArgs.ToArray());
    }
    /// <summary>
    /// Only the range U+4E00 to U+9FBB counts.
    /// </summary>
    public static bool HasChinese(string str)
    {
        char[] chars = str.ToCharArray();
        foreach (char ch in chars)
        {
            //是文字
            if (ch >= 0x4e00 && ch <= 0x9fbb)
            {
                return true;
            }
        }
        return false;
    }

}

public class TextI18N : Text
{
    public override string text
    {
        get { return base.text; }
        set { base.text = I18N.Translate(value); }
    }

    protected override void Awake()
    {
        if (Application.isPlaying)
        {
            // Only in play mode is the serialized text translated, so the text saved in the editor
            // stays as it was.
            m_Text = I18N.Translate(text);
        }
        base.Awake();
    }
}

public static class BitConverterWithoutGC
{
    /// <summary>
    /// The value is written in the machine's native byte order into the first bytes of buffer. Each
    /// overload needs a buffer at least as long as its type: 2, 4, 8 or 4 bytes.
    /// </summary>
    public static unsafe void GetBytes(short value, byte[] buffer)
    {
        fixed (byte* ptr = buffer)
        {
            *(short*)ptr = value;
        }
    }

    public static unsafe void GetBytes(int value, byte[] buffer)
    {
        fixed (byte* ptr = buffer)
        {
            *(int*)ptr = value;
        }
    }

    public static unsafe void GetBytes(long value, byte[] buffer)
    {
        fixed (byte* ptr = buffer)
        {
            *(long*)ptr = value;
        }
    }

    public static unsafe void GetBytes(float value, byte[] buffer)
    {
        fixed (byte* ptr = buffer)
        {
            *(float*)ptr = value;
        }
    }
}
