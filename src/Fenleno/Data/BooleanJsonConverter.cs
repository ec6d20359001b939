/*
 * Stores bool values as the integers 1 and 0 in JSON. On reading, any non-zero integer becomes
 * true and zero becomes false.
 */
using Newtonsoft.Json;
using System;

namespace Fenleno.Data
{
    public class BooleanJsonConverter : JsonConverter
    {
        public System.Type type = typeof(bool);
        public override bool CanConvert(Type objectType)
        {
            return (objectType.FullName == type.FullName);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var num = serializer.Deserialize<int>(reader);
            // Example: 2 and -1 both read as true, and only 0 reads as false.
            return num != 0;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value ? 1 : 0);
        }
    }
}
