/*
 * Per-stage config for one theme: the source file, the worker limit, chest settings held as
 * comma-separated strings, and check-point buffs. Init must run after loading to fill the chest
 * lists from those strings.
 */
using System;
using System.Collections.Generic;
using Torrevan.Data.Enum;
using Fenleno.Utils;

namespace Torrevan.Data.Config
{
    [Serializable]
    public class StageInfoCfgData
    {
        public ThemeType themeType;
        public int id;
        public string file;
        public int workerCountLimit;
        public string comment;
        public float techBaseCount;
        public string mineCountChest;
        public List<int> mineCountChestList;
        public string chestID;
        public List<int> chestIDList;
        /// <summary>
        /// Write-only: each assignment reparses the text into checkPointBuffArray, using '|', ';'
        /// and ',' as separators at its three levels.
        /// </summary>
        public string checkPointBuffs { set { this.checkPointBuffArray = StringTool.SplitToIntArray3(value, splitor1: '|', splitor2: ';', splitor3: ','); } }
        public int[][][] checkPointBuffArray;
        
        
        private string cachedNameKey;
        /// <summary>
        /// Built once and cached: theme value 2 with id 7 gives "Stage_2_7".
        /// </summary>
        public string NameKey => cachedNameKey ?? (cachedNameKey = string.Format("Stage_{0}_{1}", (int)themeType, id));

        public void Init()
        {
            mineCountChestList = StringTool.SplitToIntList(mineCountChest, ',');
            chestIDList = StringTool.SplitToIntList(chestID, ',');
        }
        
        public int[][] GetCheckPointBuffs(int index)
        {
            // Returns null when the array is unset or the index is past its end; with a null array
            // the lifted comparison is false.
            if (this.checkPointBuffArray?.Length > index)
            {
                return this.checkPointBuffArray[index];
            }
            return null;
        }



    }
}
