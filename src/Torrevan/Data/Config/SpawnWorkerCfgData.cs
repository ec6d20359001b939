/*
 * Config row pairing a worker count with its BigNumber cost.
 */
using System;
using Fenleno.Data;

namespace Torrevan.Data.Config
{
    [Serializable]
    public class SpawnWorkerCfgData 
    {
        public int count;
        public BigNumber cost;
    }
}
