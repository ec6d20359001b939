// Stand-in for Unity.Entities (Unity Entities 0.x package): EntityManager, DynamicBuffer, EntityQuery and the
// per-entity lookups. Storage is one record per entity holding a box per component and a list per buffer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Entities.Storage;

namespace Unity.Entities
{
    public sealed class EntityManager
    {
        private readonly List<EntityRecord> m_Records = new List<EntityRecord>();
        private readonly Stack<int> m_FreeIndices = new Stack<int>();

        internal EntityManager() { }

        internal int RecordCount => m_Records.Count;

        internal EntityRecord RecordAt(int index) => m_Records[index];

        internal bool TryGetRecord(Entity entity, out EntityRecord record)
        {
            if (entity.Index >= 0 && entity.Index < m_Records.Count)
            {
                record = m_Records[entity.Index];
                if (record.Alive && record.Version == entity.Version) return true;
            }
            record = null;
            return false;
        }

        private EntityRecord Record(Entity entity)
        {
            if (!TryGetRecord(entity, out var record))
                throw new ArgumentException($"The entity {entity} does not exist.");
            return record;
        }

        internal Box<T> GetBox<T>(Entity entity)
        {
            if (Record(entity).Components.TryGetValue(typeof(T), out var store) && store is Box<T> box) return box;
            throw new ArgumentException($"A component with type:{typeof(T).Name} has not been added to the entity {entity}.");
        }

        internal bool Has(Entity entity, Type type) => TryGetRecord(entity, out var record) && record.Components.ContainsKey(type);

        private void Add(EntityRecord record, Type type)
        {
            if (!record.Components.ContainsKey(type)) record.Components.Add(type, StoreFactory.Create(type));
        }

        public Entity CreateEntity(params ComponentType[] types)
        {
            int index;
            EntityRecord record;
            if (m_FreeIndices.Count > 0)
            {
                index = m_FreeIndices.Pop();
                record = m_Records[index];
            }
            else
            {
                index = m_Records.Count;
                record = new EntityRecord();
                m_Records.Add(record);
            }
            record.Alive = true;
            record.Version++;
            if (types != null)
                foreach (var type in types) Add(record, type.Type);
            return new Entity { Index = index, Version = record.Version };
        }

        /// <summary>
        /// Clones the entity (with every entity of its LinkedEntityGroup), without the Prefab tag. Entity
        /// references inside the clones that point into the group are remapped to the new entities.
        /// </summary>
        public Entity Instantiate(Entity srcEntity)
        {
            var srcRecord = Record(srcEntity);
            var group = new List<Entity>();
            if (srcRecord.Components.TryGetValue(typeof(LinkedEntityGroup), out var store))
                foreach (var linked in ((BufferStore<LinkedEntityGroup>)store).List) group.Add(linked.Value);
            if (!group.Contains(srcEntity)) group.Insert(0, srcEntity);

            var map = new Dictionary<Entity, Entity>();
            foreach (var src in group)
            {
                if (!TryGetRecord(src, out var record)) continue;
                var clone = CreateEntity();
                var cloneRecord = Record(clone);
                foreach (var pair in record.Components)
                    if (pair.Key != typeof(Prefab)) cloneRecord.Components.Add(pair.Key, pair.Value.Clone());
                map.Add(src, clone);
            }
            Func<Entity, Entity> remap = e => map.TryGetValue(e, out var n) ? n : e;
            foreach (var clone in map.Values)
                foreach (var component in Record(clone).Components.Values) component.Remap(remap);
            return map[srcEntity];
        }

        /// <summary>Destroys the entity and the entities of its LinkedEntityGroup.</summary>
        public void DestroyEntity(Entity entity)
        {
            var record = Record(entity);
            var linked = record.Components.TryGetValue(typeof(LinkedEntityGroup), out var store)
                ? ((BufferStore<LinkedEntityGroup>)store).List.ToArray()
                : Array.Empty<LinkedEntityGroup>();
            Free(entity, record);
            foreach (var other in linked)
                if (TryGetRecord(other.Value, out var otherRecord)) Free(other.Value, otherRecord);
        }

        private void Free(Entity entity, EntityRecord record)
        {
            record.Alive = false;
            record.Components.Clear();
            record.Name = null;
            m_FreeIndices.Push(entity.Index);
        }

        public bool Exists(Entity entity) => TryGetRecord(entity, out _);

        public bool HasComponent<T>(Entity entity) => Has(entity, typeof(T));

