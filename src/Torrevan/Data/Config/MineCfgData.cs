/*
 * Serializable config row that gives a BigNumber health value for each mine level; its fields
 * match ExitCfgData.
 */
using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct MineCfgData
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
