// Stand-in for DG.Tweening (DOTween): tweens and sequences that advance with engine time and fire their callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart = 0, Yoyo = 1 }

    /// <summary>
    /// A tween waits its delay, takes its start value, then runs duration x loops seconds; on the last step it
    /// renders the end value, calls onComplete and (with autoKill, the default) is removed. A tween whose target
    /// is a destroyed Unity object is killed silently. Tweens play as soon as they are made.
    /// </summary>
    public abstract class Tween
    {
        public object target;
        public object id;
        public TweenCallback onComplete;
        public TweenCallback onUpdate;
        public TweenCallback onKill;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool completed;
        internal bool isSequenced;
        float m_DelayElapsed;
        float m_Elapsed;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal abstract void Startup();
        /// <summary>Shows the state at time t (0..FullDuration) after the delay.</summary>
        internal abstract void Render(float t);

        internal bool TargetDestroyed { get { var o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; } }

        internal void Step(float dt)
        {
            if (!active || !playing || completed) return;
            if (m_DelayElapsed < delay)
            {
                m_DelayElapsed += dt;
                if (m_DelayElapsed < delay) return;
                dt = m_DelayElapsed - delay;
                m_DelayElapsed = delay;
            }
            if (!started) { started = true; Startup(); }
            m_Elapsed += dt;
            bool done = m_Elapsed >= FullDuration;
            Render(done ? FullDuration : m_Elapsed);
            if (!active) return; // killed by a callback while rendering
            Call(onUpdate);
            if (done && active) Finish();
        }

        internal void Finish()
        {
            completed = true;
            playing = false;
            Call(onComplete);
        }

        /// <summary>Jumps to the end (firing onComplete) when asked, then stops the tween for good.</summary>
        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && !completed && loops >= 0)
            {
                if (!started) { started = true; Startup(); }
                Render(FullDuration);
                Finish();
            }
            if (this is Sequence s) s.KillChildren();
            active = false;
            playing = false;
            DOTween.s_Tweens.Remove(this);
            Call(onKill);
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogError("DOTween callback error: " + e); }
        }
    }

    /// <summary>Tweens one value from its start (read when the tween starts) to an end value.</summary>
    public sealed class Tweener : Tween
    {
        internal Action m_Startup;
        internal Action<float> m_Apply;

        internal override void Startup() { if (m_Startup != null && !TargetDestroyed) m_Startup(); }

        internal override void Render(float t)
        {
            if (TargetDestroyed) return;
            float frac;
            if (duration <= 0f) frac = 1f;
            else
            {
                int cycle = (int)(t / duration);
                float local = t - cycle * duration;
                if (cycle > 0 && local <= 0f && t >= FullDuration) { cycle--; local = duration; }
                frac = local / duration;
                if (loopType == LoopType.Yoyo && (cycle & 1) == 1) frac = 1f - frac;
            }
            m_Apply(EaseFunctions.Evaluate(easeType, frac));
        }

        internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var tw = new Tweener { target = target, duration = duration };
            T start = default(T);
            tw.m_Startup = () => start = getter();
            tw.m_Apply = e => setter(lerp(start, endValue, e));
            DOTween.s_Tweens.Add(tw);
            return tw;
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks; a child's delay becomes a gap before it.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> m_Items = new List<Item>();

        internal Sequence() { easeType = Ease.Linear; }

        internal void AddTween(Tween t)
        {
            t.isSequenced = true;
            DOTween.s_Tweens.Remove(t);
            float at = duration + t.delay;
            m_Items.Add(new Item { at = at, tween = t });
            duration = at + t.FullDuration;
        }

        internal void AddInterval(float interval) { duration += interval; }

        internal void AddCallback(TweenCallback callback) { m_Items.Add(new Item { at = duration, callback = callback }); }

        internal override void Startup() { }

        /// <summary>
        /// This stub's Render passes t to its children unchanged, so a sequence's easeType, loops
        /// and loopType have no effect here. Once t passes a child's slot, that child stays
        /// finished and each callback fires only once. In DOTween, by contrast, a sequence's ease
        /// shapes its whole timeline, and with loops set its content plays again each cycle,
        /// backwards on Yoyo cycles.
        /// </summary>
        internal override void Render(float t)
        {
            foreach (var item in m_Items)
            {
                if (!active) return;
                if (t < item.at) continue;
                if (item.callback != null)
                {
                    if (!item.fired) { item.fired = true; Call(item.callback); }
                    continue;
                }
                var child = item.tween;
                if (!child.active || child.completed) continue;
                if (!child.started) { child.started = true; child.Startup(); }
                float local = Math.Min(t - item.at, child.FullDuration);
                child.Render(local);
                Call(child.onUpdate);
                if (local >= child.FullDuration && child.active) child.Finish();
            }
        }

        internal void KillChildren()
        {
            foreach (var item in m_Items)
                if (item.tween != null) item.tween.active = false;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();

        /// <summary>Called by the engine stand-in once a frame, after Update.</summary>
        internal static void StandInUpdate(float deltaTime)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active || t.isSequenced) continue;
                if (t.TargetDestroyed) { t.DoKill(false); continue; }
                t.Step(deltaTime);
                if (t.completed && t.autoKill && t.active) t.DoKill(false);
            }
        }

        /// <summary>Drops every tween (engine reset between tests).</summary>
        internal static void StandInReset() { s_Tweens.Clear(); }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            s_Tweens.Add(s);
            return s;
        }

        /// <summary>Kills the running tweens whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active || t.isSequenced) continue;
                if (!ReferenceEquals(t.target, targetOrId) && !Equals(t.id, targetOrId)) continue;
                t.DoKill(complete);
                n++;
            }
            return n;
        }

        public static Tweener ToAlpha(DOGetter<UnityEngine.Color> getter, DOSetter<UnityEngine.Color> setter, float endValue, float duration)
        {
            return Tweener.Make(null, () => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration, Lerp.Float);
        }
    }

    public static class DOVirtual
    {
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
        {
            return from + (to - from) * EaseFunctions.Evaluate(easeType, lifetimePercentage);
        }
    }

    internal static class Lerp
    {
        public static float Float(float a, float b, float t) { return a + (b - a) * t; }
        public static UnityEngine.Vector3 Vector3(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t) { return a + (b - a) * t; }
    }
}
