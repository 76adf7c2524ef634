/*
 * Drives an on-screen debug overlay for a soccer room. On Awake it finds the observation,
 * custom-data and reward text panels among its children and hands each of them the same
 * SoccerRoom. Every frame after a short start delay, it asks all three panels to redraw for the
 * agent chosen by agentIndex. While a recording session is active, the room comes from the current
 * recording room instead of the serialized roomController. ClickedNextAgentButton advances
 * agentIndex, and each panel wraps that index by modulo over the room's agents.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace GALVOTIA.Video.V009
{
    public class AIDevDebug : MonoBehaviour
    {
        [Header("Debug Variables")]
        [SerializeField]
        public RoomController roomController;
        
        [Header("Variables For Debug")]
        private Button nextAgentButton;
        
        [SerializeField]
        public int agentIndex = 0;

        private SoccerObservationDebug soccerObservationDebug;
        private SoccerCustomDataDebug soccerCustomDataDebug;
        private SoccerRewardDebug soccerRewardDebug;

        /// <summary>
        /// Wraps a heading in bold and uppercase rich-text tags and ends it with a newline, so
        /// panels can join sections directly; "Mean Rewards" becomes
        /// "&lt;b&gt;&lt;uppercase&gt;Mean Rewards&lt;/uppercase&gt;&lt;/b&gt;\n".
        /// </summary>
        public static string AddSectionTitle(string text) => "<b><uppercase>" + text + "</uppercase></b>\n";

        /// <summary>
        /// The index only grows and is never wrapped here; the panels take it modulo their agent
        /// count. For example, 5 with 2 Alberts and 2 Kais shows Albert 1.
        /// </summary>
        public void ClickedNextAgentButton() {
            agentIndex++;
        }

        private void SetRoomController() {
        
            // The cast yields null when the serialized controller is not a SoccerRoom, and in
            // recording sessions the next step replaces it anyway.
            SoccerRoom soccerRoom = this.roomController as SoccerRoom;
            if (SessionType.IsRecording) {
                soccerRoom = RoomManager.Instance.CurrentRecordingRoom as SoccerRoom;
            }
            // All three panels receive one shared room reference, so they describe the same match.
            this.soccerObservationDebug = GetComponentInChildren<SoccerObservationDebug>();
            this.soccerObservationDebug.soccerRoom = soccerRoom;
            this.soccerCustomDataDebug = GetComponentInChildren<SoccerCustomDataDebug>();
            this.soccerCustomDataDebug.soccerRoom = soccerRoom;
            this.soccerRewardDebug = GetComponentInChildren<SoccerRewardDebug>();
            this.soccerRewardDebug.soccerRoom = soccerRoom;
        }
        
        private void Awake()
        {
            SetRoomController();
            this.nextAgentButton = GetComponentInChildren<Button>();
        }
        
        private void Update() {

            var bypassDebugReward = RewardManager.Instance.BypassRewardsForDebug;

            // The panels wait startTimer seconds, so the room has paired its agents first.
            if (startTimer > 0) {
                startTimer -= Time.deltaTime;
                return;
            }
            // All three panels get the same index and rebuild their text each frame once the delay
            // has run out.
            soccerObservationDebug.UpdateDebugText(agentIndex, showObservationDebug);
            soccerCustomDataDebug.UpdateDebugText(agentIndex, showCustomDataDebug);
            soccerRewardDebug.UpdateDebugText(agentIndex, showRewardsDebug);
        }

        ////////////////////////////////////////
        // Used to Debug Behaviour differences//
        ////////////////////////////////////////
        [Header("Varibles For Testing Behavior Mismatch")]
        [SerializeField]
        private int targetFrameRate = 60;
        [SerializeField]
        private float timeScale = 1f;
        /// <summary>
        /// Not serialized, so it always starts at half a second; Update counts it down by frame
        /// time.
        /// </summary>
        private float startTimer = 0.5f;
        [SerializeField]
        private bool showNextAgentButton = true;
        [SerializeField]
        private bool showObservationDebug = true;
        [SerializeField]
        private bool showCustomDataDebug = true;
        [SerializeField]
        private bool showRewardsDebug = true;
    }
}
