/*
 * Serializable config row that pairs a level with a BigNumber health value, in the same shape as
 * CheckPointCfgData and MineCfgData.
 */
using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct ExitCfgData
    {
		/// <summary>
		/// 2:X(errlvl*50+600)  
		/// </summary>
		public Fenleno.Data.BigNumber health; 
		/// <summary>
		/// 1:X  
		/// </summary>
		public int level; 
		
	}
}
