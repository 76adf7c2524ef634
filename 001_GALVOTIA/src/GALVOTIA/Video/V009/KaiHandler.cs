/*
 * Mirrors the Albert observer for Kai agents, reusing AlbertHandler.AgentData trackers for every
 * Albert and Kai in the room. The trackers are built on the first HandleObservation, refreshed and
 * sorted nearest-first on each later call, and then fed to the sensor and the debug text. Only the
 * skipped entry differs: all Alberts are observed, and the Kai list starts at index 1 because this
 * agent sorts first there at distance zero. HandleObservation must run before AddObservation or
 * GetObservationsAsString produce anything.
 */
using System.Linq;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class KaiHandler : AgentHandler
    {
        [SerializeField]
        private string Version = "V009";
        
        /// <summary>
        /// Set in Initialize; its soccerRoom gates HandleObservation.
        /// </summary>
        private SoccerHandler soccerHandler;
        /// <summary>
        /// The trackers persist across steps; only the Closest arrays are rebuilt on each
        /// observation.
        /// </summary>
        public AlbertHandler.AgentData[] AllAlbertData;
        public AlbertHandler.AgentData[] ClosestAlbertData;
        public AlbertHandler.AgentData[] AllKaiData;
        public AlbertHandler.AgentData[] ClosestKaiData;

        // Lower runs first
        public override int GetPriority() => 1;

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            
            soccerHandler = a.GetHandlerOfType<SoccerHandler>();
        }
        
        /// <summary>
        /// Replaces any previous array with one tracker per Albert the helper returns. An empty
        /// result gives a zero-length array that HandleObservation will not rebuild.
        /// </summary>
        public void FindAlberts() {            
            var alberts = Agent.roomController.Helper.GetAgentsByName("Albert", true);
            var agentCount = alberts.Count;
            
            AllAlbertData = new AlbertHandler.AgentData[agentCount];

            var index = 0;
            foreach (var agentController in alberts) {
                AllAlbertData[index] = new AlbertHandler.AgentData();
                AllAlbertData[index].InitializeOtherAgentData(agentController);
                index++;
            }
        }

        /// <summary>
        /// Same as FindAlberts, but for Kais; this agent is among them and later sorts first.
        /// </summary>
        public void FindKais() {            
            var kais = Agent.roomController.Helper.GetAgentsByName("Kai", true);
            var agentCount = kais.Count;
            
            AllKaiData = new AlbertHandler.AgentData[agentCount];

            var index = 0;
            foreach (var agentController in kais) {
                AllKaiData[index] = new AlbertHandler.AgentData();
                AllKaiData[index].InitializeOtherAgentData(agentController);
                index++;
            }
        }

        /// <summary>
        /// Albert data is found, refreshed and sorted before Kai data, each once per call.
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
                // Updating before sorting matters because OrderBy ranks by the distance just
                // written. It is stable, so agents tied at the clamp distance keep their array
                // order.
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
        /// Depends on HandleObservation having run, and returns before the Kai section if the
        /// Albert arrays are missing.
        /// </summary>
        public override void AddObservation(VectorSensor sensor) {
            if (AllAlbertData == null) {
                return;
            }
            if (ClosestAlbertData == null) {
                return;
            }
            
            // Observation, Starting from 0 since the Kai isn't among the Alberts
            for (int i = 0; i < ClosestAlbertData.Length; i++) {
                ClosestAlbertData[i].AddObservation(sensor);
            }

            if (AllKaiData == null) {
                return;
            }
            if (ClosestKaiData == null) {
                return;
            }
            
            // Observation, Starting from 1 since we don't need to include the Kai themselves
            for (int i = 1; i < ClosestKaiData.Length; i++) {
                // With only this Kai in the room, the loop adds nothing.
                ClosestKaiData[i].AddObservation(sensor);
            }
        }
        
        /// <summary>
        /// Labels follow sorted position, so "Albert 0" is the nearest Albert and "Kai 1" the
        /// nearest other Kai at the last observation.
        /// </summary>
        public string GetObservationsAsString() {
            var s = "";

            if (ClosestAlbertData == null) {
                return s;
            }
            
            // Observation, Starting from 0 since the Kai isn't among the Alberts
            for (int i = 0; i < ClosestAlbertData.Length; i++) {
                s += $"<b>Albert {i} Observations</b>\n";
                s += ClosestAlbertData[i].GetObservationsAsString();
                s += $"\n";
            }

            
            if (ClosestKaiData == null) {
                return s;
            }

            // Observation, Starting from 1 since we don't need to include the Kai themselves
            for (int i = 1; i < ClosestKaiData.Length; i++) {
                s += $"<b>Kai {i} Observations</b>\n";
                s += ClosestKaiData[i].GetObservationsAsString();
                s += $"\n";
            }
            
            return s;
        }
    }
}
