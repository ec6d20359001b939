using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	/// <summary>
	/// Upgrade cost grows from upgradeCostBase by upgradeCoefficient, with sample values 10 and
	/// 1.25.
	/// </summary>
	[Serializable]
	public struct BuildingCfgData
    {
		/// <summary>
		/// 规则：前2位为建筑类型用于分类，第3位起用于升级
		/// int类型：10001
		/// 类型01X10001
		/// </summary>
		public int id; 
		/// <summary>
		/// 4:10  
		/// </summary>
		public Fenleno.Data.BigNumber upgradeCostBase; 
		/// <summary>
		/// 5:1.25  
		/// </summary>
		public float upgradeCoefficient;
		/// <summary>
		/// 7:5000000  
		/// </summary>
		public Fenleno.Data.BigNumber produceGoldBase; 
		/// <summary>
		/// 6:2  
		/// </summary>
		public float produceTimeBase;
		/// <summary>
		/// 3:Mine  
		/// </summary>
		public Torrevan.Data.Enum.EntityType entityType; 
		/// <summary>
		/// 规则：首位为建筑类型，第2位升阶，第3
		/// int类型：10001
		/// 第3位为升级
		/// </summary>
		public int advanceID; 
		/// <summary>
		/// 8:10101  
		/// </summary>
		public int cardId; 
		/// <summary>
		/// 9:1  
		/// </summary>
		public int cardRarity; 
		
	}
}
