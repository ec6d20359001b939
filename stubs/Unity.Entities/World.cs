// Stand-in for Unity.Entities (Unity Entities 0.x package): World, systems, system groups, the default world
// bootstrap and the hook that ticks the worlds once per engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Core;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        private static readonly List<World> s_AllWorlds = new List<World>();

        private readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        private TimeData m_Time;

        /// <summary>Initialization, Simulation and Presentation, when DefaultWorldInitialization hooked the world.</summary>
        internal ComponentSystemGroup[] PlayerLoopGroups;

        public World(string name)
        {
            Name = name;
            EntityManager = new EntityManager();
            IsCreated = true;
            s_AllWorlds.Add(this);
        }

        public string Name { get; }

        public bool IsCreated { get; private set; }

        public EntityManager EntityManager { get; }

        public TimeData Time => m_Time;

        /// <summary>Upper bound of the per-frame delta time taken by UpdateWorldTimeSystem.</summary>
        public float MaximumDeltaTime { get; set; } = 1f / 3f;

        public void SetTime(TimeData newTimeData)
        {
            m_Time = newTimeData;
        }

        /// <summary>Every system created in this world, in creation order.</summary>
        public IReadOnlyList<ComponentSystemBase> Systems => m_Systems.ToArray();

        public T CreateSystem<T>() where T : ComponentSystemBase => (T)CreateSystem(typeof(T));

        public ComponentSystemBase CreateSystem(Type type)
        {
            var system = AllocateSystem(type);
            InitSystem(system);
            return system;
        }

        public T GetOrCreateSystem<T>() where T : ComponentSystemBase => (T)GetOrCreateSystem(typeof(T));

        public ComponentSystemBase GetOrCreateSystem(Type type) => GetExistingSystem(type) ?? CreateSystem(type);

        public T GetExistingSystem<T>() where T : ComponentSystemBase => (T)GetExistingSystem(typeof(T));

        public ComponentSystemBase GetExistingSystem(Type type)
        {
            foreach (var system in m_Systems)
                if (system.GetType() == type) return system;
            foreach (var system in m_Systems)
                if (type.IsInstanceOfType(system)) return system;
            return null;
        }

        internal ComponentSystemBase AllocateSystem(Type type)
        {
            CheckCreated();
            if (!typeof(ComponentSystemBase).IsAssignableFrom(type))
                throw new ArgumentException($"Type {type} must be derived from ComponentSystemBase.");
            var system = (ComponentSystemBase)Activator.CreateInstance(type, true);
            system.World = this;
            m_Systems.Add(system);
            return system;
        }

        /// <summary>Runs OnCreateForCompiler and OnCreate; a system whose OnCreate throws is removed again.</summary>
        internal void InitSystem(ComponentSystemBase system)
        {
            try
            {
                system.CreateInstance();
            }
            catch
            {
                m_Systems.Remove(system);
                throw;
            }
        }

        private void CheckCreated()
        {
            if (!IsCreated) throw new ObjectDisposedException($"World {Name} has already been disposed.");
        }

        /// <summary>Stops, then destroys every system in reverse creation order, and drops the world.</summary>
        public void Dispose()
        {
            CheckCreated();
            StandInLoop.Unhook(this);
            var systems = m_Systems.ToArray();
            for (int i = systems.Length - 1; i >= 0; i--)
            {
                try { systems[i].StopRunning(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
            for (int i = systems.Length - 1; i >= 0; i--)
            {
                try { systems[i].DestroyInstance(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
            m_Systems.Clear();
            IsCreated = false;
            s_AllWorlds.Remove(this);
        }

        public static void DisposeAllWorlds()
        {
            while (s_AllWorlds.Count > 0) s_AllWorlds[0].Dispose();
        }

        public override string ToString() => Name;
    }

    public abstract class ComponentSystemBase
    {
        private bool m_Running;

        public World World { get; internal set; }

        public EntityManager EntityManager => World.EntityManager;

        public bool Enabled { get; set; } = true;

        public TimeData Time => World.Time;

        internal void CreateInstance()
        {
            OnCreateForCompiler();
            OnCreate();
        }

        internal void StopRunning()
        {
            if (!m_Running) return;
            m_Running = false;
            OnStopRunning();
        }

        internal void DestroyInstance()
        {
            OnDestroy();
        }

        /// <summary>Starts or stops the system as Enabled says; true when OnUpdate should run.</summary>
        internal bool BeforeUpdate()
        {
            if (World == null || !World.IsCreated)
                throw new InvalidOperationException($"{GetType().Name} has been destroyed or was never created.");
            if (!Enabled)
            {
                StopRunning();
                return false;
            }
            if (!m_Running)
            {
                m_Running = true;
                OnStartRunning();
            }
            return true;
        }

        protected internal virtual void OnCreateForCompiler() { }
        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }

        public abstract void Update();

        protected internal EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => EntityManager.CreateEntityQuery(componentTypes);

        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => EntityManager.CreateEntityQuery(queryDesc);

        public T GetSingleton<T>() where T : struct, IComponentData => GetEntityQuery(ComponentType.ReadOnly<T>()).GetSingleton<T>();

        public void SetSingleton<T>(T value) where T : struct, IComponentData => GetEntityQuery(ComponentType.ReadWrite<T>()).SetSingleton(value);

        public Entity GetSingletonEntity<T>() => GetEntityQuery(ComponentType.ReadOnly<T>()).GetSingletonEntity();

        /// <summary>
        /// isReadOnly is ignored in this stub. In Entities it decides whether the system declares
        /// read-only or read-write access to T for job dependencies, and under safety checks a
        /// read-only lookup refuses writes.
        /// </summary>
        public ComponentDataFromEntity<T> GetComponentDataFromEntity<T>(bool isReadOnly = false) where T : struct, IComponentData
            => new ComponentDataFromEntity<T>(EntityManager);

        /// <summary>
        /// isReadOnly is ignored here as well. In Entities it marks the buffer access as read-only
        /// or read-write for dependency tracking.
        /// </summary>
        public BufferFromEntity<T> GetBufferFromEntity<T>(bool isReadOnly = false) where T : struct, IBufferElementData
            => new BufferFromEntity<T>(EntityManager);
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        /// <summary>A new ForEach description for this system.</summary>
        protected internal ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(this);

        protected abstract void OnUpdate();

        public sealed override void Update()
        {
            if (BeforeUpdate()) OnUpdate();
        }

        public T GetComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.GetComponentData<T>(entity);

        public void SetComponent<T>(Entity entity, T component) where T : struct, IComponentData => EntityManager.SetComponentData(entity, component);

        public bool HasComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.HasComponent<T>(entity);

        /// <summary>
        /// isReadOnly is ignored, and the lookup goes straight to EntityManager.GetBuffer. In
        /// Entities the flag declares read-only or read-write access for the system's dependencies.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData => EntityManager.GetBuffer<T>(entity);
    }

    /// <summary>
    /// Updates its systems in order. The order comes from [UpdateBefore]/[UpdateAfter] between members of the
    /// group (references to systems elsewhere are ignored), OrderFirst/OrderLast of [UpdateInGroup], then type name.
    /// </summary>
    public abstract class ComponentSystemGroup : ComponentSystemBase
    {
        private readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        private bool m_Dirty;

        public void AddSystemToUpdateList(ComponentSystemBase sys)
        {
            if (sys == null || m_Systems.Contains(sys)) return;
            if (sys == this) throw new ArgumentException($"Can't add {GetType().Name} to its own update list");
            m_Systems.Add(sys);
            m_Dirty = true;
        }

        public void SortSystems()
        {
            m_Dirty = false;
            var first = m_Systems.Where(s => OrderIn(s, GetType()) < 0);
            var middle = m_Systems.Where(s => OrderIn(s, GetType()) == 0);
            var last = m_Systems.Where(s => OrderIn(s, GetType()) > 0);
            var sorted = Sort(first.ToList()).Concat(Sort(middle.ToList())).Concat(Sort(last.ToList())).ToList();
            m_Systems.Clear();
            m_Systems.AddRange(sorted);
            foreach (var sys in m_Systems)
                if (sys is ComponentSystemGroup group) group.SortSystems();
        }

        private static int OrderIn(ComponentSystemBase sys, Type groupType)
        {
            foreach (UpdateInGroupAttribute a in sys.GetType().GetCustomAttributes(typeof(UpdateInGroupAttribute), true))
                if (a.GroupType == groupType) return a.OrderFirst ? -1 : a.OrderLast ? 1 : 0;
            return 0;
        }

        private List<ComponentSystemBase> Sort(List<ComponentSystemBase> systems)
        {
            systems.Sort((a, b) => string.CompareOrdinal(a.GetType().FullName, b.GetType().FullName));
            int n = systems.Count;
            var after = new List<int>[n];
            var incoming = new int[n];
            for (int i = 0; i < n; i++) after[i] = new List<int>();
            for (int i = 0; i < n; i++)
            {
                var type = systems[i].GetType();
                // An [UpdateBefore] or [UpdateAfter] that names a system outside this group is
                // skipped silently here. Entities logs a warning that it ignores the attribute
                // because the other system belongs to a different group.
                foreach (UpdateBeforeAttribute a in type.GetCustomAttributes(typeof(UpdateBeforeAttribute), true))
                    for (int j = 0; j < n; j++)
                        if (j != i && systems[j].GetType() == a.SystemType) Edge(i, j);
                foreach (UpdateAfterAttribute a in type.GetCustomAttributes(typeof(UpdateAfterAttribute), true))
                    for (int j = 0; j < n; j++)
                        if (j != i && systems[j].GetType() == a.SystemType) Edge(j, i);
            }

            void Edge(int from, int to)
            {
                if (after[from].Contains(to)) return;
                after[from].Add(to);
                incoming[to]++;
            }

            var result = new List<ComponentSystemBase>();
            var done = new bool[n];
            while (result.Count < n)
            {
                int next = -1;
                for (int i = 0; i < n && next < 0; i++)
                    if (!done[i] && incoming[i] == 0) next = i;
                // On a cycle this stub logs an error and appends the unsorted rest in type-name
                // order. The Entities sorter throws an exception for a circular
                // [UpdateBefore]/[UpdateAfter] dependency instead of carrying on.
                if (next < 0)
                {
                    var cycle = Enumerable.Range(0, n).Where(i => !done[i]).Select(i => systems[i].GetType().Name);
                    UnityEngine.Debug.LogError($"Found a cycle in the ordering of {GetType().Name}: {string.Join(", ", cycle)}");
                    for (int i = 0; i < n; i++)
                        if (!done[i]) result.Add(systems[i]);
                    break;
                }
                done[next] = true;
                result.Add(systems[next]);
                foreach (var j in after[next]) incoming[j]--;
            }
            return result;
        }

        public override void Update()
        {
            if (BeforeUpdate()) OnUpdate();
        }

        /// <summary>Updates each member; an exception in one is logged and the others still run.</summary>
        protected virtual void OnUpdate()
        {
            if (m_Dirty) SortSystems();
            foreach (var sys in m_Systems.ToArray())
            {
                if (!World.IsCreated) return;
                try
                {
                    sys.Update();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }

    public class SimulationSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class LateSimulationSystemGroup : ComponentSystemGroup { }

    public class PresentationSystemGroup : ComponentSystemGroup { }

    /// <summary>Advances World.Time by the engine's frame delta time (capped by World.MaximumDeltaTime).</summary>
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public class UpdateWorldTimeSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            float deltaTime = Math.Min(UnityEngine.Time.deltaTime, World.MaximumDeltaTime);
            World.SetTime(new TimeData(Time.ElapsedTime + deltaTime, deltaTime));
        }
    }

    public static class DefaultWorldInitialization
    {
        private static readonly Type[] s_RootGroups =
            { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };

        /// <summary>
        /// Creates the world with every concrete system of the loaded assemblies that has no [DisableAutoCreation]
        /// of its own, puts each in its [UpdateInGroup] group (Simulation by default), sorts the groups and hooks
        /// the world into the frame loop (StandInLoop).
        /// </summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            // editorWorld is ignored here, so editor and player worlds get the same systems. In
            // Entities it selects systems by their WorldSystemFilter flags. This stub also ticks
            // the world through StandInLoop, where Entities appends the root groups to the engine
            // PlayerLoop and sets World.DefaultGameObjectInjectionWorld.
            var world = new World(defaultWorldName);
            var roots = s_RootGroups.Select(t => (ComponentSystemGroup)world.GetOrCreateSystem(t)).ToArray();

            // All systems are allocated first and created after, so GetExistingSystem in OnCreate finds them all.
            var allocated = new List<ComponentSystemBase>();
            foreach (var type in GetAllSystemTypes())
            {
                if (world.GetExistingSystem(type)?.GetType() == type) continue;
                try { allocated.Add(world.AllocateSystem(type)); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
            var created = new List<ComponentSystemBase>();
            foreach (var system in allocated)
            {
                try
                {
                    world.InitSystem(system);
                    created.Add(system);
                }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }

            foreach (var system in created)
            {
                var groupType = typeof(SimulationSystemGroup);
                foreach (UpdateInGroupAttribute a in system.GetType().GetCustomAttributes(typeof(UpdateInGroupAttribute), true))
                {
                    groupType = a.GroupType;
                    break;
                }
                if (world.GetOrCreateSystem(groupType) is ComponentSystemGroup group)
                    group.AddSystemToUpdateList(system);
                else
                    UnityEngine.Debug.LogError($"{system.GetType().Name} names {groupType.Name} in [UpdateInGroup], which is not a ComponentSystemGroup.");
            }
            foreach (var root in roots) root.SortSystems();

            world.PlayerLoopGroups = roots;
            StandInLoop.Hook(world);
            return world;
        }

        private static IEnumerable<Type> GetAllSystemTypes()
        {
            var self = typeof(ComponentSystemBase).Assembly;
            var result = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)) continue;
                if (assembly.IsDefined(typeof(DisableAutoCreationAttribute), false)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (!typeof(ComponentSystemBase).IsAssignableFrom(t) || t.IsAbstract || t.ContainsGenericParameters) continue;
                    if (Array.IndexOf(s_RootGroups, t) >= 0) continue;
                    if (t.IsDefined(typeof(DisableAutoCreationAttribute), false)) continue;
                    if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                    result.Add(t);
                }
            }
            result.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            return result;
        }
    }

    /// <summary>
    /// The worlds' place in the engine frame: StandIn.Engine.Frame calls Tick once per frame, which updates the
    /// Initialization, then Simulation (LateSimulation at its end), then Presentation group of every hooked world.
    /// </summary>
    public static class StandInLoop
    {
        private static readonly List<World> s_Worlds = new List<World>();

        internal static void Hook(World world)
        {
            if (!s_Worlds.Contains(world)) s_Worlds.Add(world);
        }

        internal static void Unhook(World world)
        {
            s_Worlds.Remove(world);
        }

        public static void Tick()
        {
            var worlds = s_Worlds.ToArray();
            for (int phase = 0; phase < 3; phase++)
            {
                foreach (var world in worlds)
                {
                    if (!world.IsCreated || world.PlayerLoopGroups == null) continue;
                    try
                    {
                        world.PlayerLoopGroups[phase].Update();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }
    }
}
