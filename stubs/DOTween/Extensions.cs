// Stand-in for DG.Tweening (DOTween): settings, control and shortcut extension methods, and the eases.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// The enum ends at InOutBounce; DOTween's enum also has Flash, InFlash, OutFlash and
    /// InOutFlash after it, plus internal values.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            // The delay is set even on a killed tween, which DOTween ignores.
            if (t != null && !t.isSequenced) t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // The ease is set even on killed tweens, which DOTween leaves untouched.
            if (t != null) t.easeType = ease;
            return t;
        }

        /// <summary>-1 loops for ever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.isSequenced) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active && t != null && t.active && !t.isSequenced) s.AddTween(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active) s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && callback != null) s.AddCallback(callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isSequenced && !t.completed) t.playing = true;
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            t.DoKill(complete);
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.playing && !t.completed;
        }
    }

    public static class ShortcutExtensions
    {
        static float Snap(float v, bool snapping) { return snapping ? Mathf.Round(v) : v; }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, Lerp.Float);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.position, v => target.position = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.localPosition, v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.localPosition.x, v => { var p = target.localPosition; p.x = Snap(v, snapping); target.localPosition = p; }, endValue, duration, Lerp.Float);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = Snap(v, snapping); target.localPosition = p; }, endValue, duration, Lerp.Float);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this UnityEngine.UI.Image target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp.Float);
        }
    }

    /// <summary>The usual easing curves over 0..1 (Unset is DOTween's default, OutQuad; the flashes are linear).</summary>
    internal static class EaseFunctions
    {
        const float C1 = 1.70158f, C2 = C1 * 1.525f, C3 = C1 + 1f;
        const float Pi = (float)Math.PI;

        static float Pow(float x, int p) { float r = 1f; for (int i = 0; i < p; i++) r *= x; return r; }
        static float In(float t, int p) { return Pow(t, p); }
        static float Out(float t, int p) { return 1f - Pow(1f - t, p); }
        static float InOut(float t, int p) { return t < 0.5f ? Pow(2f, p - 1) * Pow(t, p) : 1f - Pow(-2f * t + 2f, p) / 2f; }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        }

        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Pi / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * Pi / 2f);
                case Ease.InOutSine: return -((float)Math.Cos(Pi * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.Unset:
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f : ((float)Math.Sqrt(1 - Pow(-2 * t + 2, 2)) + 1f) / 2f;
                case Ease.InElastic: return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * (2 * Math.PI / 3)));
                case Ease.OutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.InOutElastic:
                    return t < 0.5f
                        ? -(float)(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2f
                        : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2f + 1f;
                // The overshoot is fixed at DOTween's default of 1.70158, because this stub has no
                // SetEase overload that takes one.
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: return 1f + C3 * Pow(t - 1f, 3) + C1 * Pow(t - 1f, 2);
                case Ease.InOutBack:
                    return t < 0.5f
                        ? (Pow(2f * t, 2) * ((C2 + 1f) * 2f * t - C2)) / 2f
                        : (Pow(2f * t - 2f, 2) * ((C2 + 1f) * (t * 2f - 2f) + C2) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }
    }
}
