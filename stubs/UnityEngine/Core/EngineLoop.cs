// Stand-in for Unity's player loop: the host's driver that advances time and calls the scripts' messages in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<(Object target, float at)> PendingDestroys = new List<(Object, float)>();

        /// <summary>Runs <paramref name="frames"/> frames of one fixed step each (Time.fixedDeltaTime).</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Steps frames until the given simulated seconds have passed.</summary>
        public static void Run(float seconds) => Step(Mathf.CeilToInt(seconds / Time.fixedDeltaTime));

        /// <summary>Forgets every object, coroutine, tween, agent and body: a new empty scene at time zero.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.All.ToArray()) { go.destroyed = true; foreach (var c in go.ComponentList) c.destroyed = true; }
            GameObject.All.Clear();
            PendingDestroys.Clear();
            Coroutines.Running.Clear();
            Time.frameTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.inFixedStep = false;
            Physics.ResetInternal();
            Unity.MLAgents.Academy.ResetInternal();
            MEC.Timing.ResetInternal();
            DG.Tweening.DOTween.ResetInternal();
            Input.ResetInternal();
        }

        /// <summary>
        /// Each frame here runs exactly one fixed step of Time.fixedDeltaTime, whatever
        /// Time.timeScale is; Unity's player loop runs as many FixedUpdates as the scaled time that
        /// passed calls for, possibly none, and its frames vary in length.
        /// </summary>
        private static void Frame()
        {
            float dt = Time.fixedDeltaTime;
            RunStarts();
            Time.inFixedStep = true;
            Broadcast("FixedUpdate");
            Unity.MLAgents.Academy.StepInternal();
            MEC.Timing.UpdateInternal(MEC.Segment.FixedUpdate);
            DG.Tweening.DOTween.UpdateInternal(dt, true);
            Physics.StepInternal(dt);
            Time.inFixedStep = false;

            RunStarts();
            Broadcast("Update");
            Coroutines.Resume(false);
            MEC.Timing.UpdateInternal(MEC.Segment.Update);
            DG.Tweening.DOTween.UpdateInternal(dt * Time.timeScale, false);
            Broadcast("LateUpdate");
            Coroutines.Resume(true);
            Input.EndFrameInternal();
            DestroyDue();
            Time.frameTime += Math.Round((double)dt, 6);
            Time.frameCount++;
        }

        private static IEnumerable<Behaviour> LiveBehaviours() =>
            GameObject.All.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.ComponentList.ToArray()).OfType<Behaviour>()
                .Where(b => !b.destroyed && b.enabled && b.awoken);

        private static void RunStarts()
        {
            foreach (var b in LiveBehaviours().Where(b => !b.started).ToArray())
            {
                if (b.started || b.destroyed || !b.enabled) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var b in LiveBehaviours().ToArray())
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, message);
        }

        #region Life cycle

        internal static void Activated(Component c)
        {
            if (GameObject.Cloning > 0 || !(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivated(Component c)
        {
            if (!(c is Behaviour b) || !b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void DeactivateSubtree(GameObject go)
        {
            foreach (var g in go.Subtree().Reverse().ToArray())
                foreach (var c in g.ComponentList.ToArray()) Deactivated(c);
        }

        internal static void Destroyed(Component c)
        {
            if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => PendingDestroys.Add((obj, Time.time + delay));

        private static void DestroyDue()
        {
            foreach (var pending in PendingDestroys.ToArray())
            {
                if (pending.at > Time.time) continue;
                PendingDestroys.Remove(pending);
                Object.DestroyNow(pending.target);
            }
        }

        #endregion

        #region Messages

        /// <summary>Calls the most-derived method of that name (any visibility) on the target; false when it has none.</summary>
        internal static bool Send(object target, string message, object arg = null)
        {
            MethodInfo method = Find(target.GetType(), message, arg?.GetType());
            if (method == null) return false;
            // The return value is dropped, so an IEnumerator Start is called but its body never
            // runs as a coroutine, whereas Unity runs such a Start as one.
            try { method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        private static MethodInfo Find(Type type, string message, Type argType)
        {
            var key = (type, message + "/" + argType);
            if (Messages.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && !m.IsGenericMethod && Fits(m.GetParameters(), argType));
                if (found != null) break;
            }
            return Messages[key] = found;
        }

        private static bool Fits(ParameterInfo[] ps, Type argType) =>
            ps.Length == 0 || (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType));

        #endregion
    }
}
