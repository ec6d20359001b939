/*
 * Debug panel that lets a tester switch language, add or remove bag items, skip time, spawn
 * workers, jump to a stage and adjust anti-addiction settings. InitTransform fills the dropdowns
 * from enums, and OnEnter then fills the item and stage lists that depend on the chosen type. Most
 * actions either call an ECS system directly or append an entry to a dynamic buffer on the world's
 * singleton entity. Each item change handled here ends with a bag printout and a buff
 * recalculation.
 */
using Torrevan.AntiAddiction;
using Torrevan.Common;
using Torrevan.Data;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Data;
using Fenleno.Utils;
using Debug = UnityEngine.Debug;
using CardCfgData = Torrevan.Data.Config.CardCfgData;
using ItemCfgData = Torrevan.Data.Config.ItemCfgData;
using Language = Torrevan.Common.Language;
using Unity.Entities;
using Unity.Mathematics;
using System;
using System.Globalization;
using Torrevan.Data.Config;

// 作弊面板
namespace Torrevan.UI
{
    public class PanelCheat : PanelBase
    {
        public Text versionText;
        public Dropdown languageDropdown;
        /// <summary>
        /// Free-form item list used by the batch add and remove buttons.
        /// </summary>
        public InputField itemsInputField;
        public Dropdown itemTypeDropdown, itemIdDropdown;
        /// <summary>
        /// Count for a single item add or remove, seconds to skip, and level of the worker to
        /// spawn.
        /// </summary>
        public InputField itemCountInputField, skipTimeInputField, spawnWorkerLevelInputField;
        public Dropdown stageThemeTypeDropdown, stageIdDropdown;
        public Dropdown antiAddictionDropdown;
        public Text antiAddictionText;
        public InputField antiAddictionTimeInputField;
        /// <summary>
        /// Item configs of the selected item type; itemIdDropdown option i corresponds to entry i.
        /// </summary>
        private List<ItemCfgData> itemCfgDataList;
        protected override bool InitTransform()
        {
            base.InitTransform();

            // Shows the bare application version at once, then replaces it with commit id, commit
            // date and version if the version config loads without error.
            versionText.text = Application.version;
            ConfigTool.LoadConfigAsync<ApplicationVersionCfgData>("version", new ResMgr.LoadAssetDelegate<ApplicationVersionCfgData>((result, errorMsg, loadParam) =>
            {
                if (string.IsNullOrEmpty(errorMsg))
                {
                    versionText.text = result.commitId + " | " + result.GetLastCommitDate() + " | " + Application.version;
                }
            }));

            var dropdownOptionDatas = new List<Dropdown.OptionData>();
            // Options are added for values 0 to TotalCount - 1 in order, so a dropdown index casts
            // straight back to the enum value, as OnItemTypeDropdown and OnThemeTypeDropdown do.
            for (var i = 0; i < (int)ItemType.TotalCount; i++)
            {
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = string.Format("{0} ({1})", Tool.GetEnumStrValue((ItemType)i), i),
                    image = null,
                });
            }
            itemTypeDropdown.options = dropdownOptionDatas;

