/*
 * Unit tests for the Fenleno utility layer: BigNumber arithmetic and display, EventCenter listener
 * bookkeeping, and the string, math, time, reflection, camera and data helpers. The assembly
 * attribute turns off parallel test runs. These tests set process-wide state, such as
 * BigNumber.AbbrStartupDigit and CultureInfo.CurrentCulture, which tests running at the same time
 * would read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Fenleno.Data;
using Fenleno.Utils;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrevan.Tests
{
    public class BigNumberTests
    {
        [Fact]
        public void ArithmeticStaysExactForCurrency()
        {
            BigNumber gold = BigNumber.Parse("1000");
            // 1000 − 250 + 0.5 × 3 = 751.5; the increment then gives 752.5.
            gold = gold - 250 + new BigNumber(0.5) * 3;
            Assert.Equal(BigNumber.Parse("751.5"), gold);
            Assert.True(gold > 751 && gold < 752);
            gold++;
            Assert.Equal("752.5", gold.ToString("G"));
            // A large value written with "G" must parse back to the same number.
            Assert.Equal(BigNumber.Parse("1.5e12"), BigNumber.Parse("1.5e12").ToString("G") is string s ? BigNumber.Parse(s) : BigNumber.Zero);
        }

        [Fact]
        public void DisplayAbbreviatesFromTheStartupDigit()
        {
            // These statics are global. Abbreviation starts at the 6th digit with 3 digits per
            // unit, so 12345 (5 digits) shows in full, A stands for 10^5 (1.5e7 reads 150.00 A)
            // and B for 10^8.
            BigNumber.AbbrStartupDigit = 6;
            BigNumber.DigitsPerUnit = 3;
            Assert.Equal("12345", new BigNumber(12345).ToDisplayString());
            Assert.Equal("150.00 A", new BigNumber(1.5e7).ToDisplayString());
            Assert.Equal("1.50 B", new BigNumber(1.5e8).ToDisplayString());
            // unitExp 26 follows Z with AA.
            Assert.Equal("1.00 AA", new BigNumber(1, 5 + 26 * 3).ToDisplayString());
        }
    }

    public class EventCenterTests
    {
        private enum TestEvent { A, B }

        [Fact]
        public void BroadcastReachesListenersUntilRemoved()
        {
            var center = new EventCenter<TestEvent>();
            var got = new List<string>();
            CallBack<int> onA = v => got.Add("a" + v);
            center.AddListener(TestEvent.A, onA);
            center.AddListenerOnce(TestEvent.B, () => got.Add("b"));
            center.Broadcast(TestEvent.A, 1);
            center.Broadcast(TestEvent.B);
            // The second B broadcast reaches no one: the once-listener was dropped after the
            // first.
            center.Broadcast(TestEvent.B);
            center.RemoveListener(TestEvent.A, onA);
            center.Broadcast(TestEvent.A, 2);
            Assert.Equal(new[] { "a1", "b" }, got);

            // A listener that removes itself while the event is broadcast does not make the next one be skipped.
            CallBack<int> once = null;
            // The delegate is assigned after its variable is declared, so it can pass itself to
            // RemoveListener.
            once = v => { got.Add("once" + v); center.RemoveListener(TestEvent.A, once); };
            center.AddListener(TestEvent.A, once);
            center.AddListener(TestEvent.A, onA);
            center.Broadcast(TestEvent.A, 3);
            Assert.Equal(new[] { "a1", "b", "once3", "a3" }, got);
        }

        [Fact]
        public void ListenerRemovedByAnEarlierOneNeitherRunsNorRepeatsIt()
        {
            var center = new EventCenter<TestEvent>();
            var got = new List<string>();
            CallBack b = () => got.Add("b");
            CallBack<int> b1 = v => got.Add("b" + v);
            // The first listener removes b during the broadcast. b must not run, and "a" must not
            // be recorded twice.
            center.AddListener(TestEvent.A, () => { got.Add("a"); center.RemoveListener(TestEvent.A, b); });
            center.AddListener(TestEvent.A, b);
            center.Broadcast(TestEvent.A);
            // The cast picks the int-argument overload, so this listener is the same kind as b1.
            center.AddListener(TestEvent.B, (CallBack<int>)(v => { got.Add("a" + v); center.RemoveListener(TestEvent.B, b1); }));
            center.AddListener(TestEvent.B, b1);
            center.Broadcast(TestEvent.B, 1);
            Assert.Equal(new[] { "a", "a1" }, got);
        }

        private class Probe : MonoBehaviour
        {
            public int calls;
            public void Hit() { calls++; }
        }

        [Fact]
        public void TargetDestroyDropsEveryListenerTheTargetStillHas()
        {
            // recordTarget keeps each listener's target, so OnTargetDestroy can drop every plain
            // and once listener of that object.
            var center = new EventCenter<TestEvent> { recordTarget = true };
            var probe = new GameObject("probe").AddComponent<Probe>();
            center.AddListener(TestEvent.A, probe.Hit);
            center.AddListener(TestEvent.B, probe.Hit);
            center.AddListenerOnce(TestEvent.B, probe.Hit);
            center.RemoveListener(TestEvent.A, probe.Hit);
            center.OnTargetDestroy(probe);
            center.Broadcast(TestEvent.B);
            Assert.Equal(0, probe.calls);
        }
    }

    public class ToolTests
    {
        [Fact]
        public void StringToolSplitsNestedLists()
        {
            // '|' splits groups, ';' lists and ',' numbers: "1,2;3,4|5,6" gives
            // [[[1,2],[3,4]],[[5,6]]].
            int[][][] groups = StringTool.SplitToIntArray3("1,2;3,4|5,6");
            Assert.Equal(2, groups.Length);
            Assert.Equal(new[] { 3, 4 }, groups[0][1]);
            Assert.Equal(new[] { 5, 6 }, groups[1][0]);
            Assert.Equal(new[] { 7, 8 }, "7,8".SplitToIntArray(','));
            Assert.Equal("2500K", StringTool.NumToThousand(2500000));
        }

        [Fact]
        public void StringToolPadsNumbersAndEndsEveryLineWithCrlf()
        {
            // The number is raised by one and zero-padded: 4 gives "005" and 99 gives "100".
            Assert.Equal("005", StringTool.GetNumString(4, 3));
            Assert.Equal("100", StringTool.GetNumString(99, 3));
            // A bare \n becomes \r\n, while an existing \r\n stays single.
            Assert.Equal("a\r\n\r\nb\r\n", StringTool.ReplaceEndOfLine("a\n\nb\r\n"));
        }

        [Fact]
        public void MathToolReadsEveryDigitAndTheTopBit()
        {
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, MathTool.GetDigit(123456789));
            // 1 << 31 sets bit 31, the int sign bit.
            Assert.True(MathTool.CheckBitMask(1 << 31, 31));
        }

        [Fact]
        public void TimeToolTellsADaySpan()
        {
            // Seconds times 10,000,000 give 100-ns ticks. The start is 23:59:00, so 30 s stays in
            // the day and 120 s crosses midnight.
            long t0 = TimeTool.GetThisTimestampS(2026, 12, 13, 23, 59, 0) * 10000000;
            Assert.False(TimeTool.IsDaySpan(t0, t0 + 30 * 10000000L));
            Assert.True(TimeTool.IsDaySpan(t0, t0 + 120 * 10000000L));
        }

        [Fact]
        public void TimeToolTakesTheDeviceZoneAndCultureOut()
        {
            // The value is read before UtcNow, so it must lie within one second behind it.
            Assert.InRange(TimeTool.GetTimestampMS() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 0);
            var culture = CultureInfo.CurrentCulture;
            var yearFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // A year-first short date pattern on the current culture. The finally block restores
            // the previous culture even when an assertion fails.
            yearFirst.DateTimeFormat.ShortDatePattern = "yyyy/M/d";
            CultureInfo.CurrentCulture = yearFirst;
            try
            {
                Assert.Equal("01 月 01 日  08 时 00分", TimeTool.GetMonthAndDayTimeByTick(0));
#pragma warning disable CS0612
                Assert.StartsWith("01 月 1", TimeTool.GetDateString(15 * TimeSpan.TicksPerDay));
#pragma warning restore CS0612
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        private class Copied
        {
            public static List<int> shared = new List<int>();
            public int[] ids;
            public List<string> names;
        }

        [Fact]
        public void DeepCopyCopiesArraysAndListsButNotStatics()
        {
            var shared = Copied.shared;
            var copy = Tool.DeepCopyByReflection(new Copied { ids = new[] { 1, 2 }, names = new List<string> { "a", "b" } });
            Assert.Equal(new[] { 1, 2 }, copy.ids);
            Assert.Equal(new[] { "a", "b" }, copy.names);
            // The static field must still hold the same list object after the copy.
            Assert.Same(shared, Copied.shared);
        }

        [Fact]
        public void ViewportPointsOffTheGroundGiveZeroAndRotatedBoundsEncloseTheBox()
        {
            StandIn.Engine.Reset();
            var camera = new GameObject("camera").AddComponent<Camera>();
            // A new camera faces +z, so the view centre runs level with the ground at y = 0.
            camera.transform.position = new Vector3(0, 10, 0); // looking along z, level with the ground
            // Rays parallel to or above the ground miss it and yield Vector3.zero, in the array
            // overload too. A ray below the centre lands at y = 0.
            Assert.Equal(Vector3.zero, Tool.ConvertViewportToWorldPosition(camera, new Vector3(0.5f, 0.5f))); // parallel
            Assert.Equal(Vector3.zero, Tool.ConvertViewportToWorldPosition(camera, new Vector3(0.5f, 0.9f))); // above the horizon
            Assert.Equal(new[] { Vector3.zero }, Tool.ConvertViewportToWorldPosition(camera, new[] { new Vector3(0.5f, 0.9f) }, new Plane(Vector3.up, Vector3.zero)));
            Assert.Equal(0f, Tool.ConvertViewportToWorldPosition(camera, new Vector3(0.5f, 0.1f)).y, 3);

            var box = new GameObject("box").AddComponent<BoxCollider>();
            box.transform.rotation = Quaternion.Euler(0, 45, 0);
            Vector3 size = Tool.GetBounds(new Bounds(Vector3.zero, new Vector3(2, 1, 1)), box).size;
            // A 2×1×1 box turned 45° about y spans 2·cos45° + 1·sin45° = 3/√2 ≈ 2.121 along both x
            // and z.
            Assert.Equal(3 / (float)Math.Sqrt(2), size.x, 3);
            Assert.Equal(3 / (float)Math.Sqrt(2), size.z, 3);
        }

        [Fact]
        public void DataToolRoundTripsAndChecksums()
        {
            string json = "{\"gold\":\"1000\",\"name\":\"矿\"}";
            byte[] packed = DataTool.CompressAndEncodeStringIntoBytes(json);
            // The round trip must keep a string with a non-ASCII character intact.
            Assert.Equal(json, DataTool.DecodeAndDecompressBytesIntoString(packed));
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926L, DataTool.GetCrc32(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", DataTool.GetMd5String(Encoding.ASCII.GetBytes("123456")));
        }
    }
}
