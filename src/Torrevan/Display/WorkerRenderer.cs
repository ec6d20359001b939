/*
 * Turns and animates a worker's visible model. Callers pass a 2D facing in grid space; it is
 * stored as a target rotation and eased toward each frame by a fixed fraction, and Forward reports
 * the facing actually shown. PlayAnim starts each named animator state only when the animation
 * changes. Work restarts itself after every clip length, replaying its sound each time.
 */
using Torrevan.ECS;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Audio;
using Torrevan.Audio;
using Fenleno.Utils;

namespace Torrevan.Display
{
    public class WorkerRenderer : DisplayerBase
    {
        public enum Anim
        {
            Null,
            Idle,
            Work,
            Walk,
            WorkWalk,
        }
        [HideInInspector]
        public int level;
        public Animator animator;
        public Vector2 Forward { get => curForward; }
        public float rotateSpeed = 0.2f;        // 每帧旋转比例
        public int workAudioId = -1;

        private Anim anim = Anim.Null;
        private float workAnimElapsed;
        private float workAnimDuration;
        private Vector2 curForward;
        private Vector2 targetForward;
        private Quaternion targetRotation;

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
            // Takes the length of the first clip whose name ends in Work; if none matches,
            // workAnimDuration keeps its default of 0.
            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name.EndsWith("Work"))
                {
                    workAnimDuration = clip.length;
                    break;
                }
            }

            SetReceiveShadows(false);
        }

        private void Update()
        {
            if (!MathExtensions.Approximately(CachedTransform.localRotation, targetRotation, 0.001f))
            {
                // This is a per-frame fraction: with rotateSpeed 0.2, each frame closes 20% of the
                // remaining turn.
                Quaternion rotation = Quaternion.Lerp(CachedTransform.localRotation, targetRotation, rotateSpeed);
                SetRotateInternal(rotation);
            }

            if (anim == Anim.Work)
            {
                workAnimElapsed += Time.deltaTime;
                if (workAnimElapsed >= workAnimDuration)
                {
                    // Clearing anim first gets past PlayAnim's same-animation check, so the Work
                    // clip and its sound restart.
                    anim = Anim.Null;
                    PlayAnim(Anim.Work);
                }
            }
        }

        public void SetRotation(Vector2 forward, bool immediately = false)
        {
            targetForward = forward.normalized;
            targetRotation = GetQuaternionByForward(targetForward);
            if (immediately)
            {
                SetRotateInternal(targetRotation);
            }
        }

        private void SetRotateInternal(Quaternion rotation)
        {
            // Recovers the 2D facing from the rotation by taking the x and z parts of the rotated
            // +Z axis.
            Vector3 forward = rotation * new Vector3(0f, 0f, 1f);
            curForward = new Vector2(forward.x, forward.z);
            CachedTransform.localRotation = rotation;
        }

        public void SetParent(Transform parent)
        {
            CachedTransform.SetParent(parent);
            // Resets the local transform so the renderer sits at its parent's origin at unit
            // scale; callers set the facing afterward.
            CachedTransform.localScale = Vector3.one;
            CachedTransform.localPosition = Vector3.zero;
            CachedTransform.localRotation = Quaternion.identity;
        }

        public void PlayAnim(Anim anim)
        {
            if (!animator)
            {
                return;
            }
            if (this.anim == anim)
            {
                return;
            }
            this.anim = anim;
            string playAnimName = null;
            switch (this.anim)
            {
                case Anim.Idle:
                    playAnimName = "Idle";
                    break;
                case Anim.Work:
                    workAnimElapsed = 0f;
                    playAnimName = "Work";
                    // A negative workAudioId falls back to the default mining sound.
                    Singleton<AudioMgr>.Instance.PlaySound(workAudioId >= 0 ? workAudioId : AudioID.SOUND_WORKER_MINING);
                    break;
                case Anim.Walk:
                    playAnimName = "Walk";
                    break;
                case Anim.WorkWalk:
                    playAnimName = "Work_walk";
                    break;
            }
            if (playAnimName != null)
            {
                animator.Play(playAnimName);
            }
        }
    }
}
