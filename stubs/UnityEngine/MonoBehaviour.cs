// Stand-in for UnityEngine (Unity engine): MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return StandIn.Coroutines.Start(this, routine);
        }


        public void StopCoroutine(Coroutine routine) { if (routine != null) StandIn.Coroutines.Stop(this, routine); }
        public void StopAllCoroutines() { StandIn.Coroutines.StopAll(this); }

        public void Invoke(string methodName, float time) { StandIn.Invoker.Add(this, methodName, time); }
        /// <summary>
        /// Unity also has a parameterless CancelInvoke that cancels every pending Invoke on the
        /// behaviour; this stub offers only the by-name form.
        /// </summary>
        public void CancelInvoke(string methodName) { StandIn.Invoker.Cancel(this, methodName); }
    }
}
