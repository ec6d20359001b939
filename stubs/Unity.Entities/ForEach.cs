// Stand-in for Unity.Entities (Unity Entities 0.x package): Entities.ForEach. One ForEach overload per lambda
// shape (V = by value, R = ref, I = in) that src/ uses; Run, Schedule and ScheduleParallel all run in place.
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Entities.Storage;

namespace Unity.Entities
{
    /// <summary>
    /// Built by SystemBase.Entities. Matches the entities that have every lambda component (a DynamicBuffer
    /// parameter needs that buffer) plus the WithAll types, one of the WithAny types and none of the WithNone
    /// types, leaving out Prefab and Disabled entities. The matching entities are listed before the first call;
    /// each is checked again just before its call. ref parameters alias the stored component, in and by-value
    /// parameters are read at the call, buffers alias the entity's buffer.
    /// </summary>
    public sealed class ForEachLambdaJobDescription
    {
        private readonly SystemBase m_System;
        private readonly EntityQuery m_Query;
        private readonly EntityQueryFilter m_Filter;
        private Action<EntityManager, Entity> m_Body;

        internal ForEachLambdaJobDescription(SystemBase system)
        {
            m_System = system;
            m_Query = new EntityQuery(system.EntityManager, new EntityQueryDesc());
            m_Filter = m_Query.Filters[0];
        }

        private ForEachLambdaJobDescription Require(List<Type> list, params Type[] types)
        {
            foreach (var type in types)
                if (type != null && !list.Contains(type)) list.Add(type);
            return this;
        }

        public ForEachLambdaJobDescription WithAll<T>() => Require(m_Filter.All, typeof(T));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3, T4>() => Require(m_Filter.All, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        public ForEachLambdaJobDescription WithAny<T>() => Require(m_Filter.Any, typeof(T));
        public ForEachLambdaJobDescription WithAny<T1, T2>() => Require(m_Filter.Any, typeof(T1), typeof(T2));

        /// <summary>
        /// WithName, WithoutBurst and WithBurst ignore their arguments in this stub. In Unity they
        /// name the generated job and turn Burst compilation off or set its options.
        /// </summary>
        public ForEachLambdaJobDescription WithName(string name) => this;
        public ForEachLambdaJobDescription WithoutBurst() => this;

        public ForEachLambdaJobDescription WithBurst(FloatMode floatMode = FloatMode.Default,
            FloatPrecision floatPrecision = FloatPrecision.Standard, bool synchronousCompilation = false) => this;

        /// <summary>Stores the query this ForEach iterates (it gets the lambda's types when ForEach is called).</summary>
        public ForEachLambdaJobDescription WithStoreEntityQueryInField(ref EntityQuery query)
        {
            query = m_Query;
            return this;
        }

        public void Run()
        {
            if (m_Body == null) throw new InvalidOperationException("Entities.ForEach needs a lambda before Run.");
            var manager = m_System.EntityManager;
            // This loop lets the lambda make structural changes, such as creating or destroying
            // entities or adding or removing components. Unity's Run rejects such changes unless
            // WithStructuralChanges is used.
            foreach (var entity in m_Query.Collect())
                if (m_Query.Matches(entity)) m_Body(manager, entity);
        }

        /// <summary>
        /// This runs at once on the calling thread. In Unity, Schedule queues a job that runs
        /// later, after the system's Dependency, so its results are not visible right after the
        /// call there.
        /// </summary>
        public void Schedule() => Run();

        private ForEachLambdaJobDescription SetBody(Action<EntityManager, Entity> body, params Type[] parameterTypes)
        {
            foreach (var type in parameterTypes) Require(m_Filter.All, ParamInfo.Required(type));
            m_Body = body;
            return this;
        }

        public delegate void R<T0>(ref T0 t0);

        public ForEachLambdaJobDescription ForEach<T0>(R<T0> lambda)
            => SetBody((m, e) => lambda(ref Param<T0>.Ref(m, e)), typeof(T0));

        public delegate void RR<T0, T1>(ref T0 t0, ref T1 t1);

        public ForEachLambdaJobDescription ForEach<T0, T1>(RR<T0, T1> lambda)
            => SetBody((m, e) => lambda(ref Param<T0>.Ref(m, e), ref Param<T1>.Ref(m, e)), typeof(T0), typeof(T1));

        public delegate void RI<T0, T1>(ref T0 t0, in T1 t1);

        public ForEachLambdaJobDescription ForEach<T0, T1>(RI<T0, T1> lambda)
            => SetBody((m, e) => lambda(ref Param<T0>.Ref(m, e), in Param<T1>.Ref(m, e)), typeof(T0), typeof(T1));

        public delegate void RV<T0, T1>(ref T0 t0, T1 t1);

        public ForEachLambdaJobDescription ForEach<T0, T1>(RV<T0, T1> lambda)
            => SetBody((m, e) => lambda(ref Param<T0>.Ref(m, e), Param<T1>.Value(m, e)), typeof(T0), typeof(T1));

        public delegate void VI<T0, T1>(T0 t0, in T1 t1);

        public ForEachLambdaJobDescription ForEach<T0, T1>(VI<T0, T1> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), in Param<T1>.Ref(m, e)), typeof(T0), typeof(T1));

