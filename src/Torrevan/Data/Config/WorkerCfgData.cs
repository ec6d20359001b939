/*
 * Per-level worker stats, with the view prefab name and critical-hit settings.
 */
using System;
using Fenleno.Data;

namespace Torrevan.Data.Config
{
    [Serializable]
    public struct WorkerCfgData
    {
        public BigNumber basicsAttack;
        public int level;
        public string prefab;
        public int criticalMultiple;
        public float criticalChance;
        
        /// <summary>
        /// Expected damage per hit: base 100, chance 0.2 and multiple 2 give 100 - 20 + 40 = 120.
        /// </summary>
        public BigNumber realAttack => basicsAttack - basicsAttack * criticalChance + basicsAttack * criticalMultiple * criticalChance;
    }
}
