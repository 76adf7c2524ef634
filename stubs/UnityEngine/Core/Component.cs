// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: lookups through the GameObject, enabled with OnEnable/OnDisable, Unity coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || destroyed) return;
                if (value) EngineLoop.Activated(this); else EngineLoop.Deactivated(this);
            }
        }

        internal void SetEnabledSilently(bool value) => _enabled = value;

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy && awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Only the IEnumerator form exists here; Unity's MonoBehaviour also starts coroutines by
        /// method name and offers StopAllCoroutines.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
    }

    #region Coroutines

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int yieldedFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Resumed after LateUpdate here, as nothing is rendered; Unity resumes it once the frame has
    /// been rendered.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    /// <summary>Runs Unity coroutines: a yielded null waits a frame, WaitForSeconds the scaled time, nested enumerators run inside.</summary>
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co) { if (co != null) co.done = true; }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in Running) if (co.owner == (object)owner && co.root == routine) co.done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in Running) if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; break; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }

                object y = top.Current;
                co.yieldedFrame = Time.frameCount;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                break;
            }
            if (co.done) co.waitFor = null;
        }

        /// <summary>Resumes the coroutines whose wait is over in this part of the frame.</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in Running.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                object w = co.waitFor;
                bool due;
                if (endOfFrame) due = w is WaitForEndOfFrame;
                else if (w is WaitForEndOfFrame) due = false;
                else if (w is WaitForSeconds) due = Time.time >= co.resumeAt;
                else if (w is CustomYieldInstruction c) due = !c.keepWaiting;
                else if (w is Coroutine other) due = other.done;
                else due = co.yieldedFrame < Time.frameCount;
                if (due) Advance(co);
            }
            Running.RemoveAll(c => c.done);
        }
    }

    #endregion
}
