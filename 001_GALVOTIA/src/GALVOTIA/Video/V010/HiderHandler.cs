/*
 * Builds a hider agent's observations about the seeker named Kai, about its own identity and about
 * how detectable it is. Initialize finds the room, the ray-point handler and the movement-level
 * module, then locates Kai and the other hiders by name. HandleAttemptStart and HandleObservation
 * refresh Kai's relative direction, distance and facing score in KaiData, and AddObservation then
 * writes them to the sensor. The order of writes in AddObservation fixes the layout of the
 * observation vector, so reordering or adding writes changes what a trained model receives.
 */
using System.Collections.Generic;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Utils.Observations;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V010
{
    public class HiderHandler : AgentHandler
    {
        [SerializeField]
        private string Version = "V010";
        /// <summary>
        /// Each handler has its own copy of this list, which LocateAgents trims by removing the
        /// agent's own name.
        /// </summary>
        private List<string> hiderNames = new List<string>() { "Albert", "Calvin", "Bailey" };
        public KaiData Kai { get; private set; }
        private RayPointHandler rayPointHandler;
        private MovementLevelCalculator movementLevelCalculator;
        private HideAndSeekRoom hideAndSeekRoom;
        private List<GALVOTIAAgentController> otherHiders;
        public bool[] bools;

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            hideAndSeekRoom = a.roomController as HideAndSeekRoom;
            rayPointHandler = a.Rig.GetComponentInChildren<RayPointHandler>();
            movementLevelCalculator = a.GetModuleOfType<MovementLevelCalculator>();

            LocateAgents();
        }

        public override int GetPriority() => 1;

        void LocateAgents()
        {
            var kai = this.Agent.roomController.Helper.GetAgentByName("Kai");
            Kai = new KaiData();
            Kai.InitializeKaiData(kai);

            // After removal the list holds only the other hiders; if the agent's name is not in
            // it, Remove does nothing and all three names are looked up.
            hiderNames.Remove(this.Agent.AgentName);
            otherHiders = new List<GALVOTIAAgentController>();
            foreach (string hider in hiderNames)
            {
                var otherHider = this.Agent.roomController.Helper.GetAgentByName(hider);
                otherHiders.Add(otherHider);
            }
        }

        public override void HandleAttemptStart()
        {
            // Resetting sets the previous distance equal to the current one, so the first step of
            // an attempt shows no change in distance.
            Kai.ResetKaiData(this.Agent);
        }

        public override void HandleObservation(ObsData obsData)
        {
            if (Kai == null)
            {
                LocateAgents();
            }

            Kai.UpdateKaiData(this.Agent);
        }


        public override void AddObservation(VectorSensor sensor)
        {
            Kai.AddObservation(sensor);

            Transform rigT = Agent.Rig.transform;

            // Embeds the rig-to-Kai offset against the rig's forward and up axes.
            ObservationUtils.RotationalEmbedding(sensor, rigT.forward, rigT.up, Kai.kai.Rig.transform.position - rigT.position, 6, 180f, 15f, rigT.position);

            // One hot encoding to signify different hiders
            int hiderID = 0;
            // Matching uses Contains, so a name such as Albert2 still maps to slot 0, and a name
            // matching none of the three also gives 0.
            if (Agent.AgentName.Contains("Albert"))
            {
                hiderID = 0;
            }
            else if (Agent.AgentName.Contains("Calvin"))
            {
                hiderID = 1;
            }
            else if (Agent.AgentName.Contains("Bailey"))
            {
                hiderID = 2;
            }
            sensor.AddOneHotObservation(hiderID, 3);


            // Detection Level
            sensor.AddObservation(movementLevelCalculator.DetectionLevel);

            // The per-ray results for Kai are kept in the public bools field after they are
            // written to the sensor.
            bools = rayPointHandler.AddObservation(sensor, Kai.kai.Rig.transform, "kai");
            foreach (GALVOTIAAgentController otherHider in otherHiders)
            {
                Transform otherTransform = otherHider.Rig.transform;

                float distance = Mathf.Clamp(Vector3.Distance(Agent.Rig.transform.position, otherTransform.position), 0f, HideAndSeekHandler.ObservationClampDistance);

            }
        }



        public string GetObservationsAsString()
        {
            string observationsAsString = "";
            observationsAsString += "Kai Observations \n" + Kai.GetObservationsAsString() + "\n";
            return observationsAsString;
        }

        /// <summary>
        /// Tracks the seeker relative to one hider; UpdateKaiData must run with that hider before
        /// AddObservation, so the stored values are current.
        /// </summary>
        public class KaiData
        {
            public GALVOTIAAgentController kai;
            private HideAndSeekRoom hideAndSeekRoom;

            public Vector3 KaiDirection { get; private set; }
            public float KaiDistance { get; private set; }
            public float KaiDistancePrevious { get; private set; }
            public float KaiDangerScore { get; private set; }

            public void InitializeKaiData(GALVOTIAAgentController kaiToInitialize)
            {
                kai = kaiToInitialize;
                // Found from the hierarchy: the seeker may initialize after this hider, before its
                // roomController is set.
                hideAndSeekRoom = kai.GetComponentInParent<HideAndSeekRoom>();

            }

            public void ResetKaiData(GALVOTIAAgentController a)
            {
                UpdateKaiData(a);

                KaiDistancePrevious = KaiDistance;
            }

            public void UpdateKaiData(GALVOTIAAgentController a)
            {
                Transform aT = a.Rig.transform;
                Transform kaiT = kai.Rig.transform;

                // Kai's position in the hider's local space, normalized: a seeker straight ahead
                // gives about (0,0,1), and one to the right about (1,0,0).
                KaiDirection = aT.InverseTransformPoint(kaiT.position).normalized;

                // The old distance is saved before it is overwritten, so KaiDistancePrevious holds
                // the last step's value.
                KaiDistancePrevious = KaiDistance;
                // The distance is clamped to the observation clamp distance defined on the V009
                // SoccerHandler.
                KaiDistance = Mathf.Clamp(Vector3.Distance(aT.position, kaiT.position), 0f, GALVOTIA.Video.V009.SoccerHandler.ObservationClampDistance);

                // Dot product of Kai's facing and the direction from Kai to the hider: 1 when Kai
                // looks straight at the hider, 0 when side-on, and -1 when facing away.
                KaiDangerScore = Vector3.Dot(kaiT.forward.normalized, (aT.position - kaiT.position).normalized);
            }

            public void AddObservation(VectorSensor sensor)
            {
                // Kai's position relative to the room origin is embedded on z over -2 to 7 and on
                // x over -5 to 5, each call passing 3 as its last argument.
                ObservationUtils.PositionalEmbedding(sensor, kai.Rig.transform.position.z - hideAndSeekRoom.transform.position.z, -2f, 7f, 3);
                ObservationUtils.PositionalEmbedding(sensor, kai.Rig.transform.position.x - hideAndSeekRoom.transform.position.x, -5f, 5f, 3);

                sensor.AddObservation(KaiDirection);
                sensor.AddObservation(KaiDistance);

                sensor.AddObservation(KaiDangerScore);
            }

            /// <summary>
            /// Only direction and distance are printed; the danger score and the position
            /// embeddings are left out.
            /// </summary>
            public string GetObservationsAsString()
            {
                string observationsAsString = "";
                observationsAsString += "Direction To Kai: " + KaiDirection.ToString() + " \n";
                observationsAsString += "Distance To Kai: " + KaiDistance.ToString() + " \n";

                return observationsAsString;
            }
        }
    }
}
