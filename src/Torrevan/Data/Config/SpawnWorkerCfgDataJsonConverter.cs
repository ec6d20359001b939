/*
 * A Newtonsoft converter that builds SpawnWorkerCfgData from a JSON object. Its "count" may be a
 * string or an integer, and its "cost" is a string parsed into a BigNumber. Writing hands the
 * value straight back to the serializer.
 */
using System;
using Newtonsoft.Json;
using Unity.Serialization.Json;
using UnityEngine;
using Fenleno.Data;
using Fenleno.Utils;
using Debug = UnityEngine.Debug;

namespace Torrevan.Data.Config
{
    public class SpawnWorkerCfgDataJsonConverter : JsonConverter
    {
        private Type type = typeof(SpawnWorkerCfgData);

        public override bool CanConvert(Type objectType)
        {
            // Compares full type names rather than Type identity.
            return objectType.FullName == type.FullName;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JsonObject data = serializer.Deserialize<JsonObject>(reader);
            var spawnWorkerCfgData = new SpawnWorkerCfgData();
            var countObject = data["count"];
            // A count given as text is parsed; if parsing fails, the whole object is logged and
            // the exception is rethrown.
            if (countObject is string countString)
            {
                try
                {
                    spawnWorkerCfgData.count = int.Parse(countString);
                }
                catch (Exception e)
                {
                    Debug.LogError(ConfigTool.ToJson(data));
                    Debug.LogError(e);
                    throw;
                }
            }
            else if (countObject is long countLong)
            {
                // Integer counts arrive as long and are cast to int; a count of any other type
                // leaves the field as the new object set it.
                spawnWorkerCfgData.count = (int)countLong;
            }

            // "cost" must be a string, or the cast throws.
            spawnWorkerCfgData.cost = BigNumber.Parse((string)data["cost"]);
            return spawnWorkerCfgData;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
