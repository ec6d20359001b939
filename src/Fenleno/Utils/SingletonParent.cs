/*
 * Returns the shared SingletonParent and its transform through the base Singleton's static
 * Instance, which both methods read again on each call.
 */
using UnityEngine;

namespace Fenleno.Utils
{
    public class SingletonParent : Singleton<SingletonParent>
    {
        public static SingletonParent GetInstance()
        {
            return Singleton<SingletonParent>.Instance;
        }

        public Transform GetTransform()
        {
            return Singleton<SingletonParent>.Instance.transform;
        }
    }
}
