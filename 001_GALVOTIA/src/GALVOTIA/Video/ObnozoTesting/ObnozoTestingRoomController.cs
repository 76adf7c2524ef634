/*
 * Sets up the pressure-plate room from training environment parameters and, when the plate is
 * pressed, flags every agent's handler for a reward and resets the attempt; its reset restores the
 * plate. Start places the plate and shows the debug input before running the base room start.
 */
using GALVOTIA.Scene;
using GALVOTIA.TrainingServer;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace GALVOTIA.Video.ObnozoTesting
{
    public class ObnozoTestingRoomController : RoomController, IResettable
    {
        public Camera mainCam;
        public TestingDebug debugScreenTest;
        public GameObject pressurePlate;
        
        private HumanoidPP ppScript;
        private string debugInput;
        private string pressurePlateSide;
        
        protected override void Start()
        {
            debugInput = TrainingParams.GetEnvironmentParameter("--debug_input");

            if (string.IsNullOrEmpty(debugInput))
            {
                debugInput = "dafaultdebuginput";
            }
            
            // Left gives local x = -3.5, right gives 3.5, both at height 1.5; any other value
            // leaves the plate where the scene put it.
            pressurePlateSide = TrainingParams.GetEnvironmentParameter("--pressure_plate_side");
            if(string.IsNullOrEmpty(pressurePlateSide))
            {
                pressurePlateSide = "right";
            }
            Debug.Log("PRESSURE PLATE: " + pressurePlateSide);
            
            debugScreenTest.UpdateDebugText(debugInput);

            if (pressurePlateSide == "left")
            {
                pressurePlate.transform.localPosition = new Vector3(-3.5f, 1.5f, 0f);
            }
            else if (pressurePlateSide == "right")
            {
                pressurePlate.transform.localPosition = new Vector3(3.5f, 1.5f, 0f);
            }
            
            ppScript = pressurePlate.GetComponent<HumanoidPP>();
            base.Start();
        }

        public void HitButton()
        {
            // give agents reward
            foreach (var agent in Agents)
            {
                var agentHandler = agent.GetHandlerOfType<ObnozoTestingHandler>();
                agentHandler.HitButton();
            }

            // Flags are set before the reset so the reward module can pay the press at attempt
            // end.
            Helper.ResetAttempt(false);
        }

        public void OnReset()
        {
            ppScript.ResetButton();
        }
    }
}
