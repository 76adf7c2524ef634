/*
 * Rig built from child BodySegment objects, each bound to the segment data of the same name in a
 * shared asset and sorted into hands and feet. Initialize builds those lists and marks the rig
 * ready. ResetRig restores every segment and turns one segment to a random heading. Observations
 * are gathered per segment relative to MainSegment. Two raycast helpers measure a foot's distance
 * to the ground below it and to an obstacle ahead.
 */
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Random = UnityEngine.Random;
using GALVOTIA.Agent.Humanoid;

namespace GALVOTIA.Agent
{
    public class OldHumanoid : AgentRig
    {
        private List<BodySegment> segments = new List<BodySegment>();
        private List<BodySegment> hands = new List<BodySegment>();
        private List<BodySegment> feet = new List<BodySegment>();

        public IReadOnlyList<BodySegment> Segments => segments;
        public IReadOnlyList<BodySegment> Hands => hands;
        public IReadOnlyList<BodySegment> Feet => feet;

        [field: SerializeField] public bool ObserveGroundCollisions { get; private set; } =true;
        [field: SerializeField] public  bool ObserveWallCollisions { get; private set; } =true;
        [field: SerializeField] public  bool ObserveObstacleCollisions { get; private set; } =true;

        [SerializeField] private GALVOTIAAgentBodySegmentSO agentBodySegmentSo;

        public Transform MainSegment { get; set; }
        public Transform RandomizedSegment { get; private set; }

        public void OnCollectObservations(VectorSensor sensor)
        {
            // Observation order follows the segments list, which follows child hierarchy order, so
            // reordering children changes the vector layout.
            foreach (var segment in segments)
            {
                segment.AddObservations(MainSegment, sensor);
            }
        }

        public override void Initialize()
        {
            InitializeSegmentTransforms();
            Initialized = true;
        }

        public override void ResetRig(AgentSpawnData spawnData)
        {
            foreach (var item in segments)
            {
                BodySegmentData.ResetLimb(item);
            }
            // A fresh random yaw between -30 and 30 degrees about local up on every reset.
            RandomizedSegment.localRotation = Quaternion.Euler(0, Random.Range(-30f, 30f), 0);
        }


        public override void OnAgentKilled()
        {
        }

        public float DistToGroundUnderFoot(Transform foot)
        {
            // The ray reaches 5 units, and -1 means nothing was hit within that range; a foot 0.3
            // units above the floor returns 0.3.
            if (Physics.Raycast(new Ray(foot.position, Vector3.down), out RaycastHit hitObject, 5f))
            {
                return Vector3.Distance(foot.position, hitObject.point);
            }
            return -1f;
        }

        public float DistToObstacleInFront(Transform foot)
        {
            // Takes the direction opposite foot.forward and flattens it to the horizontal plane,
            // so the foot's pitch does not tilt the ray.
            Vector3 originalFwd = -foot.forward;
            Vector3 flattenedFwd = new Vector3(originalFwd.x, 0, originalFwd.z);
            flattenedFwd.Normalize();

            // Only a hit on the obstacle layers whose object is tagged "obstacle" counts; anything
            // else returns -1.
            if (Physics.Raycast(new Ray(foot.position, flattenedFwd), out RaycastHit hitObject, 5f,
                    RoomManager.Instance.obstacleLayerMask) && hitObject.transform.CompareTag("obstacle"))
            {
                return Vector3.Distance(foot.position, hitObject.point);
            }
            return -1f;
        }

        /// <summary>
        /// Hands the asset to its segment datas, then gives each child BodySegment the data whose
        /// segmentName is its object's name (a segment with no such data is left out) and sorts it
        /// into hands and feet; MainSegment and RandomizedSegment are the segments the asset names.
        /// </summary>
        private void InitializeSegmentTransforms()
        {
            agentBodySegmentSo.Initialize();

            // Cleared first so that running this again does not add segments twice.
            segments.Clear();
            hands.Clear();
            feet.Clear();
            foreach (var segment in GetComponentsInChildren<BodySegment>())
            {
                // Matching is by exact object name, so renaming a child object leaves it without
                // data.
                var data = System.Array.Find(agentBodySegmentSo.segmentDatas, d => d.segmentName == segment.name);
                if (data == null)
                {
                    Debug.LogError($"OldHumanoid: no segment data named {segment.name}", segment);
                    continue;
                }

                segment.SetData(data, Agent);
                segments.Add(segment);
                if (data.isHand) hands.Add(segment);
                if (data.isFoot) feet.Add(segment);

                // If several segments carry the asset's name, the last one found wins; if none
                // does, the property keeps its earlier value.
                if (segment.name == agentBodySegmentSo.mainSegmentName) MainSegment = segment.transform;
                if (segment.name == agentBodySegmentSo.randomizedSegmentName) RandomizedSegment = segment.transform;
            }
        }
    }
}
