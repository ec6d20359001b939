using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	/// <summary>
	/// Tip keys double as table keys, so existing values must not be renumbered.
	/// </summary>
	public enum TipType
	{
		/// <summary>
		/// {"type": "null","value": "当前缺少如下提示的key","desc": "！！！拿此key用！！！"}
		/// </summary>
		Null = -1,
		/// <summary>
		/// {"type": "0","value": "Not enough gold"}
		/// </summary>
		SpawnWorkerSupplyNotEnoughGold=0,
		/// <summary>
		/// {"type": "1","value": "Worker over load"}
		/// </summary>
		SpawnWorkerSupplyReachUpperLimit=1,
		/// <summary>
		/// {"type": "2","value": "Mine shafts not unlocked"}
		/// </summary>
		OpenExitWhileNotAllMineWellsUnlocked=2,
		/// <summary>
		/// {"type": "3","value": "Mine shafts not unlocked"}
		/// </summary>
		OpenCheckPointWhileNotAllMineWellsUnlocked=3,
		/// <summary>
		/// {"type": "4","value": "Not enough gold"}
		/// </summary>
		UpgradeBuildingNotEnoughGold=4,
		/// <summary>
		/// {"type": "5","value": "LVL <size=15>{0}</size>"}
		/// </summary>
		LevelText=5,
		/// <summary>
		/// {"type": "6","value": "Not enough Tech"}
		/// </summary>
		UpgradeCardNotEnoughTechPoints=6,
		/// <summary>
		/// {"type": "7","value": "Not qualified card"}
		/// </summary>
		UpgradeCardNotEnoughCards=7,
		/// <summary>
		/// {"type": 8,"value": "To level up the current exclusive mine shaft"}
		/// </summary>
		MineWellsLocked=8,
		/// <summary>
		/// {"type": 9,"value": "TAP TO REORGANIZE OPERATION"}
		/// </summary>
		TapToContinue=9,
		/// <summary>
		/// {"type": 10,"value": "LVL <size=15>{0}</size>"}
		/// </summary>
		ShortLevelText=10,
		/// <summary>
		/// {"type": 11,"value": "UNLOCK"}
		/// </summary>
		Unlock=11,
		/// <summary>
		/// {"type": 12,"value": "Continue"}
		/// </summary>
		Continue=12,
		/// <summary>
		/// {"type": 13,"value": "数据加载中，请稍后"}
		/// </summary>
		Loading=13,
		/// <summary>
		/// {"type": 14,"value": "航行中"}
		/// </summary>
		FlyToNextPlanet=14,
		/// <summary>
		/// {"type": 15,"value": "下一颗星球现在开放！"}
		/// </summary>
		ToTheNextPlanet=15,
		/// <summary>
		/// {"type": 16,"value": "下一颗星球尚未开放，敬请期待！"}
		/// </summary>
		ToTheNextPlanetAllStagePassed=16,
		/// <summary>
		/// {"type": 100,"value": "【TEMP】  AFK REWARD"}
		/// </summary>
		AfkRewardTitle=100,
		/// <summary>
		/// {"type": 101,"value": "【TEMP】  I've been AFK  <color=#FF2828>{0}</color>。 Here's a reward for your efforts,"}
		/// </summary>
		AfkRewardDesc1=101,
		/// <summary>
		/// {"type": 102,"value": "【TEMP】  Watch  <color=#FFCF05>{0}</color>  ADs to get "}
		/// </summary>
		AfkRewardDesc2=102,
		/// <summary>
		/// {"type": 103,"value": "【TEMP】  {0}H {1}M"}
		/// </summary>
		AfkDuration=103,
		/// <summary>
		/// {"type": 104,"value": "【TEMP】  Gold（NULL）"}
		/// </summary>
		GetAfkReward=104,
		/// <summary>
		/// {"type": 105,"value": "【TEMP】  Gold（NULL）"}
		/// </summary>
		GetDoubleAfkReward=105,
		/// <summary>
		/// {"type": 200,"value": "{0}D{1}H{2}M{3}S"}
		/// </summary>
		LeftTimeDayHourMinuteSecond=200,
		/// <summary>
		/// {"type": 201,"value": "{0}H{1}M{2}S"}
		/// </summary>
		LeftTimeHourMinuteSecond=201,
		/// <summary>
		/// {"type": 202,"value": "{0}M{1}S"}
		/// </summary>
		LeftTimeMinuteSecond=202,
		/// <summary>
		/// {"type": 203,"value": "{0}S"}
		/// </summary>
		LeftTimeSecond=203,
		/// <summary>
		/// {"type": 204,"value": "{0} D {1} H {2} M {3} S"}
		/// </summary>
		LeftTimeWithSpaceDayHourMinuteSecond=204,
		/// <summary>
		/// {"type": 205,"value": "{0} H {1} M {2} S"}
		/// </summary>
		LeftTimeWithSpaceHourMinuteSecond=205,
		/// <summary>
		/// {"type": 206,"value": "{0} M {1} S"}
		/// </summary>
		LeftTimeWithSpaceMinuteSecond=206,
		/// <summary>
		/// {"type": 207,"value": "{0}D{1}H{2}M"}
		/// </summary>
		LeftTimeDayHourMinute=207,
		/// <summary>
		/// {"type": 208,"value": "{0}H{1}M"}
		/// </summary>
		LeftTimeHourMinute=208,
		/// <summary>
		/// {"type": 209,"value": "{0}M"}
		/// </summary>
		LeftTimeMinute=209,
		/// <summary>
		/// {"type": 210,"value": "{0} D {1} H {2} M"}
		/// </summary>
		LeftTimeWithSpaceDayHourMinute=210,
		/// <summary>
		/// {"type": 211,"value": "{0} H {1} M"}
		/// </summary>
		LeftTimeWithSpaceHourMinute=211,
		/// <summary>
		/// {"type": 212,"value": "D"}
		/// </summary>
		Day=212,
		/// <summary>
		/// {"type": 213,"value": "H"}
		/// </summary>
		Hour=213,
		/// <summary>
		/// {"type": 214,"value": "M"}
		/// </summary>
		Minute=214,
		/// <summary>
		/// {"type": 215,"value": "S"}
		/// </summary>
		Second=215,
		/// <summary>
		/// {"type": 300,"value": "Collectibles card"}
		/// </summary>
		Cards=300,
		/// <summary>
		/// {"type": 301,"value": "Decimate all the same <color=#FF2828>color</color> mine shafts near every clocked in worker"}
		/// </summary>
		CardsEffectDesc=301,
		/// <summary>
		/// {"type": 302,"value": "GET"}
		/// </summary>
		CardsFound=302,
		/// <summary>
		/// {"type": 303,"value": "Syuthesize the same card and collect it"}
		/// </summary>
		CardsNotFound=303,
		/// <summary>
		/// {"type": 304,"value": "GOAL"}
		/// </summary>
		CardsLocked=304,
		/// <summary>
		/// {"type": 305,"value": "AUTO\nSHORT"}
		/// </summary>
		CardsAutoShort=305,
		/// <summary>
		/// {"type": 306,"value": "AUTO\nLONG"}
		/// </summary>
		CardsAutoLong=306,
		/// <summary>
		/// {"type": 307,"value": "AUTO\nON"}
		/// </summary>
		CardsAutoOn=307,
		/// <summary>
		/// {"type": 308,"value": "AUTO\nOFF"}
		/// </summary>
		CardsAutoOff=308,
		/// <summary>
		/// {"type": 309,"value": "UPGRADE"}
		/// </summary>
		CardsUpgrade=309,
		/// <summary>
		/// {"type": 310,"value": "MAX"}
		/// </summary>
		CardsNoMineshaft=310,
		/// <summary>
		/// {"type": 311,"value": "PERMANENT BOOST"}
		/// </summary>
		CardsPermanentBoost=311,
		/// <summary>
		/// {"type": 312,"value": "Kill All Exclusive Mine shafts"}
		/// </summary>
		CardsLockedOpenChest=312,
		/// <summary>
		/// {"type": 313,"value": "unlock new card"}
		/// </summary>
		CardsUnlockNewCard=313,
		/// <summary>
		/// {"type": 400,"value": "Hi, Captain, this is where the action is. \nOpen the transport under the base to receive supplies.\nNow Tap to the special mine.You must destroy it to progress to the next level."}
		/// </summary>
		MiningGuideText=400,
		/// <summary>
		/// {"type": 401,"value": "Two workers can merge into a better one."}
		/// </summary>
		WorkerSynthesisGuideText=401,
	}

    /// <summary>
    /// tipType is the lookup key, and value is the display text for it.
    /// </summary>
    [Serializable]
	public struct TipCfgData
    {
		/// <summary>
		/// 1:Tip类型@KEY
		/// KEY为
		/// Null = -1
		/// SpawnWorkerSupplyNotEnoughGold = ( int )0
		/// SpawnWorkerSupplyReachUpperLimit = ( int )1
		/// OpenExitWhileNotAllMineWellsUnlocked = ( int )2
		/// OpenCheckPointWhileNotAllMineWellsUnlocked = ( int )3
		/// UpgradeBuildingNotEnoughGold = ( int )4
		/// LevelText = ( int )5
		/// UpgradeCardNotEnoughTechPoints = ( int )6
		/// UpgradeCardNotEnoughCards = ( int )7
		/// MineWellsLocked = ( int )8
		/// TapToContinue = ( int )9
		/// ShortLevelText = ( int )10
		/// Unlock = ( int )11
		/// Continue = ( int )12
		/// Loading = ( int )13
		/// FlyToNextPlanet = ( int )14
		/// ToTheNextPlanet = ( int )15
		/// ToTheNextPlanetAllStagePassed = ( int )16
		/// AfkRewardTitle = ( int )100
		/// AfkRewardDesc1 = ( int )101
		/// AfkRewardDesc2 = ( int )102
		/// AfkDuration = ( int )103
		/// GetAfkReward = ( int )104
		/// GetDoubleAfkReward = ( int )105
		/// LeftTimeDayHourMinuteSecond = ( int )200
		/// LeftTimeHourMinuteSecond = ( int )201
		/// LeftTimeMinuteSecond = ( int )202
		/// LeftTimeSecond = ( int )203
		/// LeftTimeWithSpaceDayHourMinuteSecond = ( int )204
		/// LeftTimeWithSpaceHourMinuteSecond = ( int )205
		/// LeftTimeWithSpaceMinuteSecond = ( int )206
		/// LeftTimeDayHourMinute = ( int )207
		/// LeftTimeHourMinute = ( int )208
		/// LeftTimeMinute = ( int )209
		/// LeftTimeWithSpaceDayHourMinute = ( int )210
		/// LeftTimeWithSpaceHourMinute = ( int )211
		/// Day = ( int )212
		/// Hour = ( int )213
		/// Minute = ( int )214
		/// Second = ( int )215
		/// Cards = ( int )300
		/// CardsEffectDesc = ( int )301
		/// CardsFound = ( int )302
		/// CardsNotFound = ( int )303
		/// CardsLocked = ( int )304
		/// CardsAutoShort = ( int )305
		/// CardsAutoLong = ( int )306
		/// CardsAutoOn = ( int )307
		/// CardsAutoOff = ( int )308
		/// CardsUpgrade = ( int )309
		/// CardsNoMineshaft = ( int )310
		/// CardsPermanentBoost = ( int )311
		/// CardsLockedOpenChest = ( int )312
		/// CardsUnlockNewCard = ( int )313
		/// MiningGuideText = ( int )400
		/// WorkerSynthesisGuideText = ( int )401
		/// 
		/// </summary>
		public TipType tipType;
		/// <summary>
		/// 2:Insufficient gold
		/// Upper limit
		/// 
		/// Reach upper limit
		/// 
		/// The mine shaft switch is on
		/// 
		/// When the mine shaft switch is on
		/// 
		/// When the mine shaft switch is on
		/// 
		/// Level {0}
		/// 
		/// Not in the barrier
		/// 
		/// Mine shaft is locked.
		/// Please level up the mine shaft card of the current area
		/// 
		/// TAP TO CONTINUE
		/// 
		/// Level {0}
		/// 
		/// Unlock
		/// </summary>
		public string value;
		
	}
}
