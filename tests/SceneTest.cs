using System;
using System.Collections;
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
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            EngineLoop.Reset();
            ResetGameStatics();
            UnityEngine.Random.InitState(1);
            Debug.unityLogger.logEnabled = false;
        }

        public virtual void Dispose() => EngineLoop.Reset();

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
