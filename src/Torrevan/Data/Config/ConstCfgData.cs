using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	/// <summary>
	/// The sample for attackInterval is 0.5, so the field is a float.
	/// </summary>
	[Serializable]
	public struct ConstCfgData
    {
		/// <summary>
		/// 1:0.5  
		/// </summary>
		public float attackInterval;
		/// <summary>
		/// 3:8  
		/// </summary>
		public int spawnWorkerLevelUpIntervalCount;
		/// <summary>
		/// 11:1  
		/// </summary>
		public int spawnSupplyStartRow;
		/// <summary>
		/// WAN 1;YI 2;TIANJ 3;JIAQ 4;JIAQ 5;SHIWANJIAQ 6;BAIWANJIAQ 7;QIANWANJIAQ 8;YIQIANWANJIAQ 
		/// </summary>
		public long digitsPerUnit;
		/// <summary>
		/// 起始缩写对应位数 
		/// </summary>
		public long abbrStartupDigit;
		/// <summary>
		/// 12:60  
		/// </summary>
		public float baseFieldPeriodicallySpawnWorkerSupplySeconds;
		/// <summary>
		/// 13:1  
		/// </summary>
		public int baseFieldMaxHoldSpawnWorkerSupplyCount;
		/// <summary>
		/// 2:300  
		/// </summary>
		public int afkRewardThresholdSeconds;
		/// <summary>
		/// Longest offline span (s) the reward counts.
		/// </summary>
		public long afkRewardEffectiveTimeS;
		/// <summary>
		/// Offline seconds times this give the production time simulated on resume.
		/// </summary>
		public float afkRewardSimTimeMultiplier;
		/// <summary>
		/// 3:0.02  
		/// </summary>
		public float afkRewardGoldFactor;
		/// <summary>
		/// 4:3  
		/// </summary>
		public float afkRewardGoldAdvertiseFactor;
		/// <summary>
		/// 1:0.1  
		/// </summary>
		public float mineGoldCoefficient;
		/// <summary>
		/// 2:0.2  
		/// </summary>
		public float mineTechProbability;
		/// <summary>
		/// 9:60  
		/// </summary>
		public float randomSupplyTimeLowerLimit;
		/// <summary>
		/// 10:120  
		/// </summary>
		public float randomSupplyTimeUpperLimit;
		/// <summary>
		/// 过关清理矿井范围偏移量 
		/// </summary>
		public int passStageBaseFieldOffsetWithCheckPoint;
		/// <summary>
		/// 5:2  
		/// </summary>
		public int smallTechMineBaseNum;
		/// <summary>
		/// 6:2  
		/// </summary>
		public int bigTechMineBaseNum;
		/// <summary>
		/// 7:1  
		/// </summary>
		public float smallTechMineCoefficient;
		/// <summary>
		/// 8:1  
		/// </summary>
		public float bigTechMineCoefficient;
		/// <summary>
		/// 14:1  
		/// </summary>
		public float workerUnloadGold;
		/// <summary>
		/// 15:1  
		/// </summary>
		public float workerUnloadFloorGold;
		/// <summary>
		/// 16:0  
		/// </summary>
		public int initGold;
		
	}
}