        /// <summary>Adds the component with the value; when it is already there, only sets the value and returns false.</summary>
        public bool AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            var record = Record(entity);
            bool added = !record.Components.ContainsKey(typeof(T));
            Add(record, typeof(T));
            ((Box<T>)record.Components[typeof(T)]).Value = componentData;
            return added;
        }

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => GetBox<T>(entity).Value;

        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            GetBox<T>(entity).Value = componentData;
        }

        /// <summary>Adds an empty buffer; an existing buffer is kept as it is.</summary>
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            Add(Record(entity), typeof(T));
            return GetBuffer<T>(entity);
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            if (Record(entity).Components.TryGetValue(typeof(T), out var store) && store is BufferStore<T> buffer)
                return new DynamicBuffer<T>(buffer.List);
            throw new ArgumentException($"A buffer with type:{typeof(T).Name} has not been added to the entity {entity}.");
        }

        public void SetName(Entity entity, string name)
        {
            Record(entity).Name = name;
        }

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents)
        {
            return new EntityQuery(this, new EntityQueryDesc { All = requiredComponents });
        }

        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queriesDesc)
        {
            return new EntityQuery(this, queriesDesc);
        }
    }

    /// <summary>A view of an entity's buffer: changes go straight to the entity's storage.</summary>
    public struct DynamicBuffer<T> : IEnumerable<T> where T : struct
    {
        private readonly List<T> m_List;

        /// <summary>
        /// This view stays usable after later structural changes on the entity. In Unity, with
        /// safety checks on, using a DynamicBuffer that was taken before a structural change
        /// throws.
        /// </summary>
        internal DynamicBuffer(List<T> list)
        {
            m_List = list;
        }

        public int Length
        {
            get => m_List.Count;
            set
            {
                if (value < m_List.Count) m_List.RemoveRange(value, m_List.Count - value);
                while (m_List.Count < value) m_List.Add(default);
            }
        }

        public T this[int index]
        {
            get => m_List[index];
            set => m_List[index] = value;
        }

        public ref T ElementAt(int index) => ref CollectionsMarshal.AsSpan(m_List)[index];

        public int Add(T elem)
        {
            m_List.Add(elem);
            return m_List.Count - 1;
        }

        public void RemoveAt(int index) => m_List.RemoveAt(index);

        public void Clear() => m_List.Clear();

        public void EnsureCapacity(int length)
        {
            if (m_List.Capacity < length) m_List.Capacity = length;
        }

        public Enumerator GetEnumerator() => new Enumerator(m_List);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            private readonly List<T> m_List;
            private int m_Index;

            internal Enumerator(List<T> list)
            {
                m_List = list;
                m_Index = -1;
            }

            public bool MoveNext() => ++m_Index < m_List.Count;
            public void Reset() => m_Index = -1;
            public T Current => m_List[m_Index];
            object IEnumerator.Current => Current;
            public void Dispose() { }
        }
    }

    /// <summary>Component access by entity. A class here, so <c>GetComponentDataFromEntity&lt;T&gt;()[e] = v</c> compiles.</summary>
    public sealed class ComponentDataFromEntity<T> where T : struct, IComponentData
    {
        private readonly EntityManager m_Manager;

        internal ComponentDataFromEntity(EntityManager manager)
        {
            m_Manager = manager;
        }

        public T this[Entity entity]
        {
            get => m_Manager.GetComponentData<T>(entity);
            set => m_Manager.SetComponentData(entity, value);
        }
    }

    public sealed class BufferFromEntity<T> where T : struct, IBufferElementData
    {
        private readonly EntityManager m_Manager;

        internal BufferFromEntity(EntityManager manager)
        {
            m_Manager = manager;
        }

        public DynamicBuffer<T> this[Entity entity] => m_Manager.GetBuffer<T>(entity);
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
    }

    /// <summary>
    /// Matches the entities that fit one of its descriptions: every All type, one of the Any types (when there
    /// are any) and no None type. Prefab and Disabled entities are left out unless a description names them.
    /// </summary>
    public class EntityQuery
    {
        private readonly EntityManager m_Manager;
        internal readonly List<EntityQueryFilter> Filters = new List<EntityQueryFilter>();

        internal EntityQuery(EntityManager manager, params EntityQueryDesc[] descs)
        {
            m_Manager = manager;
            foreach (var desc in descs)
            {
                var filter = new EntityQueryFilter();
                foreach (var t in desc.All ?? Array.Empty<ComponentType>()) filter.All.Add(t.Type);
                foreach (var t in desc.Any ?? Array.Empty<ComponentType>()) filter.Any.Add(t.Type);
                foreach (var t in desc.None ?? Array.Empty<ComponentType>()) filter.None.Add(t.Type);
                Filters.Add(filter);
            }
        }

        public bool Matches(Entity e)
        {
            if (!m_Manager.TryGetRecord(e, out var record)) return false;
            foreach (var filter in Filters)
                if (filter.Matches(record)) return true;
            return false;
        }

        internal List<Entity> Collect()
        {
            var result = new List<Entity>();
            // Entities come back in index order in this stub. Unity returns them chunk by chunk,
            // so any code that depends on this order can behave differently there.
            for (int i = 0; i < m_Manager.RecordCount; i++)
            {
                var record = m_Manager.RecordAt(i);
                if (!record.Alive) continue;
                foreach (var filter in Filters)
                {
                    if (filter.Matches(record))
                    {
                        result.Add(new Entity { Index = i, Version = record.Version });
                        break;
                    }
                }
            }
            return result;
        }

        public int CalculateEntityCount() => Collect().Count;

        /// <summary>
        /// The allocator argument is ignored in this stub; Unity allocates the returned array with
        /// it.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => NativeArray<Entity>.Wrap(Collect().ToArray());

        /// <summary>
        /// As in ToEntityArray, the allocator argument is ignored in this stub; Unity allocates the
        /// returned array with it.
        /// </summary>
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData
        {
            var entities = Collect();
            var values = new T[entities.Count];
            for (int i = 0; i < values.Length; i++) values[i] = m_Manager.GetComponentData<T>(entities[i]);
            return NativeArray<T>.Wrap(values);
        }

        public Entity GetSingletonEntity()
        {
            var entities = Collect();
            if (entities.Count != 1)
                throw new InvalidOperationException($"GetSingletonEntity() requires that exactly one entity exists that matches this query, but there are {entities.Count}.");
            return entities[0];
        }

        public T GetSingleton<T>() where T : struct, IComponentData => m_Manager.GetComponentData<T>(GetSingletonEntity());

        public void SetSingleton<T>(T value) where T : struct, IComponentData
        {
            m_Manager.SetComponentData(GetSingletonEntity(), value);
        }
    }
}

