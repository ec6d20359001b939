/*
 * Serializable config row for a mine-well entry, holding an integer level, an integer id and a
 * health value stored as a BigNumber.
 */
using Torrevan.Data.Enum;
using System;
using UnityEngine; 

#pragma warning disable 1591 //Ignore missing XML commentary docs

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct MineWellsCfgData
    {
		/// <summary>
		/// 10201:200,400;20201:400,800
		/// </summary>
		public int level; 
		/// <summary>
		/// 102Y:300;202Y400
		/// </summary>
		public int id; 
		/// <summary>
		/// 1:X  
		/// </summary>
		public Fenleno.Data.BigNumber health; 
		
	}
}
