/*
 * Defines the shared save/load flow for per-entity serializers, plus a serializer for triggered
 * guides. Serialize writes one JSON array under the subclass Key; each element holds the entity's
 * cell position as "pos" plus whatever fields the subclass adds. Deserialize reads the array back,
 * converts each "pos" string into CellPosData, and passes the object to the subclass. Start and
 * finish hooks wrap both directions, and OnInitStageWillFinish is an empty hook subclasses may
 * override.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <summary>
    /// Kept out of automatic system creation; only concrete subclasses run.
    /// </summary>
    [DisableAutoCreation]
    public abstract class SerializeEntitySystemBase : TorrevanSystem, ISerializeSystem
    {
        protected abstract string Key { get; }
        protected abstract EntityQuery EntityQuery { get; }

        protected abstract void SerializeEntity(JObject entityJsonObject, Entity entity);

        public void Serialize(JObject rootJsonObject)
        {
            OnSerializeStart(rootJsonObject);

            var entities = EntityQuery.ToEntityArray(Allocator.Temp);
            // With no matching entities the Key is omitted entirely, so on load the array is
            // missing and no entity is deserialized.
            if (entities.Length > 0)
            {
                var entityJsonArray = new JArray();
                for (int i = 0; i < entities.Length; i++)
                {
                    var entity = entities[i];
                    // Null entities are skipped, so the array can be shorter than the query
                    // result.
                    if (entity != Entity.Null)
                    {
                        // Each matched entity must have CellPosData, because GetComponent on a
                        // missing component throws.
                        var cellPosData = GetComponent<CellPosData>(entity);
                        var entityJsonObject = new JObject
                        {
                            {"pos", (string) cellPosData},
                        };
                        SerializeEntity(entityJsonObject, entity);
                        entityJsonArray.Add(entityJsonObject);
                    }
                }

                rootJsonObject.Add(Key, entityJsonArray);
            }

            OnSerializeFinish(rootJsonObject);
        }

        protected virtual void OnSerializeStart(JObject rootJsonObject) { }
        protected virtual void OnSerializeFinish(JObject rootJsonObject) { }

        protected abstract void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData);

        protected virtual void OnDeserializeStart() { }
        protected virtual void OnDeserializeFinish() { }

        public void Deserialize(JObject rootJsonObject)
        {
            // Yields null when the save has no entry for Key.
            var entityJsonArray = rootJsonObject.Value<JArray>(Key);
            // Runs even when the array is missing, so subclasses that reset state here reset it
            // for empty saves too.
            OnDeserializeStart();
            // A null array gives a null Count, which fails the comparison and skips the loop.
            if (entityJsonArray?.Count > 0)
            {
                for (int i = 0; i < entityJsonArray.Count; i++)
                {
                    var entityJsonObject = entityJsonArray[i].Value<JObject>();
                    var cellPosData = (CellPosData) entityJsonObject["pos"].Value<string>();
                    DeserializeEntity(entityJsonObject, cellPosData);
                }
            }

            OnDeserializeFinish();
        }

        public virtual void OnInitStageWillFinish() { }
    }

    /// <summary>
    /// Stores triggered guides in one string of "type,state;" pairs, and on load appends them to
    /// the singleton's SpawnGuideData buffer.
    /// </summary>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeGuideDataSystem : TorrevanSystem, ISerializeSystem
    {
        protected override void OnUpdate() { }

        public void Serialize(JObject rootJsonObject)
        {
            var entity = GetSingletonEntity<SingletonTag>();
            var guideDatas = GetBuffer<SpawnGuideData>(entity);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < guideDatas.Length; i++)
            {
                var guideData = guideDatas[i];
                // Only triggered entries are kept; for example, triggered guides of types 3 and 5
                // produce "3,s;5,s;", where s is the Triggered state value.
                if (guideDatas[i].state == SpawnGuideData.State.Triggered)
                {
                    sb.Append((int) guideDatas[i].guideType);
                    sb.Append(",");
                    sb.Append((int) guideData.state);
                    sb.Append(";");
                }
            }
            // 触发过的引导才储存
            var json = new JObject()
            {
                { "guide", sb.ToString() },
            };
            // The string sits in a nested object, so the saved shape is {"guide":{"guide":"..."}}.
            rootJsonObject.Add("guide", json);
        }

        public void Deserialize(JObject rootJsonObject)
        {
            var entity = GetSingletonEntity<SingletonTag>();
            var guideDatas = GetBuffer<SpawnGuideData>(entity);
            var jtoken = rootJsonObject["guide"];
            if (jtoken != null)
            {
                // Each inner array is read by position: index 0 is the guide type and index 1 the
                // state.
                var guideArr = StringTool.SplitToIntArray2(jtoken["guide"].Value<string>(), ';', ',');
                for (var i = 0; i < guideArr.Length; i++)
                {
                    // Entries are appended without clearing the buffer, so existing guide data on
                    // the singleton is kept alongside them.
                    guideDatas.Add(new()
                    {
                        guideType = (GuideType)guideArr[i][0],
                        state = (SpawnGuideData.State)guideArr[i][1],
                    });
                }
            }
        }
    }
}
