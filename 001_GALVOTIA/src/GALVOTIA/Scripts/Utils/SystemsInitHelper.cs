using System;
using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Scripts.Utils
{
    /// <summary>
    /// Runs initialization steps so that one failing step is logged with its label instead of
    /// stopping the steps after it. A room waits for each agent's HasInitialized, so an exception
    /// escaping an initialization would stall the room's start.
    /// </summary>
    public static class SystemsInitHelper
    {
        /// <summary>
        /// Runs the step; an exception is logged with the label and swallowed.
        /// </summary>
        public static void Try(string label, Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                LogFailure(label, e);
            }
        }

        /// <summary>
        /// Wraps an MEC coroutine: it yields what the routine yields, and an exception thrown by the
        /// routine is logged with the label and ends the wrapper, so whoever waits on it goes on.
        /// </summary>
        public static IEnumerator<float> Try(string label, IEnumerator<float> routine)
        {
            while (true)
            {
                float current;
                try
                {
                    if (!routine.MoveNext())
                        yield break;
                    current = routine.Current;
                }
                catch (Exception e)
                {
                    LogFailure(label, e);
                    yield break;
                }

                yield return current;
            }
        }

        public static void DebugLogInitStarted(string name)
        {
            Debug.Log($"[Init] {name}: initialization started");
        }

        public static void DebugLogInitFinished(string name)
        {
            Debug.Log($"[Init] {name}: initialization finished");
        }

        private static void LogFailure(string label, Exception e)
        {
            Debug.LogError($"[Init] {label} failed: {e}");
        }
    }
}