            dropdownOptionDatas = new List<Dropdown.OptionData>();
            for (var i = 0; i < (int)ThemeType.TotalCount; i++)
            {
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = string.Format("{0} ({1})", Tool.GetEnumStrValue((ThemeType)i), i),
                    image = null,
                });
            }
            stageThemeTypeDropdown.options = dropdownOptionDatas;

            dropdownOptionDatas = new List<Dropdown.OptionData>();
            // The option index is taken as the Language value both when preselecting the current
            // language below and when OnSwitchLanguageBtnClick casts it back.
            var languageNameArr = Enum.GetNames(typeof(Language));
            for (var i = 0; i < languageNameArr.Length; i++)
            {
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = languageNameArr[i],
                    image = null,
                });
            }
            languageDropdown.options = dropdownOptionDatas;

            languageDropdown.value = (int)CommonEnv.Language;

            dropdownOptionDatas = new List<Dropdown.OptionData>();
            var switchStateNameArr = Enum.GetNames(typeof(SwitchState));
            for (var i = 0; i < switchStateNameArr.Length; i++)
            {
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = switchStateNameArr[i],
                    image = null,
                });
            }
            antiAddictionDropdown.options = dropdownOptionDatas;

            // As with language, the option index is treated as the SwitchState value in both
            // directions.
            antiAddictionDropdown.value = (int)AntiAddictionMgr.SwitchState;

            // The on/off label comes from IsAntiAddictionEnabled, not from the dropdown value.
            antiAddictionText.text = AntiAddictionMgr.IsAntiAddictionEnabled ? "开" : "关";

            antiAddictionTimeInputField.text = AntiAddictionMgr.LimitTimeS.ToString(CultureInfo.InvariantCulture);

            return true;
        }

        /// <summary>
        /// Fills the item id and stage lists for whatever types the dropdowns currently show.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            OnItemTypeDropdown();
            OnThemeTypeDropdown();
        }

        /// <summary>
        /// 点击切换语言按钮
        /// </summary>
        public void OnSwitchLanguageBtnClick()
        {
            // When the chosen language is already active nothing reloads; only a tip is shown.
            var language = (Language)languageDropdown.value;
            if (language != CommonEnv.Language)
            {
                CommonEnv.Language = language;
                TorrevanWorld.cfgData.ResetLoadProgress(null);
                // Once configs for the new language are loaded, every UiItemBase under the canvas,
                // inactive ones included, refreshes its texts before the language change event is
                // broadcast.
                TorrevanWorld.cfgData.SwitchLanguage(language, () =>
                {
                    foreach (var item in Singleton<UIMgr>.Instance.GetCanvas().gameObject.GetComponentsInChildren<UiItemBase>(true))
                    {
                        item.OnLanguageChange();
                    }
                    // 发送语言切换事件
                    Singleton<UIMgr>.Instance.eventCenter.Broadcast(UIEvent.LanguageChange);

                    Singleton<UIMgr>.Instance.ShowTip("切换成功");
                });
            }
            else
            {
                Singleton<UIMgr>.Instance.ShowTip("选择的语言与当前语言相同");
            }
        }

        /// <summary>
        /// 点击打印背包道具按钮
        /// </summary>
        public void OnPrintBagItemBtnClick()
        {
            TorrevanWorld.world.GetExistingSystem<BagSystem>().PrintBagContent();
        }

        /// <summary>
        /// 点击重置玩家登录记录按钮
        /// </summary>
        public void OnResetPlayerDataBtnClick()
        {
            // Clears persisted data; the tip tells the tester it only applies after a restart.
            TorrevanWorld.world.GetExistingSystem<PersistentStorageSystem>().CleanUp();
            Singleton<UIMgr>.Instance.ShowTip("数据已重置，重启游戏后生效！");
        }

        /// <summary>
        /// 点击给予道具按钮（支持批量）
        /// </summary>
        public void OnAddBagItemsBtnClick()
        {
            // The batch text is passed unparsed to BagSystem, which reads the
            // ItemType,ItemID,Count,Rarity format shown in the tip.
            var itemsString = itemsInputField.text;
            if (string.IsNullOrEmpty(itemsString))
            {
                Singleton<UIMgr>.Instance.ShowTip("道具字符串格式为：ItemType,ItemID,Count,Rarity");
                return;
            }

            TorrevanWorld.world.GetExistingSystem<BagSystem>().AddBagItemData(itemsString);

            OnBagItemModified();
        }

        /// <summary>
        /// 点击清除道具按钮（支持批量）
        /// </summary>
        public void OnRemoveBagItemsBtnClick()
        {
            var itemsString = itemsInputField.text;
            if (string.IsNullOrEmpty(itemsString))
            {
                Singleton<UIMgr>.Instance.ShowTip("道具字符串格式为：ItemType,ItemID,Count,Rarity");
                return;
            }

            TorrevanWorld.world.GetExistingSystem<BagSystem>().RemoveBagItemData(itemsString);

            OnBagItemModified();
        }

        /// <summary>
        /// 道具类型下拉菜单刷新
        /// </summary>
        public void OnItemTypeDropdown()
        {
            var itemType = (ItemType)itemTypeDropdown.value; // 获取当前选择的道具类型
            if (TorrevanWorld == null) return;
            // Cached so the single add and remove buttons can map the selected id option back to
            // its config.
            itemCfgDataList = TorrevanWorld.cfgData.itemCfgDataDict[itemType];
            var dropdownOptionDatas = new List<Dropdown.OptionData>();
            for (var i = 0; i < itemCfgDataList.Count; i++)
            {
                ItemCfgData cfgData = itemCfgDataList[i];
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = string.Format("{0} (ID:{1})", cfgData.comment, cfgData.id),
                    image = null,
                });
            }
            itemIdDropdown.options = dropdownOptionDatas;
            // Selection resets to the first entry because the previous index may not exist in the
            // new list.
            itemIdDropdown.value = 0;
        }

        /// <summary>
        /// 点击给予道具按钮
        /// </summary>
        public void OnAddBagItemBtnClick()
        {
            // An empty count defaults to 1 and is written back into the field.
            if (string.IsNullOrEmpty(itemCountInputField.text)) itemCountInputField.text = "1";
            var cfgData = itemCfgDataList[itemIdDropdown.value];
            // Builds the same format as the batch field: an item with type value 2, id 12 and
            // count 5 becomes "2,12,5". A card also gets its rarity appended, for example ",1".
            var dataString = string.Format("{0},{1},{2}", (int)cfgData.itemType, cfgData.id, itemCountInputField.text);
            if (cfgData.itemType == ItemType.Card)
            {
                dataString += "," + ((CardCfgData)cfgData).rarity;
            }

            TorrevanWorld.world.GetExistingSystem<BagSystem>().AddBagItemData(dataString);

            OnBagItemModified();
        }

        /// <summary>
        /// 点击清除道具按钮
        /// </summary>
        public void OnRemoveBagItemBtnClick()
        {
            if (string.IsNullOrEmpty(itemCountInputField.text)) itemCountInputField.text = "1";
            var cfgData = itemCfgDataList[itemIdDropdown.value];
            var dataString = string.Format("{0},{1},{2}", (int)cfgData.itemType, cfgData.id, itemCountInputField.text);
            if (cfgData.itemType == ItemType.Card)
            {
                dataString += "," + ((CardCfgData)cfgData).rarity;
            }

            TorrevanWorld.world.GetExistingSystem<BagSystem>().RemoveBagItemData(dataString);

            OnBagItemModified();
        }

        /// <summary>
        /// Prints the bag and recomputes buff effects from the changed bag contents.
        /// </summary>
        private void OnBagItemModified()
        {
            TorrevanWorld.world.GetExistingSystem<BagSystem>().PrintBagContent();
            TorrevanWorld.world.GetExistingSystem<BuffSystem>().RecalculateBuffEffects();
        }

        /// <summary>
        /// 点击跳过时间按钮
        /// </summary>
        public void OnSkipTimeBtnClick()
        {
            int seconds;
            // Input that is not an integer is ignored without a tip.
            if (int.TryParse(skipTimeInputField.text, out seconds))
            {
                Debug.Log(string.Format("作弊：跳过{0}秒", seconds));
                // The skip is requested by queuing a SkipTimeData entry on the singleton entity's
                // buffer rather than changing time here.
                DynamicBuffer<SkipTimeData> skipTimeDatas = TorrevanWorld.entityManager.GetBuffer<SkipTimeData>(TorrevanWorld.singletonEntity);
                skipTimeDatas.Add(new SkipTimeData
                {
                    skipSeconds = seconds,
                });
                Singleton<UIMgr>.Instance.ShowTip("跳过了" + UITool.GetLeftTimeString(seconds));
            }
        }

        /// <summary>
        /// 点击刷出矿工
        /// </summary>
        public void OnSpawnWorkerBtnClick()
        {
            // An empty level defaults to 1 and is written back into the field.
            if (string.IsNullOrEmpty(spawnWorkerLevelInputField.text)) spawnWorkerLevelInputField.text = "1";
            int level;
            if (int.TryParse(spawnWorkerLevelInputField.text, out level))
            {
                // Asks the supply system for a free cell. When none is valid, only an error is
                // logged and no worker is queued.
                var cellData = TorrevanWorld.world.GetExistingSystem<SpawnSupplySystem>().GetSupplyBornCellData(default);
                if (!cellData.IsValid)
                {
                    Debug.LogError("作弊：没有空格子");
                    return;
                }

                Debug.Log(string.Format("作弊：生成等级为{0}的矿工", level));
                // The worker is queued as a SpawnWorkerData entry with the free cell's row and
                // column, id 0 and target (-1, -1).
                DynamicBuffer<SpawnWorkerData> supplyDatas = TorrevanWorld.entityManager.GetBuffer<SpawnWorkerData>(TorrevanWorld.singletonEntity);
                supplyDatas.Add(new SpawnWorkerData
                {
                    row = cellData.row,
                    col = cellData.col,
                    id = 0,
                    level = level,
                    targetPosition = new int2(-1, -1),
                });

                Singleton<UIMgr>.Instance.ShowTip(string.Format("生成了等级为{0}的矿工", level));
            }
        }

        /// <summary>
        /// 关卡类型下拉菜单刷新
        /// </summary>
        public void OnThemeTypeDropdown()
        {
            if (TorrevanWorld == null) return;

            var cfgDatas = new List<StageInfoCfgData>();
            var themeType = (ThemeType)stageThemeTypeDropdown.value;
            for (var i = 0; i < TorrevanWorld.cfgData.stageInfoCfgDataList.Count; i++)
            {
                var cfgData = TorrevanWorld.cfgData.stageInfoCfgDataList[i];
                if (cfgData.themeType == themeType)
                {
                    cfgDatas.Add(cfgData);
                }
            }
            // Stages of the chosen theme, sorted by ascending id.
            cfgDatas.Sort((itemA, itemB) =>
            {
                return itemA.id.CompareTo(itemB.id);
            });

            var dropdownOptionDatas = new List<Dropdown.OptionData>();
            var selectIndex = -1;
            var curStageId = TorrevanWorld.GetSingleton<StageData>().id;
            for (var i = 0; i < cfgDatas.Count; i++)
            {
                StageInfoCfgData cfgData = cfgDatas[i];
                dropdownOptionDatas.Add(new Dropdown.OptionData
                {
                    text = string.Format("{0} (ID:{1})", cfgData.comment, cfgData.id),
                    image = null,
                });
                // Preselects the current stage only when the world's active theme is the one
                // shown; otherwise the first option ends up selected.
                if (selectIndex == -1 && TorrevanWorld.themeType == themeType && cfgData.id == curStageId)
                {
                    selectIndex = i;
                }
            }
            stageIdDropdown.options = dropdownOptionDatas;
            if (selectIndex == -1) selectIndex = 0;
            stageIdDropdown.value = selectIndex;
        }

        /// <summary>
        /// 点击选中的关卡
        /// </summary>
        public void OnSwitchStageBtnClick()
        {
            var themeType = (ThemeType)stageThemeTypeDropdown.value;
            // The stage id is parsed back out of the option text, so this relies on the "(ID:n)"
            // format written by OnThemeTypeDropdown; for example, "Stage (ID:7)" gives 7.
            var stageIdStr = stageIdDropdown.options[stageIdDropdown.value].text;
            var strArr = System.Text.RegularExpressions.Regex.Match(stageIdStr, @"\(ID:(\d+)\)").Groups;
            var id = int.Parse(strArr[1].Value);
            Debug.Log(string.Format("OnSwitchStageBtnClick themeType:{0} id:{1}", themeType, id));
            var stageData = TorrevanWorld.GetSingleton<StageData>();
            // Writes the id returned by GetPreStageId for the world's current theme and marks that
            // stage Passed with the new-stage camera animation state. The changed data is stored
            // back with SetSingleton, and then the panel closes.
            stageData.id = TorrevanWorld.cfgData.GetPreStageId(TorrevanWorld.themeType, id);
            stageData.State = StageData.StageState.Passed;
            stageData.isPassSubStage = false;
            stageData.passStageAnimState = StageData.PassStageAnimState.ShowEnterNewStageCameraAnim;
            TorrevanWorld.SetSingleton(stageData);
            Close(false);
        }

        /// <summary>
        /// 切换防沉迷开关
        /// </summary>
        public void OnAntiAddictionDropdown()
        {
            var switchState = (SwitchState)antiAddictionDropdown.value;
            // Only a changed state is applied; the label then re-reads IsAntiAddictionEnabled.
            if (switchState != AntiAddictionMgr.SwitchState)
            {
                AntiAddictionMgr.SwitchState = switchState;
                antiAddictionText.text = AntiAddictionMgr.IsAntiAddictionEnabled ? "开" : "关";
            }
        }

        /// <summary>
        /// 切换防沉迷游戏限制时间
        /// </summary>
        public void OnAntiAddictionTimeBtnClick()
        {
            // Empty input shows a hint, and text that fails to parse as a float shows the rejected
            // text; only a parsed value updates LimitTimeS.
            if (string.IsNullOrEmpty(antiAddictionTimeInputField.text))
            {
                Singleton<UIMgr>.Instance.ShowTip("请输入防沉迷游戏限制时间（单位秒）");
                return;
            }

            if (float.TryParse(antiAddictionTimeInputField.text, out float limitTimeS))
            {
                AntiAddictionMgr.LimitTimeS = limitTimeS;
                Singleton<UIMgr>.Instance.ShowTip($"防沉迷游戏限制时间设置为：{limitTimeS}秒");
            }
            else
            {
                Singleton<UIMgr>.Instance.ShowTip("字符串转换float时出错：" + antiAddictionTimeInputField.text);
            }
        }
    }
}
