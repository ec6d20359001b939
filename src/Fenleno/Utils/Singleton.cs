using UnityEngine;

namespace Fenleno.Utils
{
    /// <summary>
    /// MonoBehaviour singleton. Instance creates, on first use, a GameObject named after T with the
    /// component on it. Every instance hangs under the SingletonParent object, which is kept across
    /// scene loads, so the managers survive scene switches. An instance placed in a view registers
    /// itself in Awake.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    CreateInstance(typeof(T));
                }
                return instance;
            }
        }

        /// <summary>
        /// Makes TImpl the instance, for a T that is abstract (UpdateMgr). Call it before anything
        /// reads Instance.
        /// </summary>
        public static void InitInstance<TImpl>() where TImpl : T
        {
            if (instance == null)
            {
                CreateInstance(typeof(TImpl));
            }
        }

        private static void CreateInstance(System.Type type)
        {
            GameObject go = new GameObject(type.Name);
            instance = (T)go.AddComponent(type);
            Debug.Log("Singleton " + type.Name + " created");
            if (type == typeof(SingletonParent))
            {
                DontDestroyOnLoad(go);
            }
            else
            {
                go.transform.SetParent(SingletonParent.GetInstance().GetTransform(), false);
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this as T;
            }
        }
    }
}
