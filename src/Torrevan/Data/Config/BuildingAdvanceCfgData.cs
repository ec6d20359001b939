using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	/// <summary>
	/// Each field's comment holds its source column number and a sample value from the table.
	/// </summary>
	[Serializable]
	public struct BuildingAdvanceCfgData
    {
		/// <summary>
		/// 规则：前2位为建筑类型用于分类，第3位起用于升阶
		/// int类型：10001
		/// 类型01X10001
		/// </summary>
		public int classLevel; 
		/// <summary>
		/// 规则：前2位为建筑类型用于分类，第3位起用于升级
		/// int类型：10001
		/// 类型01X10001
		/// </summary>
		public int id; 
		/// <summary>
		/// 1:10X_DATA  
		/// </summary>
		public int levelNum; 
		/// <summary>
		/// 14:Y/N  
		/// </summary>
		public int highestLevel; 
		/// <summary>
		/// 11:100,1250,10000,99999  
		/// </summary>
		public int goldMultiple; 
		/// <summary>
		/// 12:16000000  
		/// </summary>
		public int rewardTech; 
		
	}
}
