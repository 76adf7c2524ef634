/*
 * Supplies the seeker agent's observations: whether each of the three named hiders is dead, plus
 * the direction and distance to the agent the MovementDetector reports as loudest. Hiders are
 * looked up by name on first use, either through the public properties or through
 * HandleObservation. Each hider gets a HiderData, which HandleObservation refreshes with the
 * current and previous distance to the seeker. The order of hiderNames fixes which observation
 * slot belongs to which hider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Sensors;

namespace GALVOTIA.Video.V010
{
    public class SeekerHandler : AgentHandler
    {
        [SerializeField]
        private string Version = "V010";
        private List<string> hiderNames = new List<string>() { "Albert", "Calvin", "Bailey" };
        /// <summary>
        /// Each public accessor locates the hiders on first use, so callers can query before the
        /// first observation.
        /// </summary>
        public IReadOnlyList<GALVOTIAAgentController> Hiders
        {
            get
            {
                if (hiders == null) LocateAgents();
                return hiders;
            }
        }
        public IReadOnlyList<HiderData> HiderDatas
        {
            get
            {
                if (hiders == null) LocateAgents();
                return hiderDatas;
            }
        }
        public int NumHidersAlive
        {
            get
            {
                if (hiders == null) LocateAgents();
                // Example: with Calvin dead and the other two alive, this returns 2.
                return hiders.Count(h => !h.isDead);
            }
        }

        private List<GALVOTIAAgentController> hiders;
        private List<HiderData> hiderDatas;
        private MovementDetector movementDetector;

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            movementDetector = a.GetModuleOfType<MovementDetector>();
        }

        public override int GetPriority() => 1;

        void LocateAgents()
        {
            // Both lists are rebuilt together, so hiders and hiderDatas stay index-aligned with
            // hiderNames.
            hiders = new List<GALVOTIAAgentController>();
            hiderDatas = new List<HiderData>();
            foreach (string hider in hiderNames)
            {
                var hiderAgent = this.Agent.roomController.Helper.GetAgentByName(hider);
                hiders.Add(hiderAgent);

                var hData = new HiderData();
                hData.InitializeHiderData(hiderAgent);
                hiderDatas.Add(hData);
            }
        }

        public override void HandleObservation(ObsData obsData)
        {
            if (hiders == null)
            {
                LocateAgents();
            }

            foreach (var hData in hiderDatas)
            {
                hData.UpdateHiderData(this.Agent);
            }
        }
        public override void AddObservation(VectorSensor sensor)
        {
            // - alive states of others.
            foreach (GALVOTIAAgentController hider in hiders)
            {
                // is dead
                sensor.AddObservation(hider.isDead);

            }

            // With no loudest agent the direction stays Vector3.zero and the distance 0.
            var loudestAgent = movementDetector.GetLoudestAgent();
            Vector3 directionToLoudestAgent = Vector3.zero;
            float distanceToLoudestAgent = 0f;
            if (loudestAgent != null)
            {
                Transform aT = this.Agent.Rig.transform;
                Transform sT = loudestAgent.Rig.transform;

                // The direction is in the seeker's local space and normalized; the distance uses
                // the same clamp as the hider data.
                directionToLoudestAgent = aT.InverseTransformPoint(sT.position).normalized;
                distanceToLoudestAgent = Mathf.Clamp(Vector3.Distance(aT.position, sT.position), 0f, GALVOTIA.Video.V009.SoccerHandler.ObservationClampDistance);

            }
            // Both values are written even with no loudest agent, so this part of the vector
            // always has four floats.
            sensor.AddObservation(directionToLoudestAgent);
            sensor.AddObservation(distanceToLoudestAgent);

        }

        public string GetObservationsAsString()
        {
            string observationsAsString = "";
            observationsAsString += "Hider Observations \n" + "\n";

            return observationsAsString;
        }

        /// <summary>
        /// Per-hider distance record; on the first update HiderDistancePrevious becomes 0, the
        /// default of the unset distance.
        /// </summary>
        public class HiderData
        {
            public GALVOTIAAgentController Hider { get; private set; }
            public float HiderDistance { get; private set; }
            public float HiderDistancePrevious { get; private set; }

            public void InitializeHiderData(GALVOTIAAgentController hiderToInitialize)
            {
                Hider = hiderToInitialize;
            }


            public void UpdateHiderData(GALVOTIAAgentController a)
            {
                Transform aT = a.Rig.transform;
                Transform HT = Hider.Rig.transform;

                // The old distance is saved first, so it holds the previous step's value after the
                // update.
                HiderDistancePrevious = HiderDistance;
                HiderDistance = Mathf.Clamp(Vector3.Distance(aT.position, HT.position), 0f, GALVOTIA.Video.V009.SoccerHandler.ObservationClampDistance);
            }
        }
    }
}
