/*
 * Lets number keys 1 to 3 choose which of three assigned Cinemachine virtual cameras is live, by
 * raising its priority above the others; unassigned slots are ignored.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GALVOTIA.Games.AgentSimulator
{
    public class AgentSimulatorKeyboardListener : MonoBehaviour
    {
        [Header("Cinemachine Cameras")]
        public CinemachineVirtualCamera camera1;
        public CinemachineVirtualCamera camera2;
        public CinemachineVirtualCamera camera3;

        private CinemachineBrain cinemachineBrain;

        void Start()
        {
            cinemachineBrain = FindObjectOfType<CinemachineBrain>();
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1) && camera1 != null)
                SwitchToCamera(camera1);
            if (Input.GetKeyDown(KeyCode.Alpha2) && camera2 != null)
                SwitchToCamera(camera2);
            if (Input.GetKeyDown(KeyCode.Alpha3) && camera3 != null)
                SwitchToCamera(camera3);
        }

        /// <summary>
        /// The brain shows the highest-priority live camera, so 10 against 1 makes the target win;
        /// pressing the current camera's key just reapplies the same values.
        /// </summary>
        private void SwitchToCamera(CinemachineVirtualCamera targetCamera)
        {
            targetCamera.Priority = 10;
            
            if (camera1 != null && camera1 != targetCamera)
                camera1.Priority = 1;
            if (camera2 != null && camera2 != targetCamera)
                camera2.Priority = 1;
            if (camera3 != null && camera3 != targetCamera)
                camera3.Priority = 1;
        }
    }
}
