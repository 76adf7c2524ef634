using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALVOTIA.Tests
{
    /// <summary>Each test starts from an empty scene at time zero, as a freshly loaded Unity scene.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            EngineLoop.Reset();
            Debug.unityLogger.logEnabled = false;
        }

        public virtual void Dispose() => EngineLoop.Reset();
    }
}
