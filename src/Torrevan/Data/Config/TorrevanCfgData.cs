/*
 * Starts every configuration table loading asynchronously through the ConfigData base, then
 * answers lookups against the loaded data. LoadConfigsInternal starts all loads, including the
 * language-dependent tip and item-string tables through SwitchLanguage. Some load callbacks
 * regroup rows into dictionaries (items by type, tips by type, random supplies by pool) before
 * reporting to OnLoadConfigFinish. OnAllConfigLoadFinish then initialises entity, item and stage
 * data, applies BigNumber formatting from the const table and broadcasts ConfigLoadFinish. The
 * getters expect that step to have run: they scan the lists, level-keyed ones try index level - 1
 * first, and most misses are logged and return null, default or a fallback.
 */
using Torrevan.Common;
using Torrevan.Data.Enum;
using Torrevan.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.Data.Config
{
    public class TorrevanCfgData : ConfigData
    {
        #region data
        /// <summary>
        /// Static, so every instance shares one event center. OnAllConfigLoadFinish uses it to
        /// announce ConfigLoadFinish.
        /// </summary>
        public static EventCenter<UIEvent> eventCenter = new EventCenter<UIEvent>();

        /// <summary>
        /// These count the language tables for one SwitchLanguage call. The stored callback fires
        /// when the finished count reaches the total.
        /// </summary>
        private int languageCfgDataTotalCount = 0;
        private int languageCfgDataFinishedCount = 0;
        private Action languageCfgDataLoadCallback;
        
        /// <summary>
        /// Not loaded with the other tables. LoadStageCfgData replaces it each time a stage file is
        /// loaded.
        /// </summary>
        public StageCfgData stageCfgData;
        public EntityCfgData entityCfgData;
        public List<StageInfoCfgData> stageInfoCfgDataList;
        public List<WorkerCfgData> workCfgDataList;
        private List<MineCfgData> mineCfgDataList;
        public List<MineWellsCfgData> mineWellsCfgDataList;
        private List<BuildingCfgData> buildingCfgDataList;
        private List<BuildingAdvanceCfgData> buildingAdvanceDataList;
        private List<ExitCfgData> exitCfgDataList;
        private List<CheckPointCfgData> checkPointCfgDataList;
        private List<SpawnWorkerCfgData> spawnWorkerCfgDataList;
        private Dictionary<TipType, TipCfgData> tipCfgDataDict;
        public ConstCfgData constCfgData;

        /// <summary>
        /// Holds one list for each ItemType below TotalCount. The Chest, Card and Buff lists are
        /// overwritten from their own tables in OnAllConfigLoadFinish.
        /// </summary>
        public Dictionary<ItemType, List<ItemCfgData>> itemCfgDataDict;
        public List<ChestCfgData> chestCfgDataList;
        public List<CardCfgData> cardCfgDataList;
        public List<CardUpgradeCfgData> cardUpgradeCfgDataList;
        public List<ItemStringCfgData> itemStringCfgDataList;
        public List<MineRewardCfgData> mineRewardCfgDataList;
        private List<BuffCfgData> buffCfgDataList;
        private List<CardBuildingBuffData> cardBuildingBuffCfgDataList;

        #endregion

        #region cache
        /// <summary>
        /// Keyed by list instance, so each list gets its own field-name to FieldInfo cache, and
        /// GetCfgData runs reflection lookups only once per list and field.
        /// </summary>
        private readonly Dictionary<IList, Dictionary<string, FieldInfo>> listFieldInfoDict = new Dictionary<IList, Dictionary<string, FieldInfo>>();
        /// <summary>
        /// Per-rarity card counts. The dictionary is never cleared, so each count reflects
        /// cardCfgDataList at the first call for that rarity.
        /// </summary>
        private readonly Dictionary<int, int> cardRarityCount = new Dictionary<int, int>();
        /// <summary>
        /// Lookups by item-string key fill this cache. SwitchLanguage clears it, so strings from
        /// the previous language are not returned.
        /// </summary>
        private readonly Dictionary<string, ItemStringCfgData> listItemStringDict = new Dictionary<string, ItemStringCfgData>();
        /// <summary>
        /// Random supply rows grouped by poolId, kept in file order within each pool.
        /// </summary>
        private readonly Dictionary<int, List<RandomSupplyCfgData>> randomSupplyCfgDataDict = new Dictionary<int, List<RandomSupplyCfgData>>();
        #endregion

        protected override void LoadConfigsInternal()
        {
            // The language tables go first with updateLoadCfgProgress true, so they count toward
            // the overall load progress. No language callback is needed here.
            SwitchLanguage( CommonEnv.Language, null, true);

            itemCfgDataDict = new Dictionary<ItemType, List<ItemCfgData>>();
            // Every ItemType gets a list up front so the load callback can index itemCfgDataDict
            // directly. An itemType at or above TotalCount would have no list, and the indexer
            // would throw.
            for (int i = 0; i < (int)ItemType.TotalCount; i++)
            {
                itemCfgDataDict.Add((ItemType)i, new List<ItemCfgData>());
            }
            var tempItemCfgDataList = new List<ItemCfgData>();
            LoadConfigDataAsync("ItemData", ref tempItemCfgDataList, delegate (List<ItemCfgData> data, string errorMsg, object param)
            {
                foreach (var itemCfgData in tempItemCfgDataList)
                {
                    itemCfgDataDict[itemCfgData.itemType].Add(itemCfgData);
                }
                OnLoadConfigFinish(data, errorMsg, param);
            });

            LoadConfigDataAsync("Entity",delegate(EntityCfgData data, string errorMsg, object param)
            {
                entityCfgData = data;
                OnLoadConfigFinish(data, errorMsg, param);
            });

            LoadConfigDataAsync("StageInfoData", ref stageInfoCfgDataList, null);
            
            var tempConstCfgDataList = new List<ConstCfgData>();
            LoadConfigDataAsync("ConstData", ref tempConstCfgDataList, delegate (List<ConstCfgData> data, string errorMsg, object param)
            {
                // Only the first ConstData row is used. An empty table throws here.
                constCfgData = tempConstCfgDataList[0];
                OnLoadConfigFinish(data, errorMsg, param);
            });
            LoadConfigDataAsync("MineWellsData", ref mineWellsCfgDataList, null);
            LoadConfigDataAsync("BuildingData", ref buildingCfgDataList, null);
            LoadConfigDataAsync("BuildingAdvanceData", ref buildingAdvanceDataList, null);
            LoadConfigDataAsync("WorkerData", ref workCfgDataList, null);
            LoadConfigDataAsync("MineData", ref mineCfgDataList, null);
            LoadConfigDataAsync("ExitData", ref exitCfgDataList, null);
            LoadConfigDataAsync("CheckPointData", ref checkPointCfgDataList, null);
            LoadConfigDataAsync("SpawnWorkerData", ref spawnWorkerCfgDataList, null);
            LoadConfigDataAsync("ChestData", ref chestCfgDataList, null);
            LoadConfigDataAsync("CardData", ref cardCfgDataList, null);
            LoadConfigDataAsync("CardUpgradeData", ref cardUpgradeCfgDataList, null);
            LoadConfigDataAsync("BuffData", ref buffCfgDataList, null);
            LoadConfigDataAsync("CardBuildingBuffData", ref cardBuildingBuffCfgDataList, null);
            LoadConfigDataAsync("MineRewardData", ref mineRewardCfgDataList, null);
            
            var tempRandomSupplyCfgDataList = new List<RandomSupplyCfgData>();
            LoadConfigDataAsync("RandomSupplyData", ref tempRandomSupplyCfgDataList, delegate(List<RandomSupplyCfgData> data, string errorMsg, object param)
            {
                // Cleared first so a repeated load does not add rows twice.
                randomSupplyCfgDataDict.Clear();
                for (int i = 0; i < tempRandomSupplyCfgDataList.Count; i++)
                {
                    var randomSupplyCfgData = tempRandomSupplyCfgDataList[i];
                    // uid is the row's index across the whole table, so it is unique across pools.
                    // For example, rows in pools 1, 2, 1 get uids 0, 1, 2, and pool 1 holds uids 0
                    // and 2.
                    randomSupplyCfgData.uid = i;
                    
                    if (!randomSupplyCfgDataDict.TryGetValue(randomSupplyCfgData.poolId, out var dataList))
                    {
                        dataList = new List<RandomSupplyCfgData>();
                        randomSupplyCfgDataDict.Add(randomSupplyCfgData.poolId, dataList);
                    }
                    
                    dataList.Add(randomSupplyCfgData);
                }
                OnLoadConfigFinish(data, errorMsg, param);
            });
        }

        protected override void OnAllConfigLoadFinish()
        {
            Debug.Log("OnAllConfigLoadFinish");

            // constCfgData and entityCfgData come from separate loads, so they are only used here,
            // once all loads have reported.
            entityCfgData.Init();
            BigNumber.AbbrStartupDigit = constCfgData.abbrStartupDigit;
            BigNumber.DigitsPerUnit = constCfgData.digitsPerUnit;
            // These calls replace the Chest, Card and Buff lists, dropping any ItemData rows of
            // those types. They run before the Init loop so the replacement rows get initialised
            // too.
            SetupItemCfgData(ItemType.Chest, chestCfgDataList);
            SetupItemCfgData(ItemType.Card, cardCfgDataList);
            SetupItemCfgData(ItemType.Buff, buffCfgDataList);

            foreach (List<ItemCfgData> dataList in itemCfgDataDict.Values)
            {
                foreach (ItemCfgData itemCfgData in dataList)
                {
                    itemCfgData.Init();
                }
            }

            foreach (StageInfoCfgData stageInfoCfgData in stageInfoCfgDataList)
            {
                stageInfoCfgData.Init();
            }
            
            // The broadcast comes last, so listeners see fully initialised data.
            eventCenter.Broadcast(UIEvent.ConfigLoadFinish);
        }

        /// <summary>
        /// Any pending finishCallback from an earlier switch is replaced. The total is raised
        /// before each load starts, and the table names get the language's enum string as a suffix.
        /// </summary>
        public void SwitchLanguage(Language language, Action finishCallback, bool updateLoadCfgProgress = false)
        {
            languageCfgDataTotalCount = 0;
            languageCfgDataFinishedCount = 0;
            languageCfgDataLoadCallback = finishCallback;
            string languageStr = Tool.GetEnumStrValue(language);
            
            languageCfgDataTotalCount++;
            var tempTipCfgDataList = new List<TipCfgData>();
            LoadConfigDataAsync("TipData" + languageStr, ref tempTipCfgDataList,
                delegate (List<TipCfgData> data, string errorMsg, object param)
                {
                    // The dictionary is rebuilt on each load. A duplicate tipType makes Add throw.
                    tipCfgDataDict = new Dictionary<TipType, TipCfgData>(tempTipCfgDataList.Count);
                    foreach (var tipCfgData in tempTipCfgDataList)
                    {
                        tipCfgDataDict.Add(tipCfgData.tipType, tipCfgData);
                    }
                    OnLanguageLoadConfigFinish(data, errorMsg, param, updateLoadCfgProgress);
                });
            
            languageCfgDataTotalCount++;
            // The cache is cleared before the new strings load, because the cached rows belong to
            // the old language.
            listItemStringDict.Clear();
            LoadConfigDataAsync("ItemStringData" + languageStr, ref itemStringCfgDataList,
                delegate (List<ItemStringCfgData> data, string errorMsg, object param)
                {
                    OnLanguageLoadConfigFinish(data, errorMsg, param, updateLoadCfgProgress);
                });
        }

        /// <summary>
        /// With two tables, the first completion gives 1/2 = 0.5 and the second gives 1.0, which
        /// fires the callback once and clears it. Language switches made with the default false do
        /// not report to OnLoadConfigFinish.
        /// </summary>
        private void OnLanguageLoadConfigFinish<T>(T asset, string errorMsg, object param, bool updateLoadCfgProgress)
        {
            languageCfgDataFinishedCount++;
            if (Mathf.Clamp01((float)languageCfgDataFinishedCount / languageCfgDataTotalCount) >= 1)
            {
                languageCfgDataLoadCallback?.Invoke();
                languageCfgDataLoadCallback = null;
            }
            if(updateLoadCfgProgress)
                OnLoadConfigFinish(asset, errorMsg, param);
        }

        private void SetupItemCfgData(ItemType itemType, IEnumerable<ItemCfgData> itemCfgDataList)
        {
            // Contents are replaced in place, so any holder of this list object sees the new rows.
            List<ItemCfgData> dataList = itemCfgDataDict[itemType];
            dataList.Clear();
            dataList.AddRange(itemCfgDataList);
        }

        public ItemCfgData GetItemCfgData(ItemType itemType, int itemId)
        {
            // Returns null when no item has this id. An itemType outside the dictionary throws.
            return itemCfgDataDict[itemType].Find( delegate(ItemCfgData item)
            {
                return item.id == itemId;
            });
        }

        /// <summary>
        /// The stage must exist in stageInfoCfgDataList, or .file is read on null. entityCfgData
        /// must already be loaded, because the new stage data is initialised with it before the
        /// callback runs.
        /// </summary>
        public void LoadStageCfgData(ThemeType themeType, int id, Action callback)
        {
            ConfigTool.LoadConfigAsync(GetStageInfoCfgData(themeType, id).file, delegate(StageCfgData data, string errorMsg, object param)
            {
                stageCfgData = data;
                stageCfgData.Init(entityCfgData);
                callback?.Invoke();
            });
        }

        /// <summary>
        /// fieldName must name a public field of T, or GetField caches null. Matching uses boxed
        /// Equals, so fieldValue must have the field's exact type. A miss returns default(T).
        /// </summary>
        public T GetCfgData<T>(string fieldName, object fieldValue, List<T> list, bool quickSearch = true, int quickSearchOffset = -1) where T : struct
        {
            if (!listFieldInfoDict.TryGetValue(list, out var fieldInfoDict))
            {
                fieldInfoDict = new Dictionary<string, FieldInfo>();
                listFieldInfoDict.Add(list, fieldInfoDict);
            }

            if (!fieldInfoDict.TryGetValue(fieldName, out var fieldInfo))
            {
                fieldInfo = typeof(T).GetField(fieldName);
                fieldInfoDict.Add(fieldName, fieldInfo);
            }

            if (quickSearch)
            {
                // The fast path assumes the list is sorted with keys starting at 1, and the unbox
                // needs a boxed int. With value 5 and offset -1, index 4 is checked before the
                // full scan.
                int index = (int)fieldValue + quickSearchOffset;
                if(index >= 0 && index < list.Count)
                {
                    if (fieldInfo.GetValue(list[index]).Equals(fieldValue))
                    {
                        return list[index];
                    }
                }
            }
            
            for (int i = 0; i < list.Count; i++)
            {
                if (fieldInfo.GetValue(list[i]).Equals(fieldValue))
                {
                    return list[i];
                }
            }
            
            Debug.LogError($"GetCfgData fail with type:{typeof(T)} propertyName:{fieldName} propertyValue:{fieldValue}");
            return default;
        }

        public string GetTip(TipType tipType)
        {
            // tipCfgDataDict exists only after the tip table has loaded.
            if (tipCfgDataDict.TryGetValue(tipType, out var tipCfgData))
            {
                return tipCfgData.value;
            }
            
            // TipType.Null misses quietly. Every miss returns an empty string.
            if(tipType != TipType.Null)
            {
                Debug.LogError($"GetTip fail with type:{tipType}");
            }
            
            return "";
        }

        public WorkerCfgData GetWorkerCfgData(int level)
        {
            // Level-keyed rows are usually stored in order from level 1, so level 3 is tried at
            // index 2. If that row's level differs, a full scan follows. The mine, exit and
            // checkpoint getters below use the same pattern.
            int index = level - 1;
            if (index >= 0 && index < workCfgDataList.Count && workCfgDataList[index].level == level)
            {
                return workCfgDataList[index];
            }

            for (int i = 0; i < workCfgDataList.Count; i++)
            {
                if (workCfgDataList[i].level == level)
                {
                    return workCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetWorkerCfgData fail with level:{level}");
            return default;
        }

        public SpawnWorkerCfgData GetSpawnWorkerCfgData(int count)
        {
            // Same fast path as the level getters, keyed by worker count. A miss returns null.
            int index = count - 1;
            if (index >= 0 && index < spawnWorkerCfgDataList.Count && spawnWorkerCfgDataList[index].count == count)
            {
                return spawnWorkerCfgDataList[index];
            }

            for (int i = 0; i < spawnWorkerCfgDataList.Count; i++)
            {
                if (spawnWorkerCfgDataList[i].count == count)
                {
                    return spawnWorkerCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetSpawnWorkerCfgData fail with count:{count}");
            return null;
        }

        public MineCfgData GetMineCfgData(int level)
        {
            int index = level - 1;
            if (index >= 0 && index < mineCfgDataList.Count && mineCfgDataList[index].level == level)
            {
                return mineCfgDataList[index];
            }

            for (int i = 0; i < mineCfgDataList.Count; i++)
            {
                if (mineCfgDataList[i].level == level)
                {
                    return mineCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetMineCfgData fail with level:{level}");
            return default;
        }

        public ExitCfgData GetExitCfgData(int level)
        {
            int index = level - 1;
            if (index >= 0 && index < exitCfgDataList.Count && exitCfgDataList[index].level == level)
            {
                return exitCfgDataList[index];
            }

            for (int i = 0; i < exitCfgDataList.Count; i++)
            {
                if (exitCfgDataList[i].level == level)
                {
                    return exitCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetExitCfgData fail with level:{level}");
            return default;
        }

        public CheckPointCfgData GetCheckPointCfgData(int level)
        {
            int index = level - 1;
            if (index >= 0 && index < checkPointCfgDataList.Count && checkPointCfgDataList[index].level == level)
            {
                return checkPointCfgDataList[index];
            }

            for (int i = 0; i < checkPointCfgDataList.Count; i++)
            {
                if (checkPointCfgDataList[i].level == level)
                {
                    return checkPointCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetCheckPointCfgData fail with level:{level}");
            return default;
        }
        
        public MineWellsCfgData GetMineWellsData(int id, int level)
        {
            for (int l = 0; l < mineWellsCfgDataList.Count; l++)
            {
                // Returns the first row matching both id and level.
                if (mineWellsCfgDataList[l].id == id && mineWellsCfgDataList[l].level == level)
                {
                    return mineWellsCfgDataList[l];
                }
            }
            
            Debug.LogError($"GetMineWellsData fail with id:{id} level:{level}");
            return default;
        }

        public BuildingCfgData GetBuildingCfgData(EntityType entityType, int id)
        {
            for (int i = 0; i < buildingCfgDataList.Count; i++)
            {
                if (buildingCfgDataList[i].entityType == entityType && buildingCfgDataList[i].id == id)
                {
                    return buildingCfgDataList[i];
                }
            }
            
            Debug.LogError($"GetBuildingCfgData fail with entityType:{entityType} id:{id}");
            return default;
        }
        public BuildingAdvanceCfgData GetBuildingAdvanceData( int id, int level)
        {
            for (int l = 0; l < buildingAdvanceDataList.Count; l++)
            {
                // Returns the first row for this id whose highestLevel is above level. For
                // example, if id 1 has rows at 10 and 25, level 12 gets the 25 row, and level 30
                // is logged as a miss.
                if (buildingAdvanceDataList[l].id == id && level < buildingAdvanceDataList[l].highestLevel)
                {
                    return buildingAdvanceDataList[l];
                }
            }
            
            Debug.LogError($"BuildingAdvanceCfgData fail with level and id :{level},{id}");
            return default;
        }
        /// <summary>
        /// Multiplies goldMultiple from each of the id's rows the level has reached, skipping other
        /// ids' rows. It returns at the first of the id's rows not reached, so the id's rows must be
        /// in ascending order. For example, multiples 2 and 3 at levels the building has passed give
        /// 6.
        /// </summary>
        public BigNumber GetBuildingAdvanceDataGoldMultiple( int id, int level)
        {
            // Starting at 1 means a level that reaches none of the id's rows, or an id with no
            // rows, gives a multiplier of 1.
            BigNumber buildingAdvanceMul = (BigNumber)1;
            for (int l = 0; l < buildingAdvanceDataList.Count; l++)
            {
                if (buildingAdvanceDataList[l].id == id && level >= buildingAdvanceDataList[l].highestLevel)
                {
                    buildingAdvanceMul *= (BigNumber)buildingAdvanceDataList[l].goldMultiple;
                }
                else if (buildingAdvanceDataList[l].id == id)
                {
                    return buildingAdvanceMul;
                }
                
            }
            
            return buildingAdvanceMul;
        }
        
        public ChestCfgData GetChestCfgData(int id)
        {
            for (int i = 0; i < chestCfgDataList.Count; i++)
            {
                if (chestCfgDataList[i].id == id)
                {
                    return chestCfgDataList[i];
                }
            }
            
            Debug.LogError($"ChestCfgData fail with id :{id}");
            return null;
        }

        public CardCfgData GetCardCfgData(int id, int rarity)
        {
            for (int i = 0; i < cardCfgDataList.Count; i++)
            {
                // The same card id can appear once per rarity, so both keys must match.
                if (cardCfgDataList[i].id == id && cardCfgDataList[i].rarity == rarity)
                {
                    return cardCfgDataList[i];
                }
            }
            
            Debug.LogError($"CardCfgData fail with id and rarity :{id},{rarity}");
            return null;
        }
        public int GetCardRarityCount(int rarity)
        {
            // Counts are cached, including zero counts, so later changes to the card list are not
            // reflected.
            if (cardRarityCount.TryGetValue(rarity, out var count))
                return count;
            int ret = 0;
            
            for (int i = 0; i < cardCfgDataList.Count; i++)
            {
                if (cardCfgDataList[i].rarity == rarity)
                {
                    ret++;
                }
            }
            
            cardRarityCount.Add(rarity,ret);

            return ret;
        }
        public void GetCardRarityCardsID(int rarity, int stageId, out List<int> rarityCardsId)
        {
            rarityCardsId = new List<int>();
            for (int i = 0; i < cardCfgDataList.Count; i++)
            {
                // Includes every card shown from stageId or earlier. For example, a card with
                // stageStartShow 3 is listed for stage 3 and every later stage.
                if (cardCfgDataList[i].rarity == rarity && stageId >= cardCfgDataList[i].stageStartShow)
                {
                    rarityCardsId.Add(cardCfgDataList[i].id);
                }
            }
        }

        /// <summary>
        /// Only cards first shown at exactly stageId are collected. The caller's list is reused, or
        /// created if null, and cleared first.
        /// </summary>
        public void GetCardCfgDatasByStartShowStage(int stageId, ref List<CardCfgData> list)
        {
            if (list == null)
            {
                list = new List<CardCfgData>();
            }
            list.Clear();
            
            for (int i = 0; i < cardCfgDataList.Count; i++)
            {
                if (stageId == cardCfgDataList[i].stageStartShow)
                {
                    list.Add(cardCfgDataList[i]);
                }
            }
        }

        public bool HasNewCardsToShow(int stageId)
        {
            // Uses the same exact-stage test as GetCardCfgDatasByStartShowStage but builds no
            // list.
            return cardCfgDataList.Any(t => stageId == t.stageStartShow);
        }

        public string GetItemString(string key)
        {
            var data = GetItemStringData(key);
            // Missing keys give an empty string; GetItemStringData logs them.
            return data?.value ?? "";
        }

        private ItemStringCfgData GetItemStringData(string nameKey)
        {
            if (listItemStringDict.TryGetValue(nameKey, out ItemStringCfgData itemStringCfgData))
            {
                return itemStringCfgData;
            }

            // Only hits are cached. A missing key is rescanned and logged on every call.
            for (int i = 0; i < itemStringCfgDataList.Count; i++)
            {
                if (nameKey == itemStringCfgDataList[i].key)
                {
                    listItemStringDict.Add(nameKey, itemStringCfgDataList[i]);
                    return itemStringCfgDataList[i];
                }
            }
            
            Debug.LogError($"ItemStringCfgData fail with nameKey :{nameKey}");
            return null;
        }

        public StageInfoCfgData GetStageInfoCfgData(ThemeType themeType, int id)
        {
            foreach (var stageInfoCfgData in stageInfoCfgDataList)
            {
                if (stageInfoCfgData.themeType == themeType && stageInfoCfgData.id == id)
                {
                    return stageInfoCfgData;
                }
            }
            Debug.LogError($"GetStageInfoCfgData fail with themeType:{themeType} id:{id}");
            return null;
        }

        public bool IsLastStage(ThemeType themeType, int id)
        {
            // Scans from the end, so the theme's last row in list order decides. A theme with no
            // rows gives false.
            for (int i = stageInfoCfgDataList.Count - 1; i >= 0; i--)
            {
                var stageInfoCfgData = stageInfoCfgDataList[i];
                if (stageInfoCfgData.themeType == themeType)
                {
                    return stageInfoCfgData.id == id;
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps within the theme. For example, with theme ids 1, 2, 3, id 2 gives 3 and id 3 gives
        /// 1. An id not found is logged and returned unchanged.
        /// </summary>
        public int GetNextStageId(ThemeType themeType, int id)
        {
            bool nextReady = false;
            int themeStartIndex = -1;
            for (int i = 0; i < stageInfoCfgDataList.Count; i++)
            {
                var stageInfoCfgData = stageInfoCfgDataList[i];
                if (stageInfoCfgData.themeType == themeType)
                {
                    if (themeStartIndex == -1)
                    {
                        themeStartIndex = i;
                    }
                    
                    if (nextReady)
                    {
                        return stageInfoCfgData.id;
                    }

                    if (stageInfoCfgData.id == id)
                    {
                        nextReady = true;
                    }
                }
            }
            if (nextReady && themeStartIndex != -1)
            {
                return stageInfoCfgDataList[themeStartIndex].id;
            }
            
            Debug.LogError($"GetNextStageId failed with themeType:{themeType} id:{id}");
            return id;
        }
        
        public int GetPreStageId(ThemeType themeType, int id)
        {
            bool preReady = false;
            int themeStartIndex = -1;
            // This mirrors GetNextStageId but scans backwards, so themeStartIndex ends up as the
            // theme's last row. With ids 1, 2, 3, id 1 gives 3.
            for (int i = stageInfoCfgDataList.Count - 1; i >= 0; i--)
            {
                var stageInfoCfgData = stageInfoCfgDataList[i];
                if (stageInfoCfgData.themeType == themeType)
                {
                    if (themeStartIndex == -1)
                    {
                        themeStartIndex = i;
                    }
                    
                    if (preReady)
                    {
                        return stageInfoCfgData.id;
                    }

                    if (stageInfoCfgData.id == id)
                    {
                        preReady = true;
                    }
                }
            }
            if (preReady && themeStartIndex != -1)
            {
                return stageInfoCfgDataList[themeStartIndex].id;
            }
            
            Debug.LogError($"GetPreStageId failed with themeType:{themeType} id:{id}");
            return id;
        }
        
        public MineRewardCfgData GetMineRewardCfgData(MineType mineType)
        {
            // Returns the first row of this mine type. Unlike most getters, a miss returns default
            // without logging.
            for (int i = 0; i < mineRewardCfgDataList.Count; i++)
            {
                var mineRewardCfgData = mineRewardCfgDataList[i];
                if (mineRewardCfgData.mineType == mineType)
                {
                    return mineRewardCfgData;
                }
            }
            
            return default;
        }
        
        public MineRewardCfgData GetMineRewardCfgData(ItemType itemType, int itemId)
        {
            for (int i = 0; i < mineRewardCfgDataList.Count; i++)
            {
                var mineRewardCfgData = mineRewardCfgDataList[i];
                if (mineRewardCfgData.itemType == itemType && mineRewardCfgData.itemId == itemId)
                {
                    return mineRewardCfgData;
                }
            }
            
            return default;
        }

        public void GetCardUpgradeCount(int rarity, int level, out int cardNum, out BigNumber techNum)
        {
            // Preset to the largest values, so a missing rarity and level pair yields huge counts
            // instead of zero.
            cardNum = int.MaxValue;
            techNum = BigNumber.PositiveInfinity;

            for (int i = 0; i < cardUpgradeCfgDataList.Count; i++)
            {
                if (cardUpgradeCfgDataList[i].rarity == rarity && cardUpgradeCfgDataList[i].level == level)
                {
                    cardNum = cardUpgradeCfgDataList[i].upgradeCount;
                    techNum = cardUpgradeCfgDataList[i].upgradeTechCount;
                    return;
                }
            }
            
            Debug.LogError($"GetCardUpgradeCfgData fail with rarity:{rarity} level:{level}");
        }

        public BuffCfgData GetBuffCfgData(int buffId)
        {
            for (int i = 0; i < buffCfgDataList.Count; i++)
            {
                var data = buffCfgDataList[i];
                if (data.id == buffId)
                {
                    return data;
                }
            }
            
            Debug.LogError($"GetBuffCfgData failed with buffId:{buffId}");
            return null;
        }

        public List<BuffCfgData> GetBuffCfgDatas(int[] buffIds, List<BuffCfgData> cachedList = null)
        {
            // A null buffIds adds nothing. cachedList is not cleared, so results are appended to
            // what it already holds. Unknown ids are skipped after GetBuffCfgData logs them.
            int count = buffIds?.Length ?? 0;
            if (cachedList == null)
            {
                cachedList = new List<BuffCfgData>(count);
            }

            for (int i = 0; i < count; i++)
            {
                var cfgData = GetBuffCfgData(buffIds[i]);
                if (cfgData != null)
                {
                    cachedList.Add(cfgData);
                }
            }
            
            return cachedList;
        }

        public BigNumber GetCardBuildingBuffCfgData(int rarity, int level)
        {
            for (int i = 0; i < cardBuildingBuffCfgDataList.Count; i++)
            {
                if (cardBuildingBuffCfgDataList[i].rarity == rarity && cardBuildingBuffCfgDataList[i].level == level)
                {
                    return cardBuildingBuffCfgDataList[i].buildingGoldBuff;
                }
            }
            
            Debug.LogError($"GetCardBuildingBuffCfgData fail with rarity:{rarity} level:{level}");
            // A missing rarity and level pair gives a buff of 1.
            return (BigNumber)1;
        }

        public List<RandomSupplyCfgData> GetRandomSupplyCfgDataList(int poolId, List<RandomSupplyCfgData> cachedList = null)
        {
            if (cachedList == null)
            {
                cachedList = new List<RandomSupplyCfgData>();
            }
            
            // The caller's list is cleared and then filled with the pool's rows in file order. An
            // unknown pool leaves it empty, and editing it does not change the stored pool.
            cachedList.Clear();
            if (randomSupplyCfgDataDict.TryGetValue(poolId, out var list))
            {
                cachedList.AddRange(list);
            }
            return cachedList;
        }

        public RandomSupplyCfgData GetRandomSupplyCfgData(int uid)
        {
            // uid is the load-time row index, so every pool is scanned. For example, uid 2 from
            // the earlier example is found in pool 1.
            foreach (var cfgDatas in randomSupplyCfgDataDict.Values)
            {
                foreach (var cfgData in cfgDatas)
                {
                    if (cfgData.uid == uid)
                    {
                        return cfgData;
                    }
                }
            }
            
            Debug.LogError($"GetRandomSupplyCfgData fail with uid:{uid}");
            return null;
        }
    }
}
