/*
 * Serializable config row that pairs a level number with a health value, stored as a BigNumber,
 * for a checkpoint.
 */
using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct CheckPointCfgData
    {
		/// <summary>
		/// 2:X(errlvl*10+200)  
		/// </summary>
		public Fenleno.Data.BigNumber health; 
		/// <summary>
		/// 1:X  
		/// </summary>
		public int level; 
		
	}
}
