using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Fenleno.Data;
using Fenleno.IO;
using Fenleno.ResManagement;
using Fenleno.Utils;
using Torrevan.Data.Config;
using Torrevan.Display;
using UnityEngine;
using Xunit;

namespace Torrevan.Tests
{
    /// <summary>The library calls the code offers, run as their callers run them, through the stand-ins.</summary>
    public class LibraryTests
    {
        [Fact]
        public void ResMgrSharesALoadCachesItReleasesItAndReportsAnUnknownAddress()
        {
            GameBoot.ToLogin();
            var got = new List<string>();
            GameObject first = null, second = null;
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => { first = a; got.Add("1" + p + e); }, "a");
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => { second = a; got.Add("2" + p + e); }, "b");
            Assert.Empty(got);
            GameBoot.FramesUntil(() => got.Count == 2, "both callbacks");
            Assert.Equal(new[] { "1a", "2b" }, got);
            Assert.Same(first, second);
            GameObject cached = null;
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => cached = a);
            Assert.Same(first, cached); // at once, from the cache

            ResMgr.Instance.ReleaseAsset("UI/P_PanelTip.prefab");
            GameObject again = null;
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => again = a);
            Assert.Null(again);
            GameBoot.FramesUntil(() => again != null, "a fresh load");
            Assert.NotSame(first, again);

            string error = null;
            int calls = 0;
            ResMgr.Instance.LoadAsync<GameObject>("UI/NoSuch.prefab", (a, e, p) => { error = e; calls++; Assert.Null(a); });
            GameBoot.FramesUntil(() => calls == 1, "the failed load");
            Assert.Contains("UI/NoSuch.prefab", error);
            ResMgr.Instance.LoadAsync<GameObject>("UI/NoSuch.prefab", (a, e, p) => calls++);
            Assert.Equal(1, calls); // not cached: tried again
            GameBoot.FramesUntil(() => calls == 2, "the second failed load");
        }

        [Fact]
        public void CatalogReloadTakesTheDownloadedCatalogAndFiles()
        {
            GameBoot.ToLogin();
            string download = UpdateMgr.Instance.DownloadResPath;
            Directory.CreateDirectory(download + "/UI");
            File.WriteAllText(download + "/UI/P_PanelTip.prefab", "{\"name\": \"Downloaded\"}");
            bool done = false;
            ResMgr.Instance.ReloadCatalog(() => done = true, "0.0.0.1");
            GameBoot.FramesUntil(() => done, "the reload");
            GameObject tip = null;
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => tip = a);
            GameBoot.FramesUntil(() => tip != null, "the downloaded view");
            Assert.Equal("Downloaded", tip.name);

            File.WriteAllText(ResMgr.Instance.GetDownloadedCataloglogPath("0.0.0.2"), "{\"Only\": \"" + StandIn.Settings.StreamingAssetsPath.Replace('\\', '/') + "/aa/UI/P_PanelTip.json\"}");
            Assert.False(ResMgr.Instance.IsResVersionValid("0.0.0.2", "0.0.0.1")); // no .hash yet
            done = false;
            ResMgr.Instance.ReloadCatalog(() => done = true, "0.0.0.2");
            GameBoot.FramesUntil(() => done, "the downloaded catalog");
            string error = null;
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelCheat.prefab", (a, e, p) => error = e);
            GameBoot.FramesUntil(() => error != null, "the old address failing");
        }

        [Fact]
        public void FileToolPathsCopyListGzipAndZip()
        {
            GameBoot.ToLogin();
            string sa = Application.streamingAssetsPath;
            Assert.Equal("file://" + sa + "/Config/version.bytes", FileTool.GetStreamingAssetsPathUrl("Config/version.bytes"));
            Assert.True(FileTool.IsStreamingAssetsPath(sa + "/aa/catalog.json"));
            Assert.Equal("a/b.txt", FileTool.GetFileName(Application.persistentDataPath + "/a/b.txt"));

            string dst = Application.persistentDataPath + "/copy";
            bool? ok = null;
            StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes", "Config/Missing.bytes" }, dst, b => ok = b);
            bool refused = true;
            StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes" }, dst, b => refused = !b);
            Assert.True(refused);
            GameBoot.FramesUntil(() => ok != null, "the copy");
            Assert.True(ok);
            Assert.Equal(File.ReadAllBytes(sa + "/Config/version.bytes"), File.ReadAllBytes(dst + "/Config/version.bytes"));
            Assert.False(File.Exists(dst + "/Config/Missing.bytes"));

            // gzip: the config tables are gzip of JSON.
            string json = Encoding.UTF8.GetString(FileTool.UnZipFile("Config/version.bytes"));
            Assert.StartsWith("{\"commitId\"", json);

            string[] listed = FileTool.ListFiles(sa + "/Config", new[] { "BYTES" });
            Assert.Contains(sa + "/Config/version.bytes", listed);
            Assert.Empty(FileTool.ListFiles(sa + "/Config", new string[0]));
            Assert.Throws<Exception>(() => FileTool.ListFiles(sa + "/NoSuchDir", null));

            string src = Application.persistentDataPath + "/src";
            Directory.CreateDirectory(src + "/sub");
            File.WriteAllText(src + "/sub/a.txt", "矿A");
            File.WriteAllText(src + "/b.meta", "x");
            Assert.Equal(1, FileTool.CopyDirectory(src, Application.persistentDataPath + "/src2"));
            string zip = Application.persistentDataPath + "/z/src.zip";
            FileTool.ZipDir(src, zip);
            Assert.Equal("矿A", FileTool.ReadZipFileText(zip, "sub/a.txt"));
            var progress = new List<float>();
            TextureTool.Instance.StartCoroutine(FileTool.UnZipDir(zip, Application.persistentDataPath + "/out", (p, f) => progress.Add(p), true));
            GameBoot.FramesUntil(() => progress.Contains(1f), "the unzip");
            Assert.Equal("矿A", File.ReadAllText(Application.persistentDataPath + "/out/sub/a.txt"));
        }

        [Fact]
        public void UnZipDirSkipsAnEntryOutsideItsFolder()
        {
            GameBoot.ToLogin();
            string zip = Application.persistentDataPath + "/evil.zip";
            using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = new System.IO.StreamWriter(z.CreateEntry("../evil.txt").Open())) w.Write("x");
                using (var w = new System.IO.StreamWriter(z.CreateEntry("good.txt").Open())) w.Write("y");
            }
            var e = FileTool.UnZipDir(zip, Application.persistentDataPath + "/out", null, false);
            while (e.MoveNext()) { }
            Assert.True(File.Exists(Application.persistentDataPath + "/out/good.txt"));
            Assert.False(File.Exists(Application.persistentDataPath + "/evil.txt"));
            Assert.Contains(GameBoot.Log, l => l.Contains("Entry Outside Dir:../evil.txt"));
        }

        [Fact]
        public void TextureToolLoadsPicturesGifAndScreenshots()
        {
            GameBoot.ToLogin();
            string png = Application.persistentDataPath + "/in/head.png";
            Directory.CreateDirectory(Path.GetDirectoryName(png));
            File.WriteAllBytes(png, new Texture2D(4, 3).EncodeToPNG());
            var got = new List<Texture2D>();
            for (int i = 0; i < 3; i++)
            {
                if (i == 2) File.Delete(png); // the third call reads the checked copy
                TextureTool.GetPlayerHeadIconTexture("u1", "file://" + png, (t, tag, f) => got.Add(t));
                GameBoot.FramesUntil(() => got.Count == i + 1, "picture " + i);
            }
            Assert.All(got, t => Assert.Equal((4, 3), (t.width, t.height)));
            Assert.Equal(1, PlayerPrefs.GetInt("Crcu1", 0));
            Assert.True(File.Exists(TextureTool.GetPortraitFullPath("platform", "PORTRAIT_u1")));

            // GIF: the first frame, re-encoded.
            string gif = Application.persistentDataPath + "/in/a.gif";
            File.WriteAllBytes(gif, new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 5, 0, 7, 0, 0, 0, 0,
                0x2C, 0, 0, 0, 0, 5, 0, 7, 0, 0, 2, 2, 0x44, 0x01, 0, 0x3B });
            Texture2D g = null;
            TextureTool.GetPictureTexture("file://" + gif, "", "gif", (t, tag, f) => g = t, "g");
            GameBoot.FramesUntil(() => g != null, "the gif");
            Assert.Equal((5, 7), (g.width, g.height));

            TextureTool.CaptureScreenshot(new Rect(0, 0, 100, 50), false, "shot.jpg");
            string shot = Application.persistentDataPath + "/shot.jpg";
            GameBoot.FramesUntil(() => File.Exists(shot), "the screenshot");
            var read = new Texture2D(1, 1);
            Assert.True(read.LoadImage(File.ReadAllBytes(shot)));
            Assert.Equal((100, 50), (read.width, read.height));
        }

        [Fact]
        public void StringToolComparesVersionsAndSplitsPairs()
        {
            Assert.Equal(1, UpdateMgr.CompareVersion("1.0.10", "1.0.9"));
            Assert.Equal(-1, UpdateMgr.CompareVersion(null, "1"));
            Assert.Equal("1.0.0.2", ResMgr.GetNextVersion("1.0.0.1"));
            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3 } }, StringTool.SplitToIntArray2("1,2;3"));
            Assert.Equal(new[] { 1, 0, 0 }, "1,x,3".SplitToIntArray(',')); // stops at the bad one
        }

        [Fact]
        public void TimeToolShowsTheBuildDateInBeijingTime()
        {
            GameBoot.ToLogin();
            ApplicationVersionCfgData version = default;
            string error = "none";
            ConfigTool.LoadConfigAsync<ApplicationVersionCfgData>("version", (v, e, p) => { version = v; error = e; });
            GameBoot.FramesUntil(() => error != "none", "the version table");
            Assert.Equal("2026/08/01 08:00", version.GetLastCommitDate());
            Assert.Equal(16 * 3600 * 1000 - 1, TimeTool.GetLeftToEndOfDay(0));
        }

        [Fact]
        public void PlanetTurnsPolarAndCartesianIntoEachOther()
        {
            StandIn.Engine.Reset();
            var planet = new GameObject("Planet").AddComponent<Planet>();
            Vector3 p = planet.PolarToCartesian(new Vector2(-45, 90), (float)Math.Sqrt(2));
            Assert.Equal(1f, p.x, 4);
            Assert.Equal(1f, p.y, 4);
            Assert.Equal(0f, p.z, 4);
            Vector2 polar = planet.CartesianToPolar(new Vector3(3, 3, 0));
            Assert.Equal(-45f, polar.x, 3);
            Assert.Equal(90f, polar.y, 3);
        }

        [Fact]
        public void DataGuardAndDataCacheGiveBackWhatWasStored()
        {
            DataGuard.Init();
            var g = DataGuard.Instance;
            int gold = g.GetSlotIndex("gold");
            Assert.Equal(gold, g.GetSlotIndex("gold"));
            g.SetInt(gold, -1234);
            var slots = Enumerable.Range(0, 70).Select(i => g.GetSlotIndex()).ToList();
            Assert.Equal(71, slots.Append(gold).Distinct().Count());
            Assert.Contains(slots, s => s >= 64);
            g.SetFloat(slots[69], 2.5f);
            g.SetBool(slots[0], true);
            Assert.True(g.GetInt(gold, out int i) && i == -1234);
            Assert.True(g.GetFloat(slots[69], out float f) && f == 2.5f);
            Assert.True(g.GetBool(slots[0], out bool b) && b);
            g.FreeSlot(slots[5]);
            Assert.Equal(slots[5], g.GetSlotIndex());
            Assert.Equal(-7, g.DecryptInt(g.EncryptInt(-7)));

            var c = DataCache.Instance;
            c.SetLong("l", -5000000000L);
            c.SetFloat("l", 0.25f);
            c.SetString("s", "金币");
            Assert.True(c.GetLong("l", out long l) && l == -5000000000L);
            Assert.True(c.GetFloat("l", out float f2) && f2 == 0.25f);
            Assert.True(c.GetString("s", out string s) && s == "金币");
            c.Remove("l");
            Assert.False(c.GetLong("l", out _));
            Assert.False(c.GetFloat("l", out _));
        }

        [Fact]
        public void MineConvertAndCrc16WorkOnBits()
        {
            Assert.Equal(0x3F800000u, MineConvert.FloatToUInt(1f));
            Assert.Equal(1f, MineConvert.UIntToFloat(0x3F800000u));
            Assert.Equal(1.5, MineConvert.LongToDouble(MineConvert.DoubleToLong(1.5)));
            MineConvert.FloatToUInt(-1f);
            Assert.Equal(1u, MineConvert.BoolToUInt(true));
            Assert.False(MineConvert.UIntToBool(256));

            var crc = new Crc16();
            crc.Crc(Encoding.ASCII.GetBytes("123456789"));
            crc.Crc(new byte[2]); // the shift-in form: two zero bytes flush the CRC out
            Assert.Equal(0x31C3, crc.Value); // CRC-16/XMODEM check value
            crc.Reset();
            Assert.Equal(0, crc.Value);
        }

        [Fact]
        public void I18NWithoutATableLeavesTextAsItIs()
        {
            StandIn.Engine.Reset();
            Assert.Null(I18N.TR);
            var text = new GameObject("t").AddComponent<TextI18N>();
            text.text = "金币+15%";
            Assert.Equal("金币+15%", text.text);
            Assert.Equal("a 金币 b", I18N.TranslateWithArgs("{0} 金币 {1}", "a", "b"));
        }

        [Fact]
        public void PlatformToolCopiesToTheClipboardOnlyOnAndroid()
        {
            var platform = StandIn.Settings.Platform;
            try
            {
                StandIn.AndroidBridge.Calls.Clear();
                PlatformTool.CopyToClipboard("uid-1");
                Assert.Empty(StandIn.AndroidBridge.Calls);
                StandIn.Settings.Platform = RuntimePlatform.Android;
                PlatformTool.CopyToClipboard("uid-1");
                Assert.Equal(new[] { "com.fenleno.yiduolib.Utils.copyToClipboard(uid-1)" }, StandIn.AndroidBridge.Calls);
            }
            finally
            {
                StandIn.Settings.Platform = platform;
            }
        }
    }
}
