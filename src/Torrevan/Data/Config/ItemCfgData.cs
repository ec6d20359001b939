/*
 * Base item config whose name and description text keys are built from the item type number and id
 * on first read, then cached.
 */
using System;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class ItemCfgData
	{
		public ItemType itemType;
		public int id;
		public string icon;
		public string comment;

		protected string cachedNameKey;
		/// <summary>
		/// Type 2 and id 5 give "itemName_2_5". Subclasses may override this.
		/// </summary>
		public virtual string NameKey => cachedNameKey ??= $"itemName_{(int)itemType}_{id}";
		private string cachedDescKey;
		public string DescKey => cachedDescKey ??= $"itemDesc_{(int)itemType}_{id}";

		public virtual void Init()
		{

		}
	}
}
