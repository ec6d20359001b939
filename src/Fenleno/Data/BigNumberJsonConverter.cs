/*
 * Lets Newtonsoft.Json store BigNumber values as JSON strings. Writing formats the value with the
 * "G" specifier, and reading takes a string token and passes it to BigNumber.Parse.
 */
using Newtonsoft.Json;
using System;

namespace Fenleno.Data
{
    public class BigNumberJsonConverter : JsonConverter
    {
        public System.Type type = typeof(BigNumber);
        public override bool CanConvert(Type objectType)
        {
            // Matches on the full type name, so only the exact BigNumber type is handled and its
            // subclasses are not.
            return (objectType.FullName == type.FullName);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var str = serializer.Deserialize<string>(reader);
            return BigNumber.Parse(str);
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((BigNumber)value).ToString("G"));
        }
    }
}
