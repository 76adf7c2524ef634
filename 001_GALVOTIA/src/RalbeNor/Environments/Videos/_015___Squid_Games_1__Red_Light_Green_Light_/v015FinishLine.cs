/*
 * Counts living agents who cross a finish-line trigger in a red-light-green-light room. The agent
 * is resolved from the limb that touches the trigger. While the room is recording, each distinct
 * agent is counted once, reported to the room controller and shown as "n / 8", and the first
 * arrival slides the counter panel to its final height. The eighth counted agent flags the camera
 * as game over, stops the doll's scan and ends the room immediately. When not recording, every
 * entry is reported and nothing is counted.
 */
using System.Collections.Generic;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene.Helpers;
using DG.Tweening;
using UnityEngine;
using TMPro;
using GALVOTIA.Video.V015;
using GALVOTIA.Scene;
namespace RalbeNor.Environments.Videos._015___Squid_Games_1__Red_Light_Green_Light_
{
    public class v015FinishLine : MonoBehaviour
    {
        [SerializeField] private v015RoomController controller;
        /// <summary>
        /// Several limbs of one agent can enter the trigger, so this set ensures each agent adds to
        /// the count only once.
        /// </summary>
        private HashSet<GALVOTIAAgentController> countedAgents = new HashSet<GALVOTIAAgentController>();
        private int agentsPastLine = 0;
        private const int maxAgentsPastLine = 8;
        [SerializeField] private GameObject counterObj;
        [SerializeField] private Vector3 counterObjFinalPos;
        [SerializeField] private float counterObjFinalMoveTime;
        [SerializeField] private TMP_Text wonAgentsText;
        [SerializeField] private DollController doll;
        [SerializeField] private SimpleCameraFollow cam;

        private void Awake()
        {
            UpdateUI();
        }
        private void OnTriggerEnter(Collider other)
        {
            HumanoidLimb limb = other.GetComponentInParent<HumanoidLimb>();
            if (limb == null) return;

            GALVOTIAAgentController agent = limb.Rig.Agent;
            if (agent == null) return;
            if (agent.isDead) return;
            if (RoomManager.Instance.IsRecording)
            {
                if (agentsPastLine == 0)
                {
                    // Keeps the panel's current x and animates only y to counterObjFinalPos.y; the
                    // z value is ignored.
                    counterObj.GetComponent<RectTransform>().DOAnchorPos(new Vector2(counterObj.GetComponent<RectTransform>().anchoredPosition.x, counterObjFinalPos.y), counterObjFinalMoveTime).SetEase(Ease.InOutCubic);
                    wonAgentsText.enabled = false;
                }
            }
            if (RoomManager.Instance.IsRecording)
                {
                    // HashSet.Add returns false for an agent already counted.
                    if (countedAgents.Add(agent))
                    {
                        agentsPastLine++;
                        controller.AgentReachFinishLine(agent);
                        Debug.Log($"Agent {agent.AgentName} reached finish line");
                        UpdateUI();
                    }
                    // For example, the eighth distinct agent raises agentsPastLine to 8 and ends
                    // the room.
                    if (agentsPastLine >= maxAgentsPastLine)
                    {
                        cam.gameOver = true;
                        doll.StopDollScan();
                        controller.Helper.EndRoom(RoomControllerHelper.EndType.Immediately);
                        return;
                    }
                }
                else
                {
                    // Nothing is deduplicated here, so each limb that enters reports the agent
                    // again.
                    controller.AgentReachFinishLine(agent);
                    Debug.Log($"Agent {agent.AgentName} reached finish line");
                }


        }
        private void UpdateUI()
        {
            if (wonAgentsText != null)
            {
                wonAgentsText.text = $"{agentsPastLine} / {maxAgentsPastLine}";
            }
            // Turns the label back on after it was hidden on the first arrival.
            if (wonAgentsText != null && !wonAgentsText.enabled)
            {
                wonAgentsText.enabled = true;
            }
        }
    }
}
