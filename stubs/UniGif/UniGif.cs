// Stand-in for UniGif (GIF decoder for Unity): reads a GIF's size, loop count and frame count; the frames are blank placeholder textures.
using System.Collections.Generic;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D texture2d;

        public GifTexture(Texture2D texture2d) { this.texture2d = texture2d; }
    }

    /// <summary>
    /// Walks the GIF blocks: the logical screen gives width and height, every image block one frame (a blank
    /// texture of the screen size), the NETSCAPE2.0 block the loop count (0 = for ever; -1 when absent).
    /// Returns null for data that is not a GIF or ends early.
    /// </summary>
    public static List<GifTexture> GetTextureList(byte[] bytes, out int width, out int height, out int loopCount,
        FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
    {
        width = 0; height = 0; loopCount = -1;
        if (bytes == null || bytes.Length < 13 || bytes[0] != 'G' || bytes[1] != 'I' || bytes[2] != 'F') return null;
        width = bytes[6] | (bytes[7] << 8);
        height = bytes[8] | (bytes[9] << 8);
        int pos = 13;
        if ((bytes[10] & 0x80) != 0) pos += 3 * (1 << ((bytes[10] & 7) + 1));
        int frames = 0;
        while (pos < bytes.Length)
        {
            byte block = bytes[pos++];
            if (block == 0x3B) break;
            if (block == 0x2C)
            {
                if (pos + 9 > bytes.Length) return null;
                byte packed = bytes[pos + 8];
                pos += 9;
                if ((packed & 0x80) != 0) pos += 3 * (1 << ((packed & 7) + 1));
                pos++; // LZW minimum code size
                if (!SkipSubBlocks(bytes, ref pos)) return null;
                frames++;
            }
            else if (block == 0x21)
            {
                if (pos >= bytes.Length) return null;
                byte label = bytes[pos++];
                if (label == 0xFF && pos + 12 <= bytes.Length && bytes[pos] == 11 &&
                    System.Text.Encoding.ASCII.GetString(bytes, pos + 1, 11) == "NETSCAPE2.0")
                {
                    int sub = pos + 12;
                    if (sub + 3 < bytes.Length && bytes[sub] >= 3 && bytes[sub + 1] == 1)
                        loopCount = bytes[sub + 2] | (bytes[sub + 3] << 8);
                }
                if (!SkipSubBlocks(bytes, ref pos)) return null;
            }
            else return null;
        }
        if (debugLog) Debug.Log("UniGif: " + width + "x" + height + ", frames " + frames + ", loop " + loopCount);
        var list = new List<GifTexture>();
        for (int i = 0; i < frames; i++)
            list.Add(new GifTexture(new Texture2D(width, height) { filterMode = filterMode, wrapMode = wrapMode }));
        return list;
    }

    static bool SkipSubBlocks(byte[] bytes, ref int pos)
    {
        while (pos < bytes.Length)
        {
            int size = bytes[pos++];
            if (size == 0) return true;
            pos += size;
        }
        return false;
    }
}
