// Stand-in for More Effective Coroutines (MEC): Timing runs IEnumerator<float> coroutines per segment; a yielded float is the time to go on at.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// Only two segments; MEC also has LateUpdate, SlowUpdate and others.
    /// </summary>
    public enum Segment
    {
        Update,
        FixedUpdate,
    }

    public struct CoroutineHandle
    {
        internal readonly int Id;
        internal CoroutineHandle(int id) { Id = id; }
    }

    public static class Timing
    {
        public const float WaitForOneFrame = float.NegativeInfinity;

        private sealed class Routine
        {
            public int Id;
            public IEnumerator<float> Body;
            public Segment Segment;
            public float ResumeAt;
            public Routine WaitingOn;
            public bool Done;
        }

        private static readonly List<Routine> routines = new List<Routine>();
        private static Routine current;
        private static Segment? runningSegment;
        private static int nextId = 1;

        private static Segment CurrentSegment => current?.Segment ?? runningSegment ?? Segment.Update;

        private static float Now(Segment segment) => segment == Segment.FixedUpdate ? Time.fixedTime : Time.time;

        public static float DeltaTime => CurrentSegment == Segment.FixedUpdate ? Time.fixedDeltaTime : Time.deltaTime;

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) => RunCoroutine(coroutine, Segment.Update);

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null) return default;
            var routine = new Routine { Id = nextId++, Body = coroutine, Segment = segment };
            routines.Add(routine);
            Step(routine);
            return new CoroutineHandle(routine.Id);
        }

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return Now(CurrentSegment) + waitTime;
        }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            var other = Find(otherCoroutine);
            if (other == null || current == null || other == current) return float.NaN; // not running: go on at once
            current.WaitingOn = other;
            return float.NaN;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            var routine = Find(handle);
            if (routine == null) return 0;
            Finish(routine);
            return 1;
        }

        /// <summary>
        /// Coroutines advance only when this is called; MEC's Timing is a MonoBehaviour instance
        /// that advances them from its own Update and FixedUpdate.
        /// </summary>
        internal static void UpdateInternal(Segment segment)
        {
            float now = Now(segment); // float clocks drift, so a wait due within a hair of now is due
            var due = new List<Routine>();
            foreach (var r in routines)
                if (r.Segment == segment && !r.Done && r.WaitingOn == null && r.ResumeAt <= now + 1e-4f * (1f + Math.Abs(now)))
                    due.Add(r);

            var previous = runningSegment;
            runningSegment = segment;
            try
            {
                foreach (var r in due)
                    if (!r.Done && r.WaitingOn == null)
                        Step(r);
            }
            finally
            {
                runningSegment = previous;
                routines.RemoveAll(r => r.Done);
            }
        }

        internal static void ResetInternal()
        {
            foreach (var r in routines) { r.Done = true; r.WaitingOn = null; }
            routines.Clear();
            current = null;
            runningSegment = null;
        }

        private static Routine Find(CoroutineHandle handle)
        {
            if (handle.Id == 0) return null;
            foreach (var r in routines)
                if (r.Id == handle.Id && !r.Done) return r;
            return null;
        }

        private static void Step(Routine routine)
        {
            var previous = current;
            current = routine;
            try
            {
                do // NaN: go on at once, unless the routine now waits on another
                {
                    bool more;
                    try
                    {
                        more = routine.Body.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        more = false;
                    }

                    if (routine.Done) return;
                    if (!more) { Finish(routine); return; }
                    if (routine.WaitingOn != null) return;
                } while (float.IsNaN(routine.Body.Current));

                routine.ResumeAt = routine.Body.Current;
            }
            finally
            {
                current = previous;
            }
        }

        private static void Finish(Routine routine)
        {
            if (routine.Done) return;
            routine.Done = true;
            routine.WaitingOn = null;
            routines.Remove(routine);
            foreach (var r in routines.FindAll(r => r.WaitingOn == routine))
            {
                r.WaitingOn = null;
                Step(r); // a coroutine waiting on this one goes on right after it, in the same pass
            }
        }
    }
}
