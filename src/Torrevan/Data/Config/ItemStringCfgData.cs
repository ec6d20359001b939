/*
 * Serializable pair of a string key and a string value.
 */
using System;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class ItemStringCfgData
	{
		public string key;
		public string value;
	}
}
