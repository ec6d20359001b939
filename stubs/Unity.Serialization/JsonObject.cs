// Stand-in for Unity.Serialization.Json (Unity Serialization package): a JSON object as a string-keyed dictionary.
using System.Collections.Generic;

namespace Unity.Serialization.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }
}
