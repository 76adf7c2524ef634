using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALVOTIA.Tests
{
    /// <summary>
    /// Each test starts from an empty scene at time zero, as a freshly loaded Unity scene after a domain
    /// reload, with a fixed random seed: the game's static collections are emptied and its static object references cleared.
    /// The log is on: a test fails when the code logs an error or an exception that the test did not name with <see cref="ExpectError"/>.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> expectedErrors = new List<string>();

        protected SceneTest()
        {
            EngineLoop.Reset();
            ResetGameStatics();
            UnityEngine.Random.InitState(1);
            Debug.unityLogger.logEnabled = true;
            Application.logMessageReceived += OnLog;
        }

        /// <summary>Names an error (a part of its text) that this test expects the code to log.</summary>
        protected void ExpectError(string part) => expectedErrors.Add(part);

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) errors.Add(condition);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Application.logMessageReceived -= OnLog;
            var unexpected = errors.Where(e => !expectedErrors.Any(e.Contains)).Distinct().ToList();
            Assert.True(unexpected.Count == 0, "Logged: " + string.Join("\n", unexpected));
            foreach (string part in expectedErrors) Assert.Contains(errors, e => e.Contains(part));
        }

        private static void ResetGameStatics()
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in typeof(RoomController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            foreach (var field in type.GetFields(flags).Where(f => !f.IsLiteral))
            {
                object value = field.GetValue(null);
                bool gameObjectOrClass = value is UnityEngine.Object || (value != null && !value.GetType().IsValueType && value.GetType().Assembly == type.Assembly);
                if (gameObjectOrClass && !field.IsInitOnly) field.SetValue(null, null);
                else if (value is IDictionary || value is IList || value?.GetType().GetMethod("Clear", Type.EmptyTypes) != null && value is IEnumerable)
                    value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(value, null);
            }
        }
    }
}
