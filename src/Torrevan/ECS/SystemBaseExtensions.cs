/*
 * Extension that reads a singleton component of type T and the entity carrying it from a system in
 * one call.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.ECS
{
    public static class SystemBaseExtensions
    {
        public static void GetSingleton<T>(this SystemBase system, out Entity entity, out T component)
            where T : struct, IComponentData
        {
            component = system.GetSingleton<T>();
            entity = system.GetSingletonEntity<T>();
        }
    }
}
