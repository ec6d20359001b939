/*
 * Exercises the library calls the game relies on, with asynchronous work driven by GameBoot frame
 * loops: ResMgr loading, caching and catalog reloads, version resets, file, zip and texture
 * helpers, config parsing, planet geometry, slot and cache stores, bit conversions, CRC,
 * translation and platform calls. Tests that need the resource and file managers first boot to
 * Login, which also gives them a fresh data folder; pure helpers run without a boot. Tests that
 * change the platform or the culture restore it in finally, so the tests after them see the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Fenleno.Data;
using Fenleno.IO;
using Fenleno.ResManagement;
using Fenleno.Utils;
using Newtonsoft.Json;
using Torrevan.Data.Config;
using Torrevan.Display;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using Xunit;

namespace Torrevan.Tests
{
    /// <summary>The library calls the code offers, run as their callers run them, through the stand-ins.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Runs frames until the asynchronous load calls back with an asset; a load that never
        /// delivers ends in a failure at the frame cap.
        /// </summary>
        static GameObject Load(string address)
        {
            GameObject got = null;
            ResMgr.Instance.LoadAsync<GameObject>(address, (a, e, p) => got = a);
            GameBoot.FramesUntil(() => got != null, address);
            return got;
        }

        [Fact]
        public void ResMgrSharesALoadCachesItAndLoadsAgainAfterARelease()
        {
            GameBoot.ToLogin();
            var got = new List<GameObject>();
            // Two requests for one address, made before either completes, share one load, so both
            // callbacks receive the same object.
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => got.Add(a));
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => got.Add(a));
            GameBoot.FramesUntil(() => got.Count == 2, "both callbacks");
            ResMgr.Instance.LoadAsync<GameObject>("UI/P_PanelTip.prefab", (a, e, p) => got.Add(a)); // at once, from the cache
            // A count of 3 right after the call shows that the cached path calls back
            // synchronously, with no frame in between.
            Assert.True(got.Count == 3 && got.All(g => g == got[0]));
            ResMgr.Instance.ReleaseAsset("UI/P_PanelTip.prefab");
            // Once the asset is released, the address loads anew and yields a different instance.
            Assert.NotSame(got[0], Load("UI/P_PanelTip.prefab"));

            // A failed load reports its error and is not cached: the next request loads again.
            var errors = new List<string>();
            for (int i = 1; i <= 2; i++)
            {
                ResMgr.Instance.LoadAsync<GameObject>("UI/NoSuch.prefab", (a, e, p) => errors.Add(e));
                // Checked before any frame runs: a failed load reports only asynchronously, and on
                // the second pass exactly one error already exists from the first.
                Assert.Equal(i - 1, errors.Count);
                GameBoot.FramesUntil(() => errors.Count == i, "failed load " + i);
            }
            // The second error names the address, which shows the retry produced its own failure
            // report rather than a cached one.
            Assert.Contains("UI/NoSuch.prefab", errors[1]);
        }

        [Fact]
        public void ResMgrKeepsAnAssetTheNewSceneTakesFromTheCache()
        {
            GameBoot.ToLogin();
            var got = new List<GameObject>();
            ResMgr.LoadAssetDelegate<GameObject> take = (a, e, p) => got.Add(a);
            // The asset is hosted by any scene, with release timed to entering a scene, so a scene
            // change could drop it.
            ResMgr.Instance.LoadAsync("UI/P_PanelTip.prefab", take, null, ResMgr.HostedAsset.RELEASE_SCENE_ANY, ResMgr.AssetReleaseTiming.SceneOnEnter);
            GameBoot.FramesUntil(() => got.Count == 1, "the first load");
            string sceneError = null;
            ResMgr.Instance.LoadScene("NextScene", e => sceneError = e, null); // the stand-in catalog holds no scene: only the sets move
            // The scene load fails, but its callback still marks the point where the asset sets
            // have moved to the new scene.
            GameBoot.FramesUntil(() => sceneError != null, "the scene load");
            ResMgr.Instance.LoadAsync("UI/P_PanelTip.prefab", take); // the new scene takes it from the cache
            // Releasing the new scene's assets at its enter timing must not drop a prefab that
            // scene took from the cache; the next request still returns the same object.
            ResMgr.Instance.ReleaseSceneAssets("NextScene", ResMgr.AssetReleaseTiming.SceneOnEnter);
            ResMgr.Instance.LoadAsync("UI/P_PanelTip.prefab", take);
            Assert.True(got.Count == 3 && got.All(g => g == got[0])); // still cached
        }

        [Fact]
        public void LoadSpriteAsyncKeepsTheImageHiddenUntilItsSpriteArrives()
        {
            GameBoot.ToLogin();
            var icon = new GameObject("icon").AddComponent<UnityEngine.UI.Image>();
            var missing = new GameObject("missing").AddComponent<UnityEngine.UI.Image>();
            // Alpha starts at 0, so the check below can see LoadSpriteAsync bring it back once the
            // sprite arrives.
            icon.color = new Color(1, 0, 0, 0);
            string error = null;
            ResMgr.Instance.LoadSpriteAsync("UI_Card_1", icon);
            ResMgr.Instance.LoadSpriteAsync("UI_NoSuchSprite", missing, true, (a, e, p) => error = e);
            // The missing image started with the default opaque color, so alpha 0 here shows that
            // the call hides the image at once, before any frame.
            Assert.Equal(0f, missing.color.a);
            GameBoot.FramesUntil(() => icon.sprite != null && error != null, "the sprites");
            Assert.Equal(new Color(1, 0, 0, 1), icon.color); // alpha 0 comes back as 1
            // A failed sprite load leaves the image hidden instead of showing it without a sprite.
            Assert.Equal(0f, missing.color.a);
        }

        [Fact]
        public void CatalogReloadTakesDownloadedFilesUntilTheVersionIsReset()
        {
            GameBoot.ToLogin();
            // A file placed under the download folder at an address's path should take precedence
            // over the shipped prefab after a reload.
            string download = UpdateMgr.Instance.DownloadResPath;
            Directory.CreateDirectory(download + "/UI");
            File.WriteAllText(download + "/UI/P_PanelTip.prefab", "{\"name\": \"Downloaded\"}");
            bool done = false;
            // Reloading with a version makes later loads resolve that address to the downloaded
            // file.
            ResMgr.Instance.ReloadCatalog(() => done = true, "0.0.0.1");
            GameBoot.FramesUntil(() => done, "the reload");
            Assert.Equal("Downloaded", Load("UI/P_PanelTip.prefab").name);

            // A downloaded catalog of the version replaces the shipped one.
            File.WriteAllText(ResMgr.Instance.GetDownloadedCatalogPath("0.0.0.2"), "{\"Tip\": \"UI/P_PanelTip.prefab\"}");
            done = false;
            ResMgr.Instance.ReloadCatalog(() => done = true, "0.0.0.2");
            GameBoot.FramesUntil(() => done, "the downloaded catalog");
            Assert.Equal("Downloaded", Load("Tip").name);

            // A catalog that fails to load still calls back, and the last one's keys still resolve.
            File.WriteAllText(ResMgr.Instance.GetDownloadedCatalogPath("0.0.0.3"), "{\"Tip\": {\"type\": \"NoSuchType\"}}");
            done = false;
            ResMgr.Instance.ReloadCatalog(() => done = true, "0.0.0.3");
            GameBoot.FramesUntil(() => done, "the failed catalog");
            Assert.Equal("Downloaded", Load("Tip").name);

            done = false;
            // Resetting the resource version deletes the download folder, after which the shipped
            // prefab loads again.
            UpdateMgr.Instance.ResetResVersion(() => done = true);
            GameBoot.FramesUntil(() => done, "the reset");
            Assert.False(Directory.Exists(download + "/UI"));
            Assert.NotEqual("Downloaded", Load("UI/P_PanelTip.prefab").name);
        }

        [Fact]
        public void FileToolPathsCopyListGzipAndZip()
        {
            GameBoot.ToLogin();
            string sa = Application.streamingAssetsPath, data = Application.persistentDataPath;
            // Streaming-asset URLs put the file scheme in front of the absolute folder path.
            Assert.Equal("file://" + sa + "/Config/version.bytes", FileTool.GetStreamingAssetsPathUrl("Config/version.bytes"));

            // Copied as a phone does, out of the package through a jar: URL; a missing file still counts as done.
            bool? ok = null, refused = null;
            var platform = StandIn.Settings.Platform;
            // Switching to Android sends the copier down its URL-reading path; finally restores
            // the platform even if a call throws.
            StandIn.Settings.Platform = RuntimePlatform.Android;
            try
            {
                // The list includes a missing file, yet the batch is expected to report true.
                StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes", "Config/No.bytes" }, data + "/copy", b => ok = b);
                // A second batch issued before the first has finished is expected to report false;
                // refused stores the negation, so true means it was turned down.
                StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes" }, data + "/copy", b => refused = !b);
                GameBoot.FramesUntil(() => ok != null, "the copy");
            }
            finally { StandIn.Settings.Platform = platform; }
            Assert.True(ok == true && refused == true);
            Assert.Equal(File.ReadAllBytes(sa + "/Config/version.bytes"), File.ReadAllBytes(data + "/copy/Config/version.bytes"));

            // UnZipFile takes a path relative to streaming assets and inflates it, so the text
            // begins with the version table's first key.
            Assert.StartsWith("{\"commitId\"", Encoding.UTF8.GetString(FileTool.UnZipFile("Config/version.bytes"))); // gzip
            // The extension filter is given in upper case and still finds the lower-case .bytes
            // file.
            Assert.Contains(sa + "/Config/version.bytes", FileTool.ListFiles(sa, new[] { "BYTES" }));
            // Assert.Throws matches the exact type, so a missing folder must throw a plain
            // Exception, not a subtype.
            Assert.Throws<Exception>(() => FileTool.ListFiles(sa + "/NoSuchDir", null));

            Directory.CreateDirectory(data + "/src/sub");
            // Non-ASCII text checks that the zip round trip keeps the UTF-8 content intact.
            File.WriteAllText(data + "/src/sub/a.txt", "矿A");
            // Entry names are relative to the zipped folder, so the file reads back as sub/a.txt.
            FileTool.ZipDir(data + "/src", data + "/z/src.zip");
            Assert.Equal("矿A", FileTool.ReadZipFileText(data + "/z/src.zip", "sub/a.txt"));
            var progress = new List<float>();
            // UnZipDir is a coroutine, so it runs on TextureTool's behaviour; a progress value of
            // 1 marks the end.
            TextureTool.Instance.StartCoroutine(FileTool.UnZipDir(data + "/z/src.zip", data + "/out", (p, f) => progress.Add(p), true));
            GameBoot.FramesUntil(() => progress.Contains(1f), "the unzip");
            Assert.Equal("矿A", File.ReadAllText(data + "/out/sub/a.txt"));
        }

        [Fact]
        public void UnZipDirSkipsAnEntryOutsideItsFolder()
        {
            GameBoot.ToLogin();
            string data = Application.persistentDataPath;
            using (var z = ZipFile.Open(data + "/evil.zip", ZipArchiveMode.Create))
            {
                // Extracted by its raw name, this entry would land in the parent of the out
                // folder.
                z.CreateEntry("../evil.txt");
                z.CreateEntry("good.txt");
            }
            var unzip = FileTool.UnZipDir(data + "/evil.zip", data + "/out", null, false);
            // With no progress callback, the enumerator is drained by hand and needs no frames.
            while (unzip.MoveNext()) { }
            Assert.True(File.Exists(data + "/out/good.txt"));
            // The ordinary entry is extracted, while nothing appears in the parent folder.
            Assert.False(File.Exists(data + "/evil.txt"));
        }

        // A file only in the persistent data folder is found.
        [Fact]
        public void FileToolFindsADownloadedFile()
        {
            GameBoot.ToLogin();
            string data = Application.persistentDataPath;
            File.WriteAllText(data + "/got.txt", "矿");
            // Given an absolute path into persistent data, GetFileBytes reads that file directly.
            Assert.Equal("矿", Encoding.UTF8.GetString(FileTool.GetFileBytes(data + "/got.txt")));
        }

        [Fact]
        public void CopyFilesPutsAFileFromOutsideSrcPathInDstPathByItsName()
        {
            string dir = Directory.CreateTempSubdirectory("torrevan-test-").FullName.Replace('\\', '/');
            Directory.CreateDirectory(dir + "/src/sub");
            Directory.CreateDirectory(dir + "/other");
            File.WriteAllText(dir + "/src/sub/a.txt", "A");
            File.WriteAllText(dir + "/other/b.txt", "B");
            // The third argument is the source root: a file under it keeps its relative path
            // inside dst, while a file outside it lands in dst under its bare name.
            FileTool.CopyFiles(new[] { dir + "/src/sub/a.txt", dir + "/other/b.txt" }, dir + "/dst", dir + "/src");
            Assert.Equal("A", File.ReadAllText(dir + "/dst/sub/a.txt"));
            Assert.Equal("B", File.ReadAllText(dir + "/dst/b.txt"));
            // Copying leaves the outside file where it was.
            Assert.Equal("B", File.ReadAllText(dir + "/other/b.txt"));
        }

        // A batch whose files cannot be saved fails once; the next batch copies and finishes on its own count.
        [Fact]
        public void StreamingAssetsCopyFailsOnceAndTheNextBatchFinishes()
        {
            GameBoot.ToLogin();
            string data = Application.persistentDataPath;
            // A plain file named taken prevents a folder of that name from being created, so every
            // write in the first batch fails.
            File.WriteAllText(data + "/taken", "");
            var results = new List<bool>();
            StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes", "Config/ConstData.bytes" }, data + "/taken", b => results.Add(b));
            GameBoot.FramesUntil(() => results.Count > 0, "the failed copy");
            StreamingAssetFileCopyer.CopyStreamingAssetsFile(new[] { "Config/version.bytes" }, data + "/copy", b => results.Add(b));
            GameBoot.FramesUntil(() => results.Count > 1, "the second copy");
            // The extra frames make sure the failed batch does not report a second result late.
            GameBoot.Frames(3);
            Assert.Equal(new[] { false, true }, results);
            Assert.True(File.Exists(data + "/copy/Config/version.bytes"));
        }

        // A bundle load that ResMgr.Clear cancels in flight and that finds no file still completes, as failed.
        [Fact]
        public void ABundleLoadClearedInFlightCompletesAsFailed()
        {
            GameBoot.ToLogin();
            bool? status = null;
            // The location points at a bundle file that does not exist in persistent data.
            var location = new ResourceLocation("NoSuch.bundle", Application.persistentDataPath + "/NoSuch.bundle", typeof(IAssetBundleResource), null);
            Action<object, bool, Exception> complete = (r, ok, e) => status = ok;
            // ProvideHandle is built by reflection through its non-public constructor, from the
            // location and a completion callback that records the success flag.
            var handle = (ProvideHandle)Activator.CreateInstance(typeof(ProvideHandle), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, new object[] { location, complete, null }, null);
            new FenlenoAssetBundleProvider().Provide(handle);
            // Clear runs right after Provide, while the load is still in flight.
            ResMgr.Instance.Clear();
            GameBoot.FramesUntil(() => status != null, "the canceled load");
            Assert.False(status);
        }

        [Fact]
        public void TextureToolLoadsPicturesAndGifsAndTakesScreenshots()
        {
            GameBoot.ToLogin();
            string data = Application.persistentDataPath, png = data + "/head.png", gif = data + "/a.gif";
            // A 4 by 3 PNG written to disk serves as the source behind a file URL.
            File.WriteAllBytes(png, new Texture2D(4, 3).EncodeToPNG());
            Sprite sprite = null;
            TextureTool.LoadImageByUrl(new GameObject("portrait").AddComponent<UnityEngine.UI.Image>(), "file://" + png, callBack: s => sprite = s);
            GameBoot.FramesUntil(() => sprite != null, "the image");
            Assert.Equal((4, 3), (sprite.texture.width, sprite.texture.height));
            // The cached copy is trusted once a second download matched it: the third call needs no source.
            var got = new List<Texture2D>();
            // The same head picture is fetched three times; the file is deleted before the third
            // fetch, so only the cached copy can serve it.
            for (int i = 1; i <= 3; i++)
            {
                if (i == 3) File.Delete(png);
                TextureTool.GetPlayerHeadIconTexture("u1", "file://" + png, (t, tag, f) => got.Add(t));
                GameBoot.FramesUntil(() => got.Count == i, "picture " + i);
            }
            Assert.All(got, t => Assert.Equal((4, 3), (t.width, t.height)));
            // The value stored under a key made of "Crc" and the user id shows how the cached copy
            // was verified.
            Assert.Equal(1, PlayerPrefs.GetInt("Crcu1"));

            File.WriteAllBytes(gif, new byte[] { 71, 73, 70, 56, 57, 97, 5, 0, 7, 0, 0, 0, 0, 0x2C, 0, 0, 0, 0, 5, 0, 7, 0, 0, 2, 2, 0x44, 1, 0, 0x3B });
            Texture2D first = null;
            // The format is passed as gif; the decoded texture is checked against the expected 5
            // by 7 size.
            TextureTool.GetPictureTexture("file://" + gif, "", "gif", (t, tag, f) => first = t, "g");
            GameBoot.FramesUntil(() => first != null, "the gif");
            Assert.Equal((5, 7), (first.width, first.height));

            // A 100 by 50 region is captured as shot.jpg in persistent data; the file appears
            // asynchronously, then LoadImage confirms it decodes at that size.
            TextureTool.CaptureScreenshot(new Rect(0, 0, 100, 50), false, "shot.jpg");
            GameBoot.FramesUntil(() => File.Exists(data + "/shot.jpg"), "the screenshot");
            var shot = new Texture2D(1, 1);
            Assert.True(shot.LoadImage(File.ReadAllBytes(data + "/shot.jpg")));
            Assert.Equal((100, 50), (shot.width, shot.height));
        }

        [Fact]
        public void VersionsCompareAndAListStopsAtABadNumber()
        {
            // Versions compare part by part as numbers, so 10 ranks above 9, which a string
            // comparison would get wrong.
            Assert.Equal(1, UpdateMgr.CompareVersion("1.0.10", "1.0.9"));
            // The next version increments the last part only.
            Assert.Equal("1.0.0.2", ResMgr.GetNextVersion("1.0.0.1"));
            Assert.Equal(new[] { 1, 0, 0 }, "1,x,3".SplitToIntArray(',')); // stops at the bad one
        }

        [Fact]
        public void TimeToolShowsTheBuildDateInBeijingTime()
        {
            GameBoot.ToLogin();
            ApplicationVersionCfgData version = default;
            string error = "none";
            // The error starts at a marker value, so any callback ends the wait, even one that
            // reports a null error.
            ConfigTool.LoadConfigAsync<ApplicationVersionCfgData>("version", (v, e, p) => { version = v; error = e; });
            GameBoot.FramesUntil(() => error != "none", "the version table");
            Assert.Equal("2026/08/01 08:00", version.GetLastCommitDate());
            // Timestamp 0 falls at 08:00 in UTC+8, so 16 hours less one millisecond remain until
            // midnight.
            Assert.Equal(16 * 3600 * 1000 - 1, TimeTool.GetLeftToEndOfDay(0));
        }

        [Fact]
        public void ConfigRowsReadAsTheTablesWriteThem()
        {
            // A worker price row with a plain integer count; a fractional attack interval.
            Assert.Equal(3, JsonConvert.DeserializeObject<SpawnWorkerCfgData>("{\"count\":3,\"cost\":\"40\"}", new SpawnWorkerCfgDataJsonConverter()).count);
            // A fractional value in the row must survive parsing into the float field.
            Assert.Equal(0.5f, ConfigTool.FromJson<List<ConstCfgData>>("[{\"attackInterval\":0.5}]")[0].attackInterval);
            // Another building's advance rows first: the building's own reached rows still multiply (2 * 3).
            var cfg = new TorrevanCfgData();
            // The row list is a private field, so reflection installs the rows directly.
            typeof(TorrevanCfgData).GetField("buildingAdvanceDataList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(cfg,
                ConfigTool.FromJson<List<BuildingAdvanceCfgData>>("[{\"id\":1,\"highestLevel\":10,\"goldMultiple\":5},{\"id\":0,\"highestLevel\":10,\"goldMultiple\":2},{\"id\":0,\"highestLevel\":25,\"goldMultiple\":3},{\"id\":0,\"highestLevel\":50,\"goldMultiple\":4}]"));
            // Level 30 passes building 0's rows for 10 and 25 but not the row for 50, and building
            // 1's row does not count.
            Assert.Equal((BigNumber)6, cfg.GetBuildingAdvanceDataGoldMultiple(0, 30));
            // A supply's decimal parameter on a device whose locale writes a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // German formatting uses a decimal comma, so this checks that "2.5" still parses to
            // 2.5 under that culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal(2.5f, new RandomSupplyCfgData { param = "2.5" }.ParamFloatValue); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void PlanetTurnsPolarAndCartesianIntoEachOther()
        {
            StandIn.Engine.Reset();
            var planet = new GameObject("Planet").AddComponent<Planet>();
            // At radius √2 the polar pair (-45, 90) maps to (1, 1, 0), and (3, 3, 0) maps back to
            // the same pair, so the distance from the centre does not enter the polar result.
            Assert.True(Vector3.Distance(new Vector3(1, 1, 0), planet.PolarToCartesian(new Vector2(-45, 90), (float)Math.Sqrt(2))) < 1e-4f);
            Assert.True((new Vector2(-45, 90) - planet.CartesianToPolar(new Vector3(3, 3, 0))).magnitude < 1e-3f);
            // Away from the origin: the point lies on the planet's surface, not offset by its position again.
            planet.transform.position = new Vector3(10, 0, 0);
            // With the planet at (10, 0, 0), the same polar point shifts by exactly that offset.
            Assert.True(Vector3.Distance(new Vector3(11, 1, 0), planet.PolarToCartesian(new Vector2(-45, 90), (float)Math.Sqrt(2))) < 1e-4f);
        }

        [Fact]
        public void DataGuardKeepsNamedAndFreedSlotsAcrossBlocks()
        {
            DataGuard.Init();
            var g = DataGuard.Instance;
            // Asking for a named slot again returns the same index.
            int gold = g.GetSlotIndex("gold");
            var slots = Enumerable.Range(0, 70).Select(i => g.GetSlotIndex()).Append(gold).Append(g.GetSlotIndex("gold")).ToList();
            Assert.Equal(71, slots.Distinct().Count()); // "gold" twice is one slot
            // Seventy unnamed slots plus one named slot exceed 64, so some indices must come from
            // a second block.
            Assert.Contains(slots, s => s >= 64); // a second block of 64
            g.SetInt(gold, -1234);
            g.SetFloat(slots[69], 2.5f);
            Assert.True(g.GetInt(gold, out int i) && i == -1234 && g.GetFloat(slots[69], out float f) && f == 2.5f);
            // A freed slot is handed out again by the next unnamed request.
            g.FreeSlot(slots[5]);
            Assert.Equal(slots[5], g.GetSlotIndex());
        }

        [Fact]
        public void DataCacheGivesBackEachTypeUntilRemoved()
        {
            var c = DataCache.Instance;
            // One key holds a long and a float side by side, and removing the key clears both.
            c.SetLong("k", -5000000000L);
            c.SetFloat("k", 0.25f);
            c.SetString("s", "金币");
            Assert.True(c.GetLong("k", out long l) && l == -5000000000L);
            Assert.True(c.GetFloat("k", out float f) && f == 0.25f);
            Assert.True(c.GetString("s", out string s) && s == "金币");
            c.Remove("k");
            Assert.False(c.GetLong("k", out _) || c.GetFloat("k", out _));
        }

        [Fact]
        public void MineConvertReusesTheBits()
        {
            // 0x3F800000 is the IEEE 754 single-precision bit pattern of 1.0.
            Assert.Equal(0x3F800000u, MineConvert.FloatToUInt(1f));
            Assert.Equal(1.5, MineConvert.LongToDouble(MineConvert.DoubleToLong(1.5)));
            // A negative float is converted first, so any bits it left behind would show in the
            // bool conversion that follows.
            MineConvert.FloatToUInt(-1f);
            Assert.Equal(1u, MineConvert.BoolToUInt(true)); // no bits left from before
            // A nonzero value does not always read as true: 256 reads false.
            Assert.False(MineConvert.UIntToBool(256));
        }

        [Fact]
        public void Crc16GivesTheXmodemCheckValue()
        {
            var crc = new Crc16();
            crc.Crc(Encoding.ASCII.GetBytes("123456789"));
            crc.Crc(new byte[2]); // bytes are shifted in: two zero bytes bring the CRC out
            Assert.Equal(0x31C3, crc.Value);
        }

        [Fact]
        public void I18NWithoutATableLeavesTextAsItIs()
        {
            StandIn.Engine.Reset();
            Assert.Null(I18N.TR); // nothing in the code loads one
            var text = new GameObject("t").AddComponent<TextI18N>();
            text.text = "金币+15%";
            // With no translation table loaded, TextI18N returns the assigned text unchanged.
            Assert.Equal("金币+15%", text.text);
        }

        [Fact]
        public void PlatformToolCopiesToTheClipboardOnlyOnAndroid()
        {
            var platform = StandIn.Settings.Platform;
            try
            {
                // Calls recorded by earlier tests are cleared, so the list shows only this test's
                // bridge calls.
                StandIn.AndroidBridge.Calls.Clear();
                // On the default platform the copy makes no bridge call, so only the Android call
                // ends up in the list.
                PlatformTool.CopyToClipboard("uid-1");
                StandIn.Settings.Platform = RuntimePlatform.Android;
                PlatformTool.CopyToClipboard("uid-2");
                Assert.Equal(new[] { "com.fenleno.yiduolib.Utils.copyToClipboard(uid-2)" }, StandIn.AndroidBridge.Calls);
            }
            finally { StandIn.Settings.Platform = platform; }
        }
    }
}
