/*
 * Indexes the serialized tile list into a nested dictionary keyed by type, then by id. GetTile
 * looks tiles up there and logs an error and returns null when Init has not run or the type or id
 * is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenleno.Utils;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class EntityCfgData
	{
		public TileCfgData[] tiles;
		/// <summary>
		/// Rebuilt by Init from tiles rather than serialized, so it is null until Init runs.
		/// </summary>
		[NonSerialized]
		public Dictionary<int, Dictionary<int, TileCfgData>> dict;
		public void Init()
		{
			dict = new Dictionary<int, Dictionary<int, TileCfgData>>();
			foreach (var tile in tiles)
			{
				if (!dict.TryGetValue(tile.type, out var dictType))
				{
					dictType = new Dictionary<int, TileCfgData>();
					dict.Add(tile.type, dictType);
				}
				// On a duplicate type and id the first tile is kept and each later one is logged
				// and dropped.
				if (dictType.ContainsKey(tile.id))
				{
					Debug.LogError($"EntityCfgData init error, already contains entity for EntityType:{((EntityType)tile.type).GetEnumStrValue()} id:{tile.id}");
				}
				else
				{
					dictType.Add(tile.id, tile);
				}
			}
		}
		public TileCfgData GetTile(int type, int id)
		{
			if (dict == null)
			{
				Debug.LogError("You should init EntityCfgData before use.");
				return null;
			}
			if (!dict.TryGetValue(type, out var dictType))
			{
				Debug.LogError($"EntityCfgData can not find entity for EntityType:{((EntityType)type).GetEnumStrValue()}.");
				return null;
			}
			// A failed TryGetValue leaves tile null, so a missing id also returns null after the
			// error is logged.
			if (!dictType.TryGetValue(id, out var tile))
			{
				Debug.LogError($"EntityCfgData can not find entity for EntityType:{((EntityType)type).GetEnumStrValue()} id:{id}");
			}
			return tile;
		}
	}
}