        public delegate void VR<T0, T1>(T0 t0, ref T1 t1);

        public ForEachLambdaJobDescription ForEach<T0, T1>(VR<T0, T1> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e)), typeof(T0), typeof(T1));

        public delegate void VRR<T0, T1, T2>(T0 t0, ref T1 t1, ref T2 t2);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2>(VRR<T0, T1, T2> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), ref Param<T2>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2));

        public delegate void RRI<T0, T1, T2>(ref T0 t0, ref T1 t1, in T2 t2);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2>(RRI<T0, T1, T2> lambda)
            => SetBody((m, e) => lambda(ref Param<T0>.Ref(m, e), ref Param<T1>.Ref(m, e), in Param<T2>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2));

        public delegate void VII<T0, T1, T2>(T0 t0, in T1 t1, in T2 t2);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2>(VII<T0, T1, T2> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), in Param<T1>.Ref(m, e), in Param<T2>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2));

        public delegate void VRI<T0, T1, T2>(T0 t0, ref T1 t1, in T2 t2);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2>(VRI<T0, T1, T2> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), in Param<T2>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2));

        public delegate void VRII<T0, T1, T2, T3>(T0 t0, ref T1 t1, in T2 t2, in T3 t3);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3>(VRII<T0, T1, T2, T3> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), in Param<T2>.Ref(m, e), in Param<T3>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2), typeof(T3));

        public delegate void VRRI<T0, T1, T2, T3>(T0 t0, ref T1 t1, ref T2 t2, in T3 t3);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3>(VRRI<T0, T1, T2, T3> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), ref Param<T2>.Ref(m, e), in Param<T3>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2), typeof(T3));

        public delegate void VRRII<T0, T1, T2, T3, T4>(T0 t0, ref T1 t1, ref T2 t2, in T3 t3, in T4 t4);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3, T4>(VRRII<T0, T1, T2, T3, T4> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), ref Param<T2>.Ref(m, e), in Param<T3>.Ref(m, e), in Param<T4>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4));

        public delegate void VRRRII<T0, T1, T2, T3, T4, T5>(T0 t0, ref T1 t1, ref T2 t2, ref T3 t3, in T4 t4, in T5 t5);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3, T4, T5>(VRRRII<T0, T1, T2, T3, T4, T5> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), ref Param<T2>.Ref(m, e), ref Param<T3>.Ref(m, e), in Param<T4>.Ref(m, e), in Param<T5>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));

        public delegate void VRRRIII<T0, T1, T2, T3, T4, T5, T6>(T0 t0, ref T1 t1, ref T2 t2, ref T3 t3, in T4 t4, in T5 t5, in T6 t6);

        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3, T4, T5, T6>(VRRRIII<T0, T1, T2, T3, T4, T5, T6> lambda)
            => SetBody((m, e) => lambda(Param<T0>.Value(m, e), ref Param<T1>.Ref(m, e), ref Param<T2>.Ref(m, e), ref Param<T3>.Ref(m, e), in Param<T4>.Ref(m, e), in Param<T5>.Ref(m, e), in Param<T6>.Ref(m, e)), typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));
    }
}

namespace Unity.Entities.Storage
{
    internal static class ParamInfo
    {
        /// <summary>The component a lambda parameter type needs: none for Entity, T for DynamicBuffer&lt;T&gt;.</summary>
        public static Type Required(Type type)
        {
            if (type == typeof(Entity)) return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DynamicBuffer<>)) return type.GetGenericArguments()[0];
            return type;
        }

        public static DynamicBuffer<T> Buffer<T>(EntityManager manager, Entity entity) where T : struct, IBufferElementData
            => manager.GetBuffer<T>(entity);
    }

    /// <summary>Reads a lambda parameter of type T for an entity.</summary>
    internal static class Param<T>
    {
        private static readonly Func<EntityManager, Entity, T> s_Computed = MakeComputed();

        private static Func<EntityManager, Entity, T> MakeComputed()
        {
            if (typeof(T) == typeof(Entity))
                return (Func<EntityManager, Entity, T>)(object)(Func<EntityManager, Entity, Entity>)((m, e) => e);
            var required = ParamInfo.Required(typeof(T));
            if (required != typeof(T))
                return (Func<EntityManager, Entity, T>)typeof(ParamInfo).GetMethod(nameof(ParamInfo.Buffer))
                    .MakeGenericMethod(required).CreateDelegate(typeof(Func<EntityManager, Entity, T>));
            return null;
        }

        public static T Value(EntityManager manager, Entity entity)
            => s_Computed != null ? s_Computed(manager, entity) : manager.GetBox<T>(entity).Value;

        public static ref T Ref(EntityManager manager, Entity entity)
        {
            if (s_Computed == null) return ref manager.GetBox<T>(entity).Value;
            var box = new Box<T> { Value = s_Computed(manager, entity) };
            return ref box.Value;
        }
    }
}
