/*
 * Component that holds full health, current health and a damage value, all stored as BigNumber.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct HealthData : IComponentData
    {
        public Fenleno.Data.BigNumber fullHealth;
        public Fenleno.Data.BigNumber currentHealth;
        
        public Fenleno.Data.BigNumber damage;
    }
}
