// Stand-in for DOTween's entry points (DOTween, DOVirtual) and its tween settings/control extension methods; the lead's loop drives UpdateInternal.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static void Register(Tween t) => tweens.Add(t);

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static Sequence Sequence() => new Sequence();

        internal static int KillByTarget(object target, bool complete)
        {
            int killed = 0;
            if (target == null) return 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null || !ReferenceEquals(t.target, target)) continue;
                t.KillTween(complete);
                killed++;
            }
            return killed;
        }

        internal static void UpdateInternal(float deltaTime, bool fixedStep)
        {
            var snapshot = tweens.ToArray();
            try
            {
                foreach (var t in snapshot)
                {
                    if (!t.active || t.sequenceParent != null) continue;
                    if ((t.updateType == UpdateType.Fixed) != fixedStep) continue;
                    try
                    {
                        t.Advance(deltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        t.active = false;
                        t.OnKilled();
                    }
                }
            }
            finally
            {
                tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
            }
        }

        internal static void ResetInternal()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }
    }

    internal sealed class DelayedCallTween : Tween
    {
        private readonly float duration;
        private readonly TweenCallback callback;

        internal DelayedCallTween(float duration, TweenCallback callback)
        {
            this.duration = duration;
            this.callback = callback;
        }

        internal override float LoopDuration => Math.Max(0f, duration);
        internal override void Startup() { }
        internal override void Step(float dt) => JumpTo(elapsed + dt);

        internal override void JumpTo(float time)
        {
            elapsed = time;
            if (!Reached(elapsed, duration)) return;
            callback?.Invoke();
            Complete();
        }

        internal override void ForceEnd() => callback?.Invoke();
    }

    public static class DOVirtual
    {
        /// <summary>
        /// DOTween's DelayedCall also takes an ignoreTimeScale flag that defaults to true; this
        /// stub has none, so the delay counts whatever delta the update loop passes in.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback) => new DelayedCallTween(delay, callback);
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Only the ease-type overload exists here; DOTween's overshoot and custom-curve overloads
        /// are missing, so OutBack always overshoots by the default 1.70158.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.started) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.started) t.isRelative = true;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.started) t.delay = Math.Max(0f, delay);
            return t;
        }

        /// <summary>
        /// DOTween's SetUpdate also takes a flag to run independently of the time scale; this stub
        /// has no such overload.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            if (t != null && t.active) t.updateType = updateType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;

        public static void Kill(this Tween t, bool complete = false) => t?.KillTween(complete);

        public static void Goto(this Tween t, float to, bool andPlay = false) => t?.GotoTime(to, andPlay);

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenCompletionWait(t);

        private sealed class TweenCompletionWait : CustomYieldInstruction
        {
            private readonly Tween tween;
            public TweenCompletionWait(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => tween != null && tween.active && !tween.completed;
        }
    }
}
