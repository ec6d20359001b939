/*
 * Shows the stage-clear scene by moving the highest-level workers onto fixed anchor points. Init
 * must run before PlayStageClearAnimation, because it creates the worker list. When no duration is
 * set, Init also sums the lengths of the animator's clips. PlayStageClearAnimation collects every
 * entity with WorkerData and sorts them by LevelData. It keeps as many as there are anchors,
 * resets the animator to "Ready" and reparents each kept worker's displayer under its anchor.
 * PlayInGameAnimation returns the animator to its stay state.
 */
using System.Collections.Generic;
using Torrevan.Display;
using Torrevan.ECS;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.UI
{
    public class StageClear : MonoBehaviour
    {
        public Transform[] workerAnchors;

        public Animator animator;
        public float animDuration = 0;

        bool entityQueryInitFlag = false;
        EntityQuery workerEntityQuery;

        List<Entity> workerEntityList;

        public void Init()
        {
            workerEntityList = new List<Entity>();

            // A positive duration set on the component is kept. Otherwise clips whose names
            // contain "Stay" are left out: clips of 1 s and 2.5 s plus a Stay clip give 3.5.
            if (animDuration <= 0)
            {
                var clips = animator.runtimeAnimatorController.animationClips;
                foreach (var clip in clips)
                {
                    if (!clip.name.Contains("Stay"))
                    {
                        animDuration += clip.length;
                    }
                }
            }
        }
        
        public void PlayStageClearAnimation()
        {
            var world = TorrevanWorld.ActiveWorld;

            // The query is built once, against the world that is active on the first call, and
            // reused afterwards.
            if (!entityQueryInitFlag)
            {
                entityQueryInitFlag = true;
                workerEntityQuery = TorrevanWorld.ActiveWorld!.entityManager.CreateEntityQuery(typeof(WorkerData));
            }
            
            workerEntityList.Clear();
            // The temporary array is only used to copy the entities into the reusable list.
            var workerEntityArr = workerEntityQuery.ToEntityArray(Unity.Collections.Allocator.Temp);
            for (int index = 0; index < workerEntityArr.Length; index++)
            {
                workerEntityList.Add(workerEntityArr[index]);
            }
            
            var em = world.entityManager;
            // B is compared with A, not A with B, so this sorts by level from highest to lowest.
            workerEntityList.Sort((itemA, itemB) =>
            {
                var levelDataB = em.GetComponentData<LevelData>(itemB);
                var levelDataA = em.GetComponentData<LevelData>(itemA);
                return levelDataB.level.CompareTo(levelDataA.level);
            });
            // Trims from the end, so the highest levels remain: with 5 workers and 3 anchors,
            // indices 4 and 3 are removed.
            for (var i = workerEntityList.Count - 1; i >= workerAnchors.Length; i--)
            {
                workerEntityList.RemoveAt(i);
            }

            animator.Play("Ready");
            // A zero-time update applies the "Ready" state at once, before the workers are placed.
            animator.Update(0f);
            
            for (var index = 0; index < workerEntityList.Count; index++)
            {
                var entity = workerEntityList[index];
                var workerDisplayer = (WorkerDisplayer)world.entityController.GetDisplayer(entity);
                workerDisplayer.SetPlayStageClearAnimation(true);
                // Parenting without keeping world position, then resetting the local transform,
                // makes each worker sit exactly on its anchor at unit scale.
                workerDisplayer.CachedTransform.SetParent(workerAnchors[index], false);
                workerDisplayer.CachedTransform.localPosition = Vector3.zero;
                workerDisplayer.CachedTransform.localScale = Vector3.one;
                workerDisplayer.CachedTransform.localEulerAngles =new Vector3(0, 0, 0);
                workerDisplayer.workerRenderer.SetRotation(Vector2.up);
                workerDisplayer.workerRenderer.PlayAnim(WorkerRenderer.Anim.WorkWalk);
            }
        }

        public void PlayInGameAnimation()
        {
            animator.Play("AM_RocketStay");
            animator.Update(0f);
        }
    }
}
