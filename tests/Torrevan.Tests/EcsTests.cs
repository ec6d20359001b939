/*
 * Runs the game's ECS systems inside a freshly booted world and checks their effects frame by
 * frame. Each test boots through GameBoot.Start and moves time only with the frame helpers, so
 * expected values are derived from the fixed frame step.
 */
using System.Linq;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using Xunit;
using static Torrevan.Tests.GameBoot;

namespace Torrevan.Tests
{
    /// <summary>The game's own systems in the world DefaultWorldInitialization makes as the game boots.</summary>
    public class EcsTests
    {
        [Fact]
        public void TimerSystemTicksEnabledTimersAndBufferTimers()
        {
            var em = Start().entityManager;
            Entity on = em.CreateEntity(typeof(TimerData)), off = em.CreateEntity(typeof(TimerData)), multi = em.CreateEntity();
            em.SetComponentData(on, new TimerData { enabled = true, duration = 100 });
            em.SetComponentData(off, new TimerData { enabled = false, duration = 100, elapsed = 3 });
            // Entries in one buffer tick on their own: index 0 is disabled, index 1 enabled, and
            // only index 1 should advance.
            var timers = em.AddBuffer<MultiTimerData>(multi);
            timers.Add(new MultiTimerData { enabled = false, duration = 100 });
            timers.Add(new MultiTimerData { enabled = true, duration = 100 });

            Frames(30);

            // Thirty frames at the fixed step give the expected elapsed time; the comparison uses
            // three decimals because the per-frame sums pick up float rounding.
            float dt = 30 * StandIn.Settings.FrameStep;
            Assert.Equal(dt, Get<TimerData>(on).elapsed, 3);
            // The disabled timer keeps its preset 3, so the system neither ticks it nor resets it.
            Assert.Equal(3f, Get<TimerData>(off).elapsed);
            Assert.Equal(0f, em.GetBuffer<MultiTimerData>(multi)[0].elapsed);
            Assert.Equal(dt, em.GetBuffer<MultiTimerData>(multi)[1].elapsed, 3);
        }

        [Fact]
        public void MiningSystemTakesHealthFromAMineBesideAWorker()
        {
            var w = Start();
            // A mine with an empty cell beside it.
            var (mineCell, cell) = All<MineData>().Select(m => Get<CellPosData>(m))
                .SelectMany(p => new[] { p.col - 1, p.col + 1 }.Where(c => c >= 0 && c < w.GetGridData().columnCount)
                    .Select(c => (Cell(p.row, p.col), Cell(p.row, c))))
                .First(t => t.Item2.IsEmpty());
            Entity mine = mineCell.entity;
            var full = Get<HealthData>(mine).currentHealth;

            Entity worker = SpawnWorker(cell, 1, mineCell);
            var attack = Get<AttackData>(worker).attack;
            // The frame cap covers three attack intervals plus two frames; for example, a 1 s
            // interval at a 0.02 s step gives 150 + 2 = 152 frames.
            FramesUntil(() => Get<HealthData>(mine).currentHealth < full, "a hit on the mine",
                (int)(3 * w.cfgData.constCfgData.attackInterval / StandIn.Settings.FrameStep) + 2);

            Assert.Equal(mine, Get<TargetData>(worker).mineTarget);
            // Health floors at zero: a hit larger than the mine's full health leaves 0, not a
            // negative value.
            Assert.Equal(full > attack ? full - attack : 0, Get<HealthData>(mine).currentHealth);
        }

        // A tile whose prefab is missing: its load fails (Addressables logs it), the init still finishes.
        [Fact]
        public void EntityControllerInitFinishesThoughATilePrefabIsMissing()
        {
            var w = Start();
            // Renaming the first obstacle tile in the config makes its prefab lookup fail, and
            // this happens before a second EntityController is built from that config.
            w.cfgData.entityCfgData.tiles.First(t => t.EntityType == EntityType.Obstacle).name = "P_NoSuchObstacle";
            bool done = false;
            new Torrevan.Controller.EntityController(w).Init(w.cfgData, () => done = true);
            FramesUntil(() => done, "the init callback", 300);
        }

        // A worker's path agent that followed another one, then given a point: it heads for the point.
        [Fact]
        public void APathAgentGivenAPointStopsFollowingItsOldTarget()
        {
            var w = Start();
            var cells = EmptyCells().Take(2).ToArray();
            var ai = (Torrevan.PathFinding.PathFindingAI)w.entityController.GetPathFindingEntity(SpawnWorker(cells[0], 1));
            ai.SetTarget(w.entityController.GetPathFindingEntity(SpawnWorker(cells[1], 1)));
            // The point replaces the entity target set just before; two frames let the agent pass
            // the new destination to its path component, with z = 0.
            ai.SetTarget(new Unity.Mathematics.float2(2, 3));
            Frames(2);
            Assert.Equal(new UnityEngine.Vector3(2, 3, 0), ai.aiPath.destination);
        }
    }
}
