using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Video.V015
{
    /// <summary>
    /// Singleton debug overlay of the red light, green light room: refreshes the observation and
    /// reward panels found among its children every frame for the agent at agentIndex.
    /// </summary>
    public class v015AIDevDebug : MonoBehaviour
    {
        public static v015AIDevDebug Instance;

        [Header("Debug Variables")]
        [SerializeField]
        public RoomController roomController;
        [HideInInspector]
        public v015RoomController specificRoomController;

        /// <summary>
        /// Never wrapped here; the panels take it modulo the agent count.
        /// </summary>
        [SerializeField]
        public int agentIndex = 0;

        [SerializeField]
        private bool showObservationDebug = true;
        [SerializeField]
        private bool showRewardsDebug = true;

        private v015ObservationDebug observationDebug;
        private v015RewardsDebug rewardsDebug;

        private void Awake()
        {
            // Only the first instance keeps the static slot; any later copy destroys its GameObject.
            if (!Instance)
            {
                Instance = this;
                SetUp();
            }
            else
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Wraps text in TextMeshPro rich-text tags, bold and upper case, ending with a newline.
        /// </summary>
        public static string AddSectionTitle(string text)
        {
            return $"<b><uppercase>{text}</uppercase></b>\n";
        }

        public static int NumAgents()
        {
            return Instance.specificRoomController.Agents.Count;
        }

        public void ClickedNextAgentButton()
        {
            agentIndex++;
        }

        private void SetUp()
        {
            specificRoomController = roomController as v015RoomController;

            // While recording, the recording room replaces the inspector-assigned controller.
            if (SessionType.IsRecording)
            {
                specificRoomController = RoomManager.Instance.CurrentRecordingRoom as v015RoomController;
            }

            observationDebug = GetComponentInChildren<v015ObservationDebug>();
            rewardsDebug = GetComponentInChildren<v015RewardsDebug>();
        }

        private void Update()
        {
            // Nothing to show until the room has initialised its agents.
            if (specificRoomController == null || !specificRoomController.HasInitialized || specificRoomController.Agents == null || specificRoomController.Agents.Count == 0) return;

            if (observationDebug) observationDebug.UpdateDebugText(agentIndex, showObservationDebug);
            if (rewardsDebug) rewardsDebug.UpdateDebugText(agentIndex, showRewardsDebug);
        }
    }
}
