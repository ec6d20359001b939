using System.Collections;
using UnityEngine;

namespace Fenleno.Utils
{
    /// <summary>
    /// Sets a target's active state after a delay; Tool.DelaySetActive puts one on the parent.
    /// Stop cancels every pending change.
    /// </summary>
    public class ActiveSetter : MonoBehaviour
    {
        public void DelaySetActive(float delay, bool isActive, GameObject target)
        {
            StartCoroutine(DelaySetActiveCoroutine(delay, isActive, target));
        }

        public void Stop()
        {
            StopAllCoroutines();
        }

        private IEnumerator DelaySetActiveCoroutine(float delay, bool isActive, GameObject target)
        {
            yield return new WaitForSeconds(delay);
            if (target != null)
            {
                target.SetActive(isActive);
            }
        }
    }
}
