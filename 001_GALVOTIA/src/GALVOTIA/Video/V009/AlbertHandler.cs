/*
 * Gives an Albert agent per-step knowledge of every Albert and Kai in its soccer room, ordered by
 * distance. On the first HandleObservation, the room helper is queried for agents named Albert and
 * Kai, and one AgentData tracker is built for each. Every later call refreshes each tracker's
 * direction, clamped distance and facing relative to this agent's rig, then re-sorts the trackers
 * nearest-first. AddObservation and GetObservationsAsString walk those sorted arrays, skipping
 * Albert index 0, where this agent sorts at distance zero from itself. HandleObservation must run
 * first, because the other two return early while the arrays are null.
 */
using System.Linq;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class AlbertHandler : AgentHandler
    {
        [SerializeField]
        private string Version = "V009";
        
        /// <summary>
        /// Fetched in Initialize; HandleObservation does nothing until this handler's soccerRoom is
        /// set.
        /// </summary>
        private SoccerHandler soccerHandler;
        /// <summary>
        /// Built once from the room helper and reused; ClosestAlbertData holds the same objects in
        /// a fresh nearest-first order after each observation.
        /// </summary>
        public AgentData[] AllAlbertData;
        public AgentData[] ClosestAlbertData;
        public AgentData[] AllKaiData;
        public AgentData[] ClosestKaiData;

        // Lower runs first
        public override int GetPriority() => 1;

        /// <summary>
        /// The sibling SoccerHandler is looked up once here and kept for the room check in
        /// HandleObservation.
        /// </summary>
        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            
            soccerHandler = a.GetHandlerOfType<SoccerHandler>();
        }
        
        /// <summary>
        /// Tracks one other agent as seen from an observer. The observed agent is fixed at
        /// creation, while the observer is passed to each update, so KaiHandler reuses this type
        /// unchanged.
        /// </summary>
        public class AgentData
        {
            /// <summary>
            /// Capped at SoccerHandler.ObservationClampDistance, so all agents beyond the cap tie,
            /// and the stable OrderBy keeps them in array order.
            /// </summary>
            public float OtherAgentDistance { get; private set; }
            private GALVOTIAAgentController otherAgent;
            private SoccerRoom soccerRoom;

            private Vector3 OtherAgentDirection { set; get; }
            private Vector3 OtherAgentForwardVector { set; get; }

            public void InitializeOtherAgentData(GALVOTIAAgentController agentToInitialize) {
                otherAgent = agentToInitialize;
                // Taken from the observed agent's controller; if that is not a SoccerRoom,
                // UpdateOtherAgentData falls back to the observer's room.
                soccerRoom = otherAgent.roomController as SoccerRoom;
            }

            public void UpdateOtherAgentData(GALVOTIAAgentController thisAgent) {
                // The room is resolved lazily from the observer; while neither controller is a
                // SoccerRoom, the warning repeats on every update and no values change.
                if (soccerRoom == null) {
                    soccerRoom = thisAgent.roomController as SoccerRoom;
                    if (soccerRoom == null) {
                    Debug.LogWarning("You're using the Soccer handler on an agent that isn't in a soccer room!");
                        return;
                    }
                }
                
                // Direction uses InverseTransformPoint and facing uses InverseTransformVector, so
                // both are in this rig's local frame however the agent turns, and an agent at its
                // own position gets a zero direction. Distance is measured in world space and
                // clamped: with a cap of 20, a gap of 30 reads 20.
                var thisRigTransform = thisAgent.Rig.transform;
                var otherRigTransform = otherAgent.Rig.transform;
                
                // Set Direction
                OtherAgentDirection = thisRigTransform.InverseTransformPoint(otherRigTransform.position).normalized;

                // Set Distance
                OtherAgentDistance = Mathf.Clamp(Vector3.Distance(thisRigTransform.position, otherRigTransform.position), 0, SoccerHandler.ObservationClampDistance);

                // Set forward
                OtherAgentForwardVector = thisRigTransform.InverseTransformVector(otherRigTransform.forward).normalized;
            }
            
            public void AddObservation(VectorSensor sensor) {
                if (soccerRoom == null) {
                    Debug.LogWarning("You're using the Albert soccer handler on an agent that isn't in a soccer room!");
                    return;
                }
            }
        
            public string GetObservationsAsString() {
                if (soccerRoom == null) {
                    Debug.LogWarning("You're using the Albert soccer handler on an agent that isn't in a soccer room!");
                    return "";
                }

                return "";
            }
        }

        /// <summary>
        /// Replaces AllAlbertData with one new tracker per agent the helper returns under the name
        /// Albert. An empty result gives a zero-length array, which is non-null, so
        /// HandleObservation will not search again.
        /// </summary>
        public void FindAlberts() {            
            var alberts = Agent.roomController.Helper.GetAgentsByName("Albert", true);
            var agentCount = alberts.Count;
            
            AllAlbertData = new AgentData[agentCount];

            var index = 0;
            foreach (var agentController in alberts) {
                AllAlbertData[index] = new AgentData();
                AllAlbertData[index].InitializeOtherAgentData(agentController);
                index++;
            }
        }

        /// <summary>
        /// Same as FindAlberts, but for agents named Kai, filling AllKaiData.
        /// </summary>
        public void FindKais() {            
            var kais = Agent.roomController.Helper.GetAgentsByName("Kai", true);
            var agentCount = kais.Count;
            
            AllKaiData = new AgentData[agentCount];

            var index = 0;
            foreach (var agentController in kais) {
                AllKaiData[index] = new AgentData();
                AllKaiData[index].InitializeOtherAgentData(agentController);
                index++;
            }
        }

        /// <summary>
        /// The room is rechecked on every call, so nothing is found or sorted until SoccerHandler
        /// has its room.
        /// </summary>
        public override void HandleObservation(ObsData obsData)
        {
            if (soccerHandler.soccerRoom == null)
                return;

            // Find Albert Data //
            if (AllAlbertData == null) {
                FindAlberts();
            }
            if (AllAlbertData == null) return;

            // Update Current Data
            foreach (var albert in AllAlbertData) {
                // Every tracker is refreshed before sorting because OrderBy ranks by the distance
                // just computed; Alberts at 0, 7 and 3 come out as 0, 3, 7, and the zero entry is
                // this agent.
                albert.UpdateOtherAgentData(Agent);
            }
            
            // Update closest albert data
            ClosestAlbertData = AllAlbertData.OrderBy(obj => obj.OtherAgentDistance).ToArray();
            //////////////////////////

            
            // Find Kai Data //
            if (AllKaiData == null) {
                FindKais();
            }
            if (AllKaiData == null) return;

            // Update Current Data
            foreach (var kai in AllKaiData) {
                kai.UpdateOtherAgentData(Agent);
            }
            
            // Update closest Kai data
            ClosestKaiData = AllKaiData.OrderBy(obj => obj.OtherAgentDistance).ToArray();
            ///////////////////////
        }

        /// <summary>
        /// Reads only what the last HandleObservation sorted; the Albert checks return before the
        /// Kai section, so Kai values are never added without Albert values.
        /// </summary>
        public override void AddObservation(VectorSensor sensor) {
            if (AllAlbertData == null) {
                return;
            }
            if (ClosestAlbertData == null) {
                return;
            }
            
            // Observation, Starting from 1 since we don't need to include the Albert themselves
            for (int i = 1; i < ClosestAlbertData.Length; i++) {
                // With a single Albert, which is this agent, the loop adds nothing.
                ClosestAlbertData[i].AddObservation(sensor);
            }

            if (AllKaiData == null) {
                return;
            }
            if (ClosestKaiData == null) {
                return;
            }
            
            // Observation, Starting from 0 since the Albert isn't among the Kais
            for (int i = 0; i < ClosestKaiData.Length; i++) {
                ClosestKaiData[i].AddObservation(sensor);
            }
        }
        
        /// <summary>
        /// Builds rich text in the same order and with the same indexing as AddObservation, so
        /// Albert labels start at 1 and Kai labels at 0; each body comes from
        /// AgentData.GetObservationsAsString.
        /// </summary>
        public string GetObservationsAsString() {
            var s = "";
            
            if (ClosestAlbertData == null) {
                return s;
            }

            // Observation, Starting from 1 since we don't need to include the Albert themselves
            for (int i = 1; i < ClosestAlbertData.Length; i++) {
                // The label uses the sorted position, so "Albert 1" means the nearest other Albert
                // at the last observation, not a fixed agent.
                s += $"<b>Albert {i} Observations</b>\n";
                s += ClosestAlbertData[i].GetObservationsAsString();
                s += $"\n";
            }

            if (ClosestKaiData == null) {
                return s;
            }

            // Observation, Starting from 0 since the Albert isn't among the Kais
            for (int i = 0; i < ClosestKaiData.Length; i++) {
                s += $"<b>Kai {i} Observations</b>\n";
                s += ClosestKaiData[i].GetObservationsAsString();
                s += $"\n";
            }
            
            return s;
        }
    }
}
