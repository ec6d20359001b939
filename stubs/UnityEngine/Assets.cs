// Stand-in for UnityEngine (Unity engine): art and data assets (Sprite, Texture2D, AudioClip, Material, Shader, Mesh,
// AnimationClip, RuntimeAnimatorController, Font, TextAsset), AssetBundle, Resources and ImageConversion.
// Every asset is a blank placeholder made here: no art files exist. Texture2D keeps real pixels set through
// SetPixel and encodes them; LoadImage reads only the size from a PNG/JPG header.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ARGB4444 = 2, RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        int m_Width, m_Height;
        Color[] m_Pixels; // null until a pixel is written: all clear

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new UnityException("Failed to create texture because of invalid parameters."); // as Unity's
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width cannot be set; use Resize."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height cannot be set; use Resize."); } }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            // Out-of-range coordinates are always clamped here and wrapMode is ignored, while
            // Unity clamps or repeats them by the texture's wrap mode.
            x = Math.Min(Math.Max(x, 0), m_Width - 1); y = Math.Min(Math.Max(y, 0), m_Height - 1); // clamp, as Unity's default wrap
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            if (m_Pixels == null) m_Pixels = new Color[m_Width * m_Height];
            m_Pixels[y * m_Width + x] = color;
        }

        /// <summary>
        /// Does nothing in this stub, while Unity's Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); this.format = format; m_Pixels = null;
            return true;
        }

        // Nothing is rendered by the stand-in: the screen reads back blank.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // Unity copies pixels from the active render target, while here a texture with no
            // pixels written stays clear and otherwise the source rect turns opaque black.
            if (m_Pixels == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
        }

        internal void SetSizeFromImage(int w, int h) { m_Width = w; m_Height = h; m_Pixels = null; }
        internal Color[] RawPixels { get { return m_Pixels; } }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { texture = new Texture2D(1, 1); rect = new Rect(0f, 0f, 1f, 1f); pivot = new Vector2(0.5f, 0.5f); }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; } // in pixels, as Unity's

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        /// <summary>
        /// Always true and frees nothing here, while Unity reports whether the audio data was
        /// unloaded.
        /// </summary>
        public bool UnloadAudioData() { return true; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                // Ids here count up from 1 in first-request order, so they differ from Unity's,
                // though one name still gives one id within a run.
                if (!s_Ids.TryGetValue(name ?? "", out var id)) s_Ids.Add(name ?? "", id = s_Ids.Count + 1);
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
        }
        public Shader shader { get; set; }
        public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }
        public float GetFloat(int nameID) { return m_Floats.TryGetValue(nameID, out var v) ? v : 0f; }
    }

    public sealed class Mesh : Object { }

    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public override string ToString() { return text; }
    }

    // An AssetBundle here is only an opened file: content is read from views, never from bundles.
    public sealed class AssetBundle : Object
    {
        internal string m_Path;
        /// <summary>
        /// The crc and offset arguments are ignored here, while Unity checks the CRC and starts
        /// reading at the offset.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var req = new AssetBundleCreateRequest();
            StandIn.Views.Schedule(() =>
            {
                if (File.Exists(path)) req.m_Bundle = new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
                else Debug.LogError("Unable to open archive file: " + path);
                req.Complete();
                return true;
            });
            return req;
        }
        /// <summary>
        /// unloadAllLoadedObjects is ignored here, while in Unity true also destroys the objects
        /// loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    // Resources folders are Assets/Resources/<path>.<ext> (TextAsset only: there is no art).
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!typeof(TextAsset).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(Object)) return null;
            string dir = Path.Combine(StandIn.Settings.AssetsPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
            return null;
        }

        /// <summary>
        /// Completes when the scheduled callback runs and unloads nothing, while Unity frees assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new StandIn.ViewsOperation();
            StandIn.Views.Schedule(() => { op.Complete(); return true; });
            return op;
        }
    }

    public static class ImageConversion
    {
        // Reads the size from a PNG or JPG header; the pixels stay blank. Other data fails, as Unity's.
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
        /// <summary>
        /// markNonReadable is ignored here, while Unity's LoadImage also fills the pixels and, when
        /// it is true, makes them unreadable from script.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.SetSizeFromImage(BE32(data, 16), BE32(data, 20));
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        tex.SetSizeFromImage((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += 2; continue; }
                    i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                }
            }
            return false;
        }

        static int BE32(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        // A real PNG of the texture's pixels (RGBA, 8 bit).
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.RawPixels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--) // PNG rows run top-down, Unity's bottom-up
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = px == null ? new Color(0f, 0f, 0f, 0f) : px[y * w + x];
                        row[1 + x * 4] = B(c.r); row[2 + x * 4] = B(c.g); row[3 + x * 4] = B(c.b); row[4 + x * 4] = B(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var o = new MemoryStream();
            o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            PutBE32(ihdr, 0, w); PutBE32(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr);
            Chunk(o, "IDAT", raw.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        // A valid baseline JPG of the texture's size; its content is one flat grey (the stand-in renders nothing).
        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }
        /// <summary>
        /// quality is ignored in this stub, while Unity uses it, from 1 to 100, to set the
        /// compression.
        /// </summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            int w = Math.Max(1, tex.width), h = Math.Max(1, tex.height);
            var o = new MemoryStream();
            o.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
            var dqt = new byte[65]; for (int i = 1; i < 65; i++) dqt[i] = 1;
            Segment(o, 0xDB, dqt);
            Segment(o, 0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 });
            // One-symbol Huffman tables: DC category 0 and AC end-of-block, each coded as the single bit 0.
            var table = new byte[18]; table[1] = 1;
            table[0] = 0x00; Segment(o, 0xC4, table);
            table[0] = 0x10; Segment(o, 0xC4, table);
            Segment(o, 0xDA, new byte[] { 1, 1, 0x00, 0, 63, 0 });
            long blocks = (long)((w + 7) / 8) * ((h + 7) / 8);
            long bits = blocks * 2;
            var scan = new byte[(bits + 7) / 8];
            if (bits % 8 != 0) scan[scan.Length - 1] = (byte)(0xFF >> (int)(bits % 8)); // pad with 1 bits
            o.Write(scan, 0, scan.Length);
            o.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return o.ToArray();
        }

        static byte B(float v) { return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f); }
        static void PutBE32(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

        static void Segment(Stream o, byte marker, byte[] body)
        {
            o.WriteByte(0xFF); o.WriteByte(marker);
            o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2));
            o.Write(body, 0, body.Length);
        }

        static uint[] s_Crc;
        static void Chunk(Stream o, string type, byte[] data)
        {
            var len = new byte[4]; PutBE32(len, 0, data.Length);
            o.Write(len, 0, 4);
            var td = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, td, 0);
            Array.Copy(data, 0, td, 4, data.Length);
            o.Write(td, 0, td.Length);
            if (s_Crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_Crc = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (var b in td) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            crc ^= 0xFFFFFFFFu;
            var cb = new byte[4]; PutBE32(cb, 0, (int)crc);
            o.Write(cb, 0, 4);
        }
    }
}
