/*
 * Object pool that keeps inactive copies of one prefab in this pooler's scene and hands out the
 * first inactive copy when asked. FillObjectPool calls CreateWaitingPool and then tops the pool up
 * to PoolSize. GetPooledGameObject scans for an inactive copy and, when none is free and
 * PoolCanExpand is set, instantiates one more. GetAndMoveGameObject places and activates a copy in
 * one call, and DisableObjectsInPool deactivates every copy and moves it to the origin. When
 * destroyed, the pooler removes itself from the Owner list if one is set.
 */
using System.Collections.Generic;
using GALVOTIA;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GALVOTIA.Tools
{
    public class GALVOTIASimpleObjectPooler : MMObjectPooler
    {
        public int PoolSize = 20;
        public bool PoolCanExpand = true;
        /// <summary>
        /// List that this pooler removes itself from in OnDestroy; it may be left null.
        /// </summary>
        public virtual List<MMObjectPooler> Owner { get; set; }
        public GameObject GameObjectToPool;
    
        /// <summary>
        /// Empty override, so scene loads do nothing here in place of the base class's handler.
        /// </summary>
        protected override void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode loadSceneMode)
        {
        
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Owner?.Remove(this);
        }

        public override void FillObjectPool()
        {
            if (GameObjectToPool == null)
            {
                return;
            }
            // Only a pool that is already larger than PoolSize is left alone; at exactly PoolSize
            // the method goes on and adds 0 copies.
            if (_objectPool != null && _objectPool.PooledGameObjects.Count > PoolSize)
            {
                return;
            }

            CreateWaitingPool();
            // Example: with PoolSize 20 and 12 copies already pooled, 8 are added.
            var numberOfObjectsToAdd = PoolSize;
            if (_objectPool != null)
            {
                numberOfObjectsToAdd -= _objectPool.PooledGameObjects.Count;
            }

            for (int i = 0; i < numberOfObjectsToAdd; i++)
            {
                AddOneObjectToThePool();
            }
        }

        protected override string DetermineObjectPoolName()
        {
            return "[GALVOTIA SimpleObjectPooler] " + GameObjectToPool.name;
        }
    
        /// <summary>
        /// Scans in creation order and returns the first inactive copy, still inactive, so the
        /// caller must activate it.
        /// </summary>
        public override GameObject GetPooledGameObject()
        {
            for (int i = 0; i < _objectPool.PooledGameObjects.Count; i++)
            {
                if (!_objectPool.PooledGameObjects[i].gameObject.activeInHierarchy)
                {
                    return _objectPool.PooledGameObjects[i];
                }
            }

            if (PoolCanExpand)
            {
                return AddOneObjectToThePool();
            }

            return null;
        }

        public GameObject GetAndMoveGameObject(Vector3 position, Quaternion rotation)
        {
            // With no free copy (expansion off) it returns null. The move happens before
            // activation, so OnEnable sees the new position.
            var pooledGameObject = GetPooledGameObject();
            if (pooledGameObject == null) return null;
            pooledGameObject.transform.position = position;
            pooledGameObject.transform.rotation = rotation;
            pooledGameObject.SetActive(true);
        
            return pooledGameObject;
        }

        protected virtual GameObject AddOneObjectToThePool()
        {
            if (GameObjectToPool == null)
            {
                Debug.LogWarning("The " + gameObject.name +
                                 " ObjectPooler doesn't have any GameObjectToPool defined.", gameObject);
                return null;
            }

            // The prefab is deactivated during Instantiate so the copy is created inactive and its
            // Awake and OnEnable do not run yet; the prefab's own active state is restored right
            // after.
            var active = GameObjectToPool.activeSelf;
            GameObjectToPool.SetActive(false);
        

            GameObject newGameObject = Instantiate(GameObjectToPool);
        
            GameObjectToPool.SetActive(active);
            // Puts the copy in the pooler's own scene instead of the active scene.
            SceneManager.MoveGameObjectToScene(newGameObject, gameObject.scene);
        

            if (NestWaitingPool)
            {
                newGameObject.transform.SetParent(_waitingPool.transform);
            }

            // The suffix is the count before the add, so copies are numbered from 0, and the first
            // one is named after the prefab with "-0".
            newGameObject.name = GameObjectToPool.name + "-" + _objectPool.PooledGameObjects.Count;
            _objectPool.PooledGameObjects.Add(newGameObject);

            return newGameObject;
        }
        /// <summary>
        /// Resets every copy, including copies in use, to inactive at the world origin.
        /// </summary>
        public void DisableObjectsInPool()
        {
            foreach (GameObject go in _objectPool.PooledGameObjects)
            {
                go.SetActive(false);
                go.transform.position = Vector3.zero;
            }
        }
    }
}
