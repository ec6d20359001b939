/*
 * Extension methods that upsert typed values into a Newtonsoft JObject and store a Unity Vector2
 * as an object with x and y properties. Every setter first checks whether the key exists,
 * assigning through the indexer if so and adding it otherwise. Each setter silently does nothing
 * when the target JObject is null. The Vector2 setters route through the float SetValue, so their
 * digits argument rounds both components.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Fenleno.IO
{
   public static class JsonExtensions
   {
      public static void SetValue(this JObject jObject, string key, string value)
      {
         if (jObject != null)
         {
            // JObject.Add throws when the key already exists, so existing keys go through the
            // indexer, which replaces the value. That includes keys holding a JSON null, because
            // GetValue returns a non-null token for them.
            if (jObject.GetValue(key) != null)
            {
               //key 里有，更新值
               jObject[key] = value;
            }
            else
            {//key 里无，加值
               jObject.Add(key, value);
            }
         }
      }
      public static void SetValue(this JObject jObject, string key, int value)
      {
         if (jObject != null)
         {
            if (jObject.GetValue(key) != null)
            {
               //key 里有，更新值
               jObject[key] = value;
            }
            else
            {//key 里无，加值
               jObject.Add(key, value);
            }
         }
      }
      public static void SetValue(this JObject jObject, string key, long value)
      {
         if (jObject != null)
         {
            if (jObject.GetValue(key) != null)
            {
               //key 里有，更新值
               jObject[key] = value;
            }
            else
            {//key 里无，加值
               jObject.Add(key, value);
            }
         }
      }
      public static void SetValue(this JObject jObject, string key, float value, int digits = -1)
      {
         if (jObject != null)
         {
            // A negative digits value, the default, stores the float unrounded. Otherwise it is
            // rounded in double precision and cast back: 1.23456 with digits 2 becomes 1.23,
            // stored as the nearest float.
            if (digits >= 0)
            {
               value = (float)System.Math.Round(value, digits);
            }
            if (jObject.GetValue(key) != null)
            {
               //key 里有，更新值
               jObject[key] = value;
            }
            else
            {//key 里无，加值
               jObject.Add(key, value);
            }
         }
      }
      public static Vector2 GetVector2(this JToken jToken, string key = null)
      {
         JToken token = jToken;
         if (key != null)
         {
            // With a key the named child is read; otherwise jToken itself must hold the x and y
            // values.
            token = jToken.Value<JToken>(key);
         }
         return new Vector2(token.Value<float>("x"), token.Value<float>("y"));
      }

      public static void SetVector2(this JObject jObject, Vector2 pos, int digits = -1)
      {
         if (jObject != null)
         {
            jObject.SetValue("x", pos.x, digits);
            jObject.SetValue("y", pos.y, digits);
         }
      }

      public static void SetVector2(this JObject jObject, string key, Vector2 pos, int digits = -1)
      {
         if (jObject != null)
         {
            // An existing value under key is cast to JObject and updated in place, so its other
            // properties survive. A non-object value there makes the cast throw.
            JObject token;
            if (jObject.GetValue(key) != null)
            {
               token = (JObject)jObject[key];
            }
            else
            {
               token = new JObject();
               jObject.Add(key, token);
            }
            token.SetVector2(pos, digits);
         }
      }
   }

}
