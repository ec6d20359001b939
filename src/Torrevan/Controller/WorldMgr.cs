/*
 * A singleton front for the active TorrevanWorld. It creates a main-mode, main-theme world when
 * none is active, and destroys the current world on request. It also forwards LateUpdate,
 * application pause and application quit to the active world, and does nothing while no world
 * exists. World always reads TorrevanWorld.ActiveWorld, so it follows whichever world is active at
 * the time.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Fenleno.Utils;
using Object = UnityEngine.Object;
using TorrevanWorld = Torrevan.ECS.TorrevanWorld;

namespace Torrevan.Controller
{
    public class WorldMgr : Singleton<WorldMgr>
    {
        public TorrevanWorld World => TorrevanWorld.ActiveWorld;
        
        public void Init(System.Action callback)
        {
            if (TorrevanWorld.ActiveWorld == null)
            {
                // The caller's callback runs inside the world's own completion callback, after the
                // world reports that its init finished.
                TorrevanWorld.CreateNewWorld(Mode.Main, ThemeType.Main, ()=>
                {
                    Debug.Log("TorrevanWorld init finish.");
                    callback?.Invoke();
                });
            }
        }

        public void DestroyCurrentWorld()
        {
            if (TorrevanWorld.ActiveWorld != null)
            {
                TorrevanWorld.ActiveWorld.Destroy();
            }
        }

        private void LateUpdate()
        {
            if (this.World != null)
            {
                this.World.LateUpdate();
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            this.InvokeWorldOnApplicationPause(pauseStatus);
        }

        /// <summary>
        /// The null check makes pause events do nothing before a world exists or after it is
        /// destroyed.
        /// </summary>
        private void InvokeWorldOnApplicationPause(bool pauseStatus)
        {
            if (this.World != null)
            {
                World.OnApplicationPause(pauseStatus);
            }
        }

        private void OnApplicationQuit()
        {
            if (this.World != null)
            {
                this.World.OnApplicationQuit();
            }
        }
    }
}
