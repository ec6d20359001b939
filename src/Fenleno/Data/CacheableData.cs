/*
 * Pools reusable data objects per runtime type and tracks how many holders each one has. Create
 * takes an instance from that type's queue or builds a new one, then OnCreate sets the count to 1.
 * Retain adds a holder and Release removes one. When Release brings the count to zero or below,
 * the object is cleared through ResetData and queued for reuse, so holders that have released it
 * must not touch it again.
 */
using System;
using System.Collections.Generic;
using Unity.IO.LowLevel.Unsafe;
using UnityEngine;

namespace Fenleno.Data
{
    public abstract class CacheableData
    {
        public int referenceCount;
        public abstract void ResetData();
        /// <summary>
        /// Keyed by runtime type. Create looks up typeof(T) and Recycle looks up GetType(), and
        /// these agree because Create only builds instances with new T().
        /// </summary>
        protected static Dictionary<Type, Queue<CacheableData>> poolDict = new Dictionary<Type, Queue<CacheableData>>();
        protected static Queue<CacheableData> GetPool(Type type)
        {
            Queue<CacheableData> pool;
            if (poolDict.TryGetValue(type, out pool))
                return pool;
            pool = new Queue<CacheableData>();
            poolDict.Add(type, pool);
            return pool;
        }
        public static T Create<T>() where T : CacheableData, new()
        {
            var pool = GetPool(typeof(T));
            T result;
            if (pool.Count > 0)
                result = pool.Dequeue() as T;
            else
                result = new T();
            result.OnCreate();
            return result;
        }
        /// <summary>
        /// Drops only idle pooled instances. Objects still held elsewhere keep their counts and are
        /// queued again when they are released.
        /// </summary>
        public static void ClearAllPool()
        {
            foreach (Queue<CacheableData> pool in poolDict.Values)
            {
                pool.Clear();
            }
        }
        public static void ClearPool<T>() where T : CacheableData
        {
            Queue<CacheableData> pool;
            if (poolDict.TryGetValue(typeof(T), out pool))
                pool.Clear();
        }
        public static void Recycle(CacheableData data)
        {
            GetPool(data.GetType()).Enqueue(data);
        }

        public static void ReleaseCollection<T>(ICollection<T> collection) where T : CacheableData
        {
            if (collection != null && collection.Count > 0)
            {
                foreach (T item in collection)
                {
                    item?.Release();
                }
                collection.Clear();
            }
        }

        /// <summary>
        /// This overload is needed because a Dictionary&lt;int, T&gt; is a collection of key-value
        /// pairs, not of T. Unlike the overload above, it does not skip null values.
        /// </summary>
        public static void ReleaseCollection<T>(Dictionary<int, T> dict) where T : CacheableData
        {
            if (dict?.Count > 0)
            {
                foreach (var pair in dict)
                {
                    pair.Value.Release();
                }
                dict.Clear();
            }
        }
        
        public virtual void OnCreate()
        {
            referenceCount = 1;
        }

        public virtual void MergeFrom(Newtonsoft.Json.Linq.JToken data)
        {
        }

        public virtual void Reset()
        {
            ResetData();
        }

        public virtual void Retain()
        {
            ++referenceCount;
        }

        public virtual void Release()
        {
            --referenceCount;
            if (referenceCount < 0)
            {
                Debug.LogError($"Release {GetType()} 异常，引用计数小于零：{referenceCount}，可能是被多次Release，有可能造成正在使用的数据被重置。");
            }
            if (referenceCount <= 0)
            {
                Reset();
                Recycle(this);
            }
        }
    }
}
