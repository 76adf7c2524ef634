/*
 * Builds several copies, called instances, of a set of ghost visualization prototypes, each under
 * its own container. The copies of different instances are then set to ignore each other's
 * colliders. _InitializeGhostVisInstances runs as a MEC coroutine and fills entitiesDict one
 * instance at a time. It then calls DisableInstanceInteraction, which pairs the colliders and
 * turns on the copies that PreparePrototype left inactive. Last, it hands every copy to the
 * caller's callback as one flat list.
 */
using System.Collections.Generic;
using System.Linq;
using GALVOTIA;
using Drawing;
using MEC;
using Sirenix.OdinInspector;
using Unity.MLAgents.Sensors;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Physics = UnityEngine.Physics;

namespace GALVOTIA.Scene
{
    [System.Serializable]
    public class EntityToInstanceData
    {
        public bool DisablePrototypeOnStart;
        public GhostVisualizationEntity Entity;
    }
    public class GhostVisualizationController : MonoBehaviour
    {
        /// <summary>
        /// Maps each instance index to the copies spawned for it; the coroutine fills it and
        /// DisableInstanceInteraction reads it to pair instances.
        /// </summary>
        private Dictionary<int, List<GhostVisualizationEntity>> entitiesDict = new Dictionary<int, List<GhostVisualizationEntity>>();

        [RequiredListLength(MinLength = 1)]
        [SerializeField] private EntityToInstanceData[] prototypeEntitiesDataToInstance;

        [SerializeField] private bool doesFirstInstanceHaveDifferentPrototypes;
        [SerializeField] private EntityToInstanceData[] firstInstancePrototypeEntitiesDataToInstance;
        
        /// <summary>
        /// Holds the container of the instance being built; it is reassigned per instance and must
        /// be set before SpawnNewEntities, which parents copies to it.
        /// </summary>
        private Transform container;

        
        public IEnumerator<float> _InitializeGhostVisInstances(System.Action<List<GhostVisualizationEntity>> returnCallback)
        {
            // Disable the prototypes.
            foreach (EntityToInstanceData data in prototypeEntitiesDataToInstance)
            {
                // Only flagged prototypes are deactivated; every prototype, flagged or not, is
                // still copied below.
                if (data.DisablePrototypeOnStart)
                {
                    data.Entity.gameObject.SetActive(false); 
                }
            }
            // by default, collect these as we spawn the entities below
            var prototypeEntities = prototypeEntitiesDataToInstance.Select(e => e.Entity).ToList();
            // With zero instances no container is made and the callback gets an empty list, though
            // the layer collision settings below still apply.
            for (var i = 0; i < RoomManager.Instance.GlobalRecordingSettings.NumOfGhostInstances; i++)
            {
                var current = new List<GhostVisualizationEntity>();
                
                container = new GameObject($"Instance {i}").transform;
                container.parent = transform;
                container.transform.position = Vector3.zero;
                container.transform.rotation = Quaternion.identity;
                if (doesFirstInstanceHaveDifferentPrototypes && i == 0)
                {
                    var collectionToIterate = firstInstancePrototypeEntitiesDataToInstance.Select(e => e.Entity).ToList();
                    SpawnNewEntities(collectionToIterate, current, i);
                }
                else
                {
                    SpawnNewEntities(prototypeEntities, current, i);
                }
                
                entitiesDict.Add(i, current);
                // Yields one frame after instances 0, 5, 10 and so on to spread the instantiation
                // cost; 12 instances pause three times.
                if (i % 5 == 0)
                    yield return Timing.WaitForOneFrame;
            }

            // Must run after every instance exists, since it pairs each instance's colliders with
            // those of all the others and is what activates the copies.
            DisableInstanceInteraction();
            List<GhostVisualizationEntity> flattened = entitiesDict.Values.SelectMany(list => list).ToList();
            returnCallback(flattened);
        }

        private void SpawnNewEntities(List<GhostVisualizationEntity> collectionToIterate, List<GhostVisualizationEntity> entitiesInThisInstance, int instanceID)
        {
            foreach (GhostVisualizationEntity ghostVisEntity in collectionToIterate)
            {
                GhostVisualizationEntity constructedEntity = Instantiate(ghostVisEntity, container);
                constructedEntity.PreparePrototype(instanceID);
                                    
                entitiesInThisInstance.Add(constructedEntity);
            }
        }
        
        /// <summary>
        /// Works on a copy of the map: it removes the current instance's key, pairs its entities
        /// only with other instances, then re-adds the key so later instances still pair with it.
        /// Each pair of instances is handled from both sides, and colliders within one instance
        /// keep colliding. For example, 3 instances of 2 entities with 2 colliders each give 16
        /// IgnoreCollision calls per entity, 96 in all.
        /// </summary>
        private void DisableInstanceInteraction()
        {
            // disable the agent to agent interaction
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Agent"), LayerMask.NameToLayer("Agent Debris"));
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Obstacles"), LayerMask.NameToLayer("Agent Debris"));
            Dictionary<int, List<GhostVisualizationEntity>> dictToIterate = new Dictionary<int, List<GhostVisualizationEntity>>(entitiesDict);
            foreach ((int key, List<GhostVisualizationEntity> ghostVisEntities) in entitiesDict)
            {
                dictToIterate.Remove(key);
                foreach (GhostVisualizationEntity mainGhostEntity in ghostVisEntities)
                {
                    foreach (var otherGhostEntities in dictToIterate.Values)
                    {
                        foreach (GhostVisualizationEntity otherGhostEntity in otherGhostEntities)
                        {
                            
                            foreach (Collider mainGhostCollider in mainGhostEntity.AllColliders)
                            {
                                foreach (Collider otherGhostCollider in otherGhostEntity.AllColliders)
                                {
                                    Physics.IgnoreCollision(mainGhostCollider, otherGhostCollider);
                                }
                            }
                            
                        }
                    }
                    // The entity is switched on only after all its pairings are set.
                    mainGhostEntity.gameObject.SetActive(true);
                }
                
                dictToIterate.Add(key, ghostVisEntities);
                
            }
        }

        /// <summary>
        /// Puts every agent of the current recording room on the named layer; the event arguments
        /// are not read.
        /// </summary>
        private void DisableAgentToAgentCollisions(RoomEventArgs args)
        {
            RoomController room = RoomManager.Instance.CurrentRecordingRoom;
            foreach (GALVOTIAAgentController agentController in room.Agents)
            {
                agentController.gameObject.layer = LayerMask.NameToLayer("Agent (No Agent Collisions)");
            }
        }
        
        /// <summary>
        /// Passes whenever the alternate first-instance set is off; otherwise it needs at least one
        /// entry and an entity on every entry.
        /// </summary>
        private bool Validate_FirstInstancePrototypes(EntityToInstanceData[] datas)
        {
            if(!doesFirstInstanceHaveDifferentPrototypes)
                return true;

            if (datas.Length < 1)
                return false;

            if (datas.Any(e => e.Entity == null))
                return false;
            
            return true;
        }
    }
}
