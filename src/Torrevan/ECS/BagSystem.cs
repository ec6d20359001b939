/*
 * Builds and persists the player's bag: a singleton BagData holds three currencies and a
 * PocketData buffer, and each buffer entry points to an entity that holds the BagItemData buffer
 * for one item type. PrintBagContent and Serialize read pocketBufferEntity, which Init sets, so
 * Init has to run before them. Serialize writes the currencies as strings and the items of every
 * pocket except Buff and NewAdded into one flat array. Deserialize reads that same shape back and
 * passes each item to AddBagItemData.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using BigNumber = Fenleno.Data.BigNumber;

namespace Torrevan.ECS
{
    public partial class BagSystem : TorrevanSystem, ISerializeSystem
    {
        /// <summary>
        /// Entries are added in index order with itemType cast from the index, so the pocket for
        /// ItemType i sits at buffer index i; only types 0 to 6 get a pocket.
        /// </summary>
        public void Init()
        {
            var configEntity = GetSingletonEntity<BagData>();
            var pocketDataEntities = new NativeArray<Entity>(7, Allocator.Temp);
            for (int i = 0; i < 7; i++)
            {
                pocketDataEntities[i] = EntityManager.CreateEntity(typeof(BagItemData));
            }

            var pocketBuffer = EntityManager.AddBuffer<PocketData>(configEntity);
            pocketBuffer.EnsureCapacity(7);
            for (int i = 0; i < 7; i++)
            {
                var pocketData = new PocketData
                {
                    itemType = (ItemType)i,
                    bagItemBufferEntity = pocketDataEntities[i],
                };
                pocketBuffer.Add(pocketData);
            }

            var bagData = GetComponent<BagData>(configEntity);
            bagData.bagEntity = configEntity;
            // pocketBufferEntity is the config entity itself, which now carries the PocketData
            // buffer.
            bagData.pocketBufferEntity = configEntity;
            SetComponent(configEntity, bagData);
        }

        protected override void OnUpdate() { }

        /// <summary>
        /// Logs the currencies once, then one message per pocket; the StringBuilder is reset to
        /// zero length after each pocket so lines do not accumulate.
        /// </summary>
        public void PrintBagContent()
        {
            Debug.Log("打印背包信息");
            var bagData = GetSingleton<BagData>();
            Debug.Log($"货币信息 | 金币：{bagData.gold}  科技点：{bagData.techPoint}  钻石：{bagData.diamond}");
            var pocketBuffer = GetBuffer<PocketData>(bagData.pocketBufferEntity);
            var sb = new StringBuilder();
            for (int i = 0; i < pocketBuffer.Length; i++)
            {
                var pocketData = pocketBuffer[i];
                var bagItemBuffer = GetBuffer<BagItemData>(pocketData.bagItemBufferEntity);
                sb.AppendLine($"道具类型：{pocketData.itemType}  列表长度：{bagItemBuffer.Length}");
                for (int j = 0; j < bagItemBuffer.Length; j++)
                {
                    var bagItemData = bagItemBuffer[j];
                    sb.AppendLine(
                        $"    道具ID：{bagItemData.id}  道具稀有度：{bagItemData.rarity}  数量：{bagItemData.count}  等级：{bagItemData.level}");
                }

                Debug.Log(sb);
                sb.Length = 0;
            }
        }

        /// <summary>
        /// Currencies are written with BigNumber's "G" format; Deserialize reads them back with
        /// BigNumber.Parse.
        /// </summary>
        public void Serialize(JObject rootJsonObject)
        {
            var bagData = GetSingleton<BagData>();
            var jsonObject = new JObject()
            {
                { "gold", bagData.gold.ToString("G") },
                { "techPoint", bagData.techPoint.ToString("G") },
                { "diamond", bagData.diamond.ToString("G") },
            };
            // The array is created only when some pocket has items, so an empty bag writes no
            // "pocket" key; Deserialize then finds null and adds no items.
            JArray itemJsonArray = null;
            var pocketBuffer = GetBuffer<PocketData>(bagData.pocketBufferEntity);
            {
                foreach (var pocketData in pocketBuffer)
                {
                    if (pocketData.itemType == ItemType.Buff || pocketData.itemType == ItemType.NewAdded)
                    {
                        continue;
                    }

                    var itemDataBuffer = GetBuffer<BagItemData>(pocketData.bagItemBufferEntity);
                    if (itemDataBuffer.Length > 0)
                    {
                        itemJsonArray ??= new JArray();
                        for (int i = 0; i < itemDataBuffer.Length; i++)
                        {
                            var itemData = itemDataBuffer[i];
                            // Each item goes through BagItemData's explicit conversion to string;
                            // Deserialize uses the matching conversion from string.
                            itemJsonArray.Add((string)itemData);
                        }
                    }
                }
            }
            if (itemJsonArray != null)
                jsonObject.Add("pocket", itemJsonArray);

            rootJsonObject.Add("bag", jsonObject);
        }

        public void Deserialize(JObject rootJsonObject)
        {
            // With no "bag" object, the bag keeps its current contents.
            if (!(rootJsonObject.GetValue("bag") is JObject bagJsonObject))
            {
                return;
            }

            var bagEntity = GetSingletonEntity<BagData>();
            var bagData = GetComponent<BagData>(bagEntity);
            bagData.gold = BigNumber.Parse(bagJsonObject.Value<string>("gold"));
            bagData.techPoint = BigNumber.Parse(bagJsonObject.Value<string>("techPoint"));
            bagData.diamond = BigNumber.Parse(bagJsonObject.Value<string>("diamond"));
            bagData.isCurrencyDirty = true;
            
            //向空的背包添加数据
            var itemArray = bagJsonObject.Value<JArray>("pocket");
            if (itemArray?.Count > 0)
            {
                foreach (var jToken in itemArray)
                {
                    var itemData = (BagItemData)jToken.Value<string>();

                    // As in Serialize, Buff and NewAdded entries are ignored, so any such entries
                    // in the saved array never reach a pocket.
                    if (itemData.itemType == ItemType.Buff || itemData.itemType == ItemType.NewAdded)
                    {
                        continue;
                    }
                    AddBagItemData(itemData);
                }
            }

            // The parsed currencies reach the entity only here, after all items have been added.
            SetComponent(bagEntity, bagData);
        }
    }
}
