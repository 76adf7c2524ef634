// Stand-in for MoreMountains.Tools (Feel/TopDown Engine): the object pooler base, its pool component, and the breadth-first child search.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    // Holds the pooled copies; lives on the pooler's waiting-pool object.
    public class MMObjectPool : MonoBehaviour
    {
        public List<GameObject> PooledGameObjects;
    }

    public abstract class MMObjectPooler : MonoBehaviour
    {
        // When true, pooled copies are parented under the waiting-pool object.
        public bool NestWaitingPool = true;

        protected GameObject _waitingPool;
        protected MMObjectPool _objectPool;

        protected virtual void Awake()
        {
            FillObjectPool();
        }

        // Creates the waiting-pool object with its MMObjectPool once; later calls keep the existing one.
        protected virtual void CreateWaitingPool()
        {
            if (_waitingPool != null) return;
            _waitingPool = new GameObject(DetermineObjectPoolName());
            _objectPool = _waitingPool.AddComponent<MMObjectPool>();
            _objectPool.PooledGameObjects = new List<GameObject>();
        }

        protected virtual string DetermineObjectPoolName() => "[ObjectPooler] " + name;

        public virtual void FillObjectPool() { }

        public virtual GameObject GetPooledGameObject() => null;

        // No scenes are loaded here, so nothing calls this.
        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) { }

        protected virtual void OnDestroy() { }
    }

    public static class TransformExtensions
    {
        // Breadth-first search by name over the transform and all its descendants; null when none matches.
        public static Transform MMFindDeepChildBreadthFirst(this Transform parent, string name)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.name == name) return current;
                for (int i = 0; i < current.childCount; i++) queue.Enqueue(current.GetChild(i));
            }
            return null;
        }
    }
}