namespace Unity.Entities.Storage
{
    internal sealed class EntityRecord
    {
        public bool Alive;
        public int Version;
        public string Name;
        public readonly Dictionary<Type, ComponentStore> Components = new Dictionary<Type, ComponentStore>();
    }

    internal sealed class EntityQueryFilter
    {
        public readonly List<Type> All = new List<Type>();
        public readonly List<Type> Any = new List<Type>();
        public readonly List<Type> None = new List<Type>();

        public bool Matches(EntityRecord record)
        {
            var components = record.Components;
            foreach (var t in All)
                if (!components.ContainsKey(t)) return false;
            foreach (var t in None)
                if (components.ContainsKey(t)) return false;
            if (Any.Count > 0)
            {
                bool any = false;
                foreach (var t in Any)
                    if (components.ContainsKey(t)) { any = true; break; }
                if (!any) return false;
            }
            if (components.ContainsKey(typeof(Prefab)) && !Names(typeof(Prefab))) return false;
            if (components.ContainsKey(typeof(Disabled)) && !Names(typeof(Disabled))) return false;
            return true;
        }

        private bool Names(Type t) => All.Contains(t) || Any.Contains(t);
    }

    internal abstract class ComponentStore
    {
        public abstract ComponentStore Clone();
        public abstract void Remap(Func<Entity, Entity> map);
    }

    /// <summary>One component value; ForEach passes <c>ref Value</c> to the lambda, so writes land in storage.</summary>
    internal sealed class Box<T> : ComponentStore
    {
        public T Value;
        public override ComponentStore Clone() => new Box<T> { Value = Value };
        public override void Remap(Func<Entity, Entity> map) => EntityFields<T>.Remap(ref Value, map);
    }

    internal sealed class BufferStore<T> : ComponentStore
    {
        public readonly List<T> List = new List<T>();

        public override ComponentStore Clone()
        {
            var clone = new BufferStore<T>();
            clone.List.AddRange(List);
            return clone;
        }

        public override void Remap(Func<Entity, Entity> map)
        {
            for (int i = 0; i < List.Count; i++)
            {
                var value = List[i];
                EntityFields<T>.Remap(ref value, map);
                List[i] = value;
            }
        }
    }

    /// <summary>The Entity fields of a component type, for remapping references when instantiating.</summary>
    internal static class EntityFields<T>
    {
        private static readonly System.Reflection.FieldInfo[] s_Fields = Array.FindAll(
            typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
            f => f.FieldType == typeof(Entity));

        public static void Remap(ref T value, Func<Entity, Entity> map)
        {
            if (s_Fields.Length == 0) return;
            object boxed = value;
            foreach (var field in s_Fields) field.SetValue(boxed, map((Entity)field.GetValue(boxed)));
            value = (T)boxed;
        }
    }

    internal static class StoreFactory
    {
        private static readonly Dictionary<Type, Func<ComponentStore>> s_Factories = new Dictionary<Type, Func<ComponentStore>>();

        public static ComponentStore Create(Type type)
        {
            Func<ComponentStore> factory;
            lock (s_Factories)
            {
                if (!s_Factories.TryGetValue(type, out factory))
                {
                    var storeType = typeof(IBufferElementData).IsAssignableFrom(type)
                        ? typeof(BufferStore<>).MakeGenericType(type)
                        : typeof(Box<>).MakeGenericType(type);
                    factory = () => (ComponentStore)Activator.CreateInstance(storeType);
                    s_Factories.Add(type, factory);
                }
            }
            return factory();
        }
    }
}
