/*
 * Stage layout config whose Init passes the entity config on to its grid layers; layers must be
 * set before Init is called.
 */
using System;
using Torrevan.Data.Enum;
using Fenleno.Utils;

namespace Torrevan.Data.Config
{
    [Serializable]
    public class StageCfgData
    {
        public GridCfgData layers;

        public void Init(EntityCfgData entityCfgData)
        {
            this.layers.Init(entityCfgData);
        }
    }
}
