// Stand-in for Unity.Entities (Unity Entities 0.x package): Entity, ComponentType, component interfaces, tags and attributes.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torrevan")]

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => new Entity();

        public static bool operator ==(Entity lhs, Entity rhs) => lhs.Index == rhs.Index && lhs.Version == rhs.Version;
        public static bool operator !=(Entity lhs, Entity rhs) => !(lhs == rhs);

        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity other && this == other;
        public override int GetHashCode() => Index * 397 ^ Version;
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }

    public interface IBufferElementData { }

    /// <summary>Entities with this tag are prefabs: queries skip them and Instantiate drops the tag.</summary>
    public struct Prefab : IComponentData { }

    /// <summary>Entities with this tag are skipped by queries.</summary>
    public struct Disabled : IComponentData { }

    /// <summary>The entities instantiated and destroyed together with a prefab root (the root first).</summary>
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
    }

    public struct ComponentType : IEquatable<ComponentType>
    {
        /// <summary>
        /// Unity's AccessMode also has Exclude, along with ComponentType.Exclude&lt;T&gt;(). This
        /// stub offers only ReadWrite and ReadOnly.
        /// </summary>
        public enum AccessMode
        {
            ReadWrite,
            ReadOnly,
        }

        /// <summary>
        /// This stub keeps the System.Type itself, while Unity's ComponentType identifies the type
        /// by an integer TypeIndex.
        /// </summary>
        internal readonly Type Type;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessModeType = AccessMode.ReadWrite)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
            AccessModeType = accessModeType;
        }

        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);

        public static implicit operator ComponentType(Type type) => new ComponentType(type);

        public bool Equals(ComponentType other) => Type == other.Type && AccessModeType == other.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType other && Equals(other);
        public override int GetHashCode() => (Type?.GetHashCode() ?? 0) * 3 + (int)AccessModeType;
        public override string ToString() => Type?.Name ?? "None";
    }

    /// <summary>Code generation marker; here it generates nothing (the authoring classes are in the tree).</summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class GenerateAuthoringComponentAttribute : Attribute { }

    /// <summary>Keeps DefaultWorldInitialization from creating the system. Not inherited by subclasses.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, Inherited = false)]
    public sealed class DisableAutoCreationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute
    {
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute
    {
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }
}
