/*
 * Systems that write their state into, and read it back from, a shared root JSON object.
 */
using Newtonsoft.Json.Linq;

namespace Torrevan.ECS
{
    public interface ISerializeSystem
    {
        void Serialize(JObject rootJsonObject);
        void Deserialize(JObject rootJsonObject);
    }
}
