// Stand-in for DOTween's tween types (Tween, TweenerCore, Sequence) and enums: tweens advance by the update delta, ease, loop and call back.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween defines many more eases; only these eight, besides Unset, exist in this stub.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InOutSine,
        OutQuad,
        InOutQuad,
        InCubic,
        InOutCubic,
        OutExpo,
        OutBack,
    }

    /// <summary>
    /// DOTween also has LoopType.Incremental; this stub has only Restart and Yoyo.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    /// <summary>
    /// DOTween also has Late and Manual update types; only Normal and Fixed exist here.
    /// </summary>
    public enum UpdateType
    {
        Normal,
        Fixed,
    }

    public enum RotateMode
    {
        Fast,
    }

    internal static class EaseCurves
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -(float)(Math.Cos(Math.PI * t) - 1.0) / 2f;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.InOutCubic:
                    if (t < 0.5f) return 4f * t * t * t;
                    float u = -2f * t + 2f;
                    return 1f - u * u * u / 2f;
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t);
                case Ease.OutBack:
                    const float c1 = 1.70158f, c3 = c1 + 1f;
                    float v = t - 1f;
                    return 1f + c3 * v * v * v + c1 * v * v;
                default: // Unset and OutQuad: DOTween's default ease is OutQuad
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public abstract class Tween
    {
        // Float sums of deltas fall just short of round durations, so a hair short counts as reached.
        internal static bool Reached(float value, float target) => value >= target - 1e-4f * (1f + Math.Abs(target));
        internal object target;
        internal float delay;
        internal float delayElapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative;
        internal UpdateType updateType = UpdateType.Normal;
        internal TweenCallback onStart, onComplete;
        internal bool active = true, started, completed, playing = true;
        internal Sequence sequenceParent;
        internal float elapsed;

        internal Tween() { DOTween.Register(this); }

        // Length of one loop, without delay.
        internal abstract float LoopDuration { get; }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + LoopDuration * loops;

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal void Advance(float dt)
        {
            if (!active || !playing) return;
            if (TargetDestroyed) { KillTween(false); return; }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (!Reached(delayElapsed, delay)) return;
                dt = Math.Max(0f, delayElapsed - delay);
            }
            if (!started)
            {
                Begin();
                if (!active) return;
            }
            Step(dt);
        }

        internal void Begin()
        {
            started = true;
            delayElapsed = delay;
            Startup();
            onStart?.Invoke();
        }

        internal void GotoTime(float to, bool andPlay)
        {
            if (!active) return;
            if (!started)
            {
                Begin();
                if (!active) return;
            }
            playing = andPlay;
            JumpTo(Math.Max(0f, to));
        }

        internal void Complete()
        {
            if (!active || completed) return;
            completed = true;
            onComplete?.Invoke();
            KillTween(false);
        }

        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete && !completed)
            {
                if (!started) Begin();
                if (!active) return;
                ForceEnd();
                completed = true;
                onComplete?.Invoke();
            }
            active = false;
            OnKilled();
        }

        internal abstract void Startup();
        internal abstract void Step(float dt);
        internal abstract void JumpTo(float time);
        internal abstract void ForceEnd();
        internal virtual void OnKilled() { }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public sealed class TweenerCore<T> : Tween
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, T> add;
        private readonly float duration;
        private T startValue, endValue;
        private bool hasFrom;
        internal Func<T, T, T> adjustEnd; // (start, end) -> end, applied once start is known

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, object target = null)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
            this.target = target;
        }

        internal override float LoopDuration => Math.Max(0f, duration);

        public TweenerCore<T> From(T fromValue)
        {
            if (!active || started) return this;
            hasFrom = true;
            startValue = fromValue;
            setter(fromValue);
            return this;
        }

        internal override void Startup()
        {
            if (!hasFrom) startValue = getter();
            if (isRelative) endValue = add(startValue, endValue);
            if (adjustEnd != null) endValue = adjustEnd(startValue, endValue);
        }

        internal override void Step(float dt)
        {
            elapsed += dt;
            Apply();
        }

        internal override void JumpTo(float time)
        {
            elapsed = time;
            Apply();
        }

        private T FinalValue => loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? startValue : endValue;

        internal override void ForceEnd() => setter(FinalValue);

        private void Apply()
        {
            if (duration <= 0f || (loops >= 0 && Reached(elapsed, duration * loops)))
            {
                setter(FinalValue);
                Complete();
                return;
            }
            int loop = (int)Math.Floor(elapsed / duration);
            float t = (elapsed - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) t = 1f - t;
            setter(lerp(startValue, endValue, EaseCurves.Evaluate(ease, t)));
        }
    }
}

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Sequence also has Insert, Prepend, AppendInterval, AppendCallback and more; this
    /// stub has only Append and Join.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<Tween, float>> items = new List<KeyValuePair<Tween, float>>();
        private float lastInsertAt;

        internal Sequence() { ease = Ease.Linear; }

        internal override float LoopDuration
        {
            get
            {
                float end = 0f;
                foreach (var item in items) end = Math.Max(end, item.Value + item.Key.FullDuration);
                return end;
            }
        }

        public Sequence Append(Tween t) => Add(t, LoopDuration);

        public Sequence Join(Tween t) => Add(t, lastInsertAt);

        private Sequence Add(Tween t, float at)
        {
            if (t == null || !active || t.sequenceParent != null) return this;
            t.sequenceParent = this;
            if (t.loops < 0) t.loops = 1; // as in DOTween: no infinite loops inside a sequence
            items.Add(new KeyValuePair<Tween, float>(t, at));
            lastInsertAt = at;
            return this;
        }

        internal override void Startup() { }

        /// <summary>
        /// The sequence's own ease and loops are never applied: it advances its children once and
        /// then completes, whereas DOTween eases and loops the whole sequence timeline.
        /// </summary>
        internal override void Step(float dt)
        {
            float before = elapsed;
            elapsed += dt;
            foreach (var item in items.ToArray())
            {
                var child = item.Key;
                if (!active) return;
                if (!child.active || !Reached(elapsed, item.Value)) continue;
                child.Advance(Math.Max(0f, elapsed - Math.Max(item.Value, before)));
            }
            if (!active) return;
            foreach (var item in items)
                if (item.Key.active) return;
            if (Reached(elapsed, LoopDuration)) Complete();
        }

        /// <summary>
        /// Only forward jumps are played; a Goto to an earlier time does nothing here, whereas
        /// DOTween rewinds the sequence.
        /// </summary>
        internal override void JumpTo(float time)
        {
            if (time > elapsed) Step(time - elapsed);
        }

        internal override void ForceEnd()
        {
            foreach (var item in items.ToArray()) item.Key.KillTween(true);
        }

        internal override void OnKilled()
        {
            foreach (var item in items.ToArray()) item.Key.KillTween(false);
        }
    }
}
