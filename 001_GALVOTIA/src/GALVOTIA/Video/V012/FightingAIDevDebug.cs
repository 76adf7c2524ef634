/*
 * Keeps a single debug controller that resolves the fighting room, finds the debug panels among
 * its children, and each frame hands every panel the selected agent index together with that
 * panel's show toggle. Awake registers the first instance as Instance and runs SetUp, and any
 * later copy destroys its own GameObject. The panels read the room, its Albert and Kai lists and
 * the agent counts back through the static Instance, so SetUp must run before any panel is
 * updated. agentIndex only grows here, and each panel wraps it into the combined agent list.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Unity.MLAgents;

namespace GALVOTIA.Video.V012
{
    public class FightingAIDevDebug : MonoBehaviour
    {
        public static FightingAIDevDebug Instance;

        private void Awake()
        {
            // Unity's object test is false for a destroyed instance as well as for null, so a
            // replacement can register once the old one is gone.
            if (!Instance)
            {
                Instance = this;
                SetUp();
            }
            else
                Destroy(gameObject);
        }

        #region Debug Variables
        [Header("Debug Variables")]
        [SerializeField]
        public RoomController roomController;
        [HideInInspector]
        public FightingRoomController specificRoomController;
        #endregion

        #region Variables For Debug
        [Header("Variables For Debug")]
        private Button nextAgentButton;

        [SerializeField]
        public int agentIndex = 0;

        private FightingActionDebug actionsDebug;
        private FightingObservationDebug observationDebug;
        private FightingCustomDataDebug customDataDebug;
        private FightingRewardDebug rewardDebug;
        private FightingOnDrawGizmosDebug onDrawGizmosDebug;
        #endregion

        #region Varibles For Testing Behavior Mismatch
        [Header("Varibles For Testing Behavior Mismatch")]
        [SerializeField]
        private int targetFrameRate = 60;
        [SerializeField]
        private float timeScale = 1.0f;
        private float startTimer = 0.5f;
        [SerializeField]
        private bool showNextAgentButton = true;
        [SerializeField]
        private bool showActionDebug = true;
        [SerializeField]
        private bool showObservationDebug = true;
        [SerializeField]
        private bool showCustomDataDebug = true;
        [SerializeField]
        private bool showRewardsDebug = true;
        [SerializeField]
        private bool showOnDrawGizmosDebug = true;
        #endregion

        /// <summary>
        /// Wraps the text in TextMeshPro rich-text bold and uppercase tags and ends it with a
        /// newline, so callers can append body lines straight after it.
        /// </summary>
        public static string AddSectionTitle(string text)
        {
            return $"<b><uppercase>{text}</uppercase></b>\n";
        }
        /// <summary>
        /// Both counts go through Instance.specificRoomController, so they need a resolved room;
        /// Update checks for one before any panel calls them.
        /// </summary>
        public static int NumAlberts()
        {
            return Instance.specificRoomController.alberts.Count;
        }
        public static int NumKais()
        {
            return Instance.specificRoomController.kais.Count;
        }
        #region Button Callbacks
        public void ClickedNextAgentButton()
        {
            agentIndex++;
        }
        #endregion

        /// <summary>
        /// get needed component reference(s)
        /// </summary>
        private void SetUp()
        {
            specificRoomController = roomController as FightingRoomController;

            // A recording session replaces the inspector room with the room manager's current
            // recording room, which is again null if that room is not a fighting room.
            if (SessionType.IsRecording)
            {
                specificRoomController = RoomManager.Instance.CurrentRecordingRoom as FightingRoomController;
            }

            // Any panel that is not found stays null, and Update skips it.
            nextAgentButton = GetComponentInChildren<Button>();

            actionsDebug = GetComponentInChildren<FightingActionDebug>();
            observationDebug = GetComponentInChildren<FightingObservationDebug>();
            customDataDebug = GetComponentInChildren<FightingCustomDataDebug>();
            rewardDebug = GetComponentInChildren<FightingRewardDebug>();

            onDrawGizmosDebug = GetComponentInChildren<FightingOnDrawGizmosDebug>();
        }

        private void Update()
        {
            _ = RewardManager.Instance.BypassRewardsForDebug;

            // The panels show the agent at agentIndex once the room has its teams (the panels
            // divide by the agent count), each as its toggle says.
            if (!specificRoomController || NumAlberts() + NumKais() == 0)
                return;

            // Each present panel is called even when its toggle is off, so that it can clear its
            // text or stop drawing gizmos.
            if (actionsDebug) actionsDebug.UpdateDebugText(agentIndex, showActionDebug);
            if (observationDebug) observationDebug.UpdateDebugText(agentIndex, showObservationDebug);
            if (customDataDebug) customDataDebug.UpdateDebugText(agentIndex, showCustomDataDebug);
            if (rewardDebug) rewardDebug.UpdateDebugText(agentIndex, showRewardsDebug);
            if (onDrawGizmosDebug) onDrawGizmosDebug.UpdateDebugText(agentIndex, showOnDrawGizmosDebug);
        }
    }
}
