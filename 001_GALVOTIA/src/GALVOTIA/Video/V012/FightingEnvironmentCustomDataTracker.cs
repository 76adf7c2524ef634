/*
 * SetUp stores ML-Agents' StatsRecorder and calls ResetCustomData, which does no work. The send
 * method records nothing, and the string accessor returns an empty string.
 */
using Unity.MLAgents;
using UnityEngine;

namespace GALVOTIA.Video.V012 {
    public class FightingEnvironmentCustomDataTracker {
        private StatsRecorder statsRecorder;

        public void SetUp() {
            statsRecorder = Academy.Instance.StatsRecorder;
            ResetCustomData();
        }

        public void ResetCustomData() {
          
        }

        public void SendCustomDataToTensorboard() {
            
        }

       
        public string GetCustomDataAsString() {
            string str = "";
               
            return str;
        }
    }
}
