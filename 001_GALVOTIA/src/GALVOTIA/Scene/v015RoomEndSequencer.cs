/*
 * End sequence for the v015 room. It freezes the timer and the doll, pulls the camera out and
 * turns it toward the agents. If two or more agents remain, it lasers and kills the first two. It
 * then paints every agent still listed with deadMat, restores the camera's rotation and FOV, and
 * opens the floor. Waits run 1 s, 3 s, about 1 s of laser tracking, 3 s and 3 s.
 */
using System.Collections.Generic;
using GALVOTIA;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video.V015;
using DG.Tweening;
using MEC;
using UnityEngine;

namespace GALVOTIA.Scene
{
    public class v015RoomEndSequencer : RoomEndSequencer
    {
        /// <summary>
        /// Set in this class's Awake; the sequence uses it for agents, helper and timer.
        /// </summary>
        private v015RoomController controller;
        [SerializeField] private List<GameObject> finaleLasers;
        [SerializeField] private Vector3 yOffsetLaser;
        [SerializeField] private Material deadMat;
        [SerializeField] private GameObject sparklerEffect;
        [SerializeField] FloorOpener opener;
        [SerializeField] private SimpleCameraFollow simpleCameraFollow;
        [SerializeField] private DollController _dollController;
        [SerializeField] private float zoomFOV;
        /// <summary>
        /// Declaring Awake here makes Unity call this one instead of the base class's, so the
        /// inherited room field stays unset.
        /// </summary>
        private void Awake()
        {
            controller = GetComponent<v015RoomController>();
        }
        protected override IEnumerator<float> _DoEndRoom()
        {
            // The rotation is saved before any camera move so the DOTween rotation near the end
            // can return to it.
            simpleCameraFollow.startingEndRot = simpleCameraFollow.transform.rotation;
            simpleCameraFollow.gameOver = true;
            controller.Helper.PauseTimer();
            // Unity's bool conversion skips a missing or destroyed doll.
            if (_dollController)
            {
                _dollController.StopDollScan();
                _dollController.enabled = false;
            }
            
            simpleCameraFollow.MoveToMaxPosition(1f);
            yield return Timing.WaitForSeconds(1);

            // Only agents still in the list count, since finishers were removed while recording.
            simpleCameraFollow.RotateTowardCenterOfAgents(controller.Agents);
            
            yield return Timing.WaitForSeconds(3);

            // Finishers leave the list while recording, so the first two agents are lasered only
            // when two are left; indexes 0 and 1 are read directly.
            if (controller.Agents.Count > 1)
            {
                var agent0Head = controller.Agents[0].GetComponentInChildren<AgentRigHumanoid>().headObject;
                var agent1Head = controller.Agents[1].GetComponentInChildren<AgentRigHumanoid>().headObject;
                if (agent0Head == null)
                {
                    Debug.LogError("Agent0 is null!");
                }
                if (agent1Head == null)
                {
                    Debug.LogError("Agent1 is null!");
                }

                if (finaleLasers[0] == null)
                {
                    Debug.LogError("Laser0 is null!");
                }
                if (finaleLasers[1] == null)
                {
                    Debug.LogError("Laser1 is null!");
                }
                // Each sparkler is parented to a head so it follows it.
                finaleLasers[0].SetActive(true);
                finaleLasers[1].SetActive(true);
                Instantiate(sparklerEffect, agent0Head.transform);
                Instantiate(sparklerEffect, agent1Head.transform);

                // For about one second of Timing.DeltaTime the lasers are moved each frame to head
                // plus yOffsetLaser, so they track moving heads. Debug lines last 0.1 s, and a log
                // is written every tenth frame.
                float timer = 0;
                while (timer < 1)
                {
                    Debug.DrawLine(agent0Head.transform.position, agent0Head.transform.position + Vector3.up * 5, Color.red, 0.1f);
                    Debug.DrawLine(finaleLasers[0].transform.position, finaleLasers[0].transform.position + Vector3.up * 5, Color.blue, 0.1f);
                
                    finaleLasers[0].transform.position = agent0Head.transform.position + yOffsetLaser;
                    finaleLasers[1].transform.position = agent1Head.transform.position + yOffsetLaser;

                    if (Time.frameCount % 10 == 0)
                    {
                        Debug.Log($"Agent0: {agent0Head.transform.position} | Laser0: {finaleLasers[0].transform.position}");
                    }
                
                    timer += Timing.DeltaTime;
                    yield return Timing.WaitForOneFrame;
                }
                finaleLasers[0].SetActive(false);
                finaleLasers[1].SetActive(false);
            
                // Both agents are disabled before being killed.
                controller.Agents[0].DebugDisabled();
                controller.Agents[1].DebugDisabled();
                controller.Agents[0].KillAgent();
                controller.Agents[1].KillAgent();
            }
            // Every agent still in the list is painted, including the two just killed if they
            // remain listed.
            for (int i = 0; i < controller.Agents.Count; i++)
            {
                var limbs = controller.Agents[i].gameObject.GetComponentsInChildren<HumanoidLimb>();

                // The agent named "Red" also gets deadMat in head material slots 0 and 1, so its
                // head renderer needs at least two materials.
                if (controller.Agents[i].AgentName == "Red")
                {
                    var headRenderer = ((AgentRigHumanoid)controller.Agents[i].Rig).headObject.GetComponent<MeshRenderer>();
                    // Renderer.materials returns a copy of the array, so it is edited and then
                    // assigned back.
                    var headMats = headRenderer.materials;
                    headMats[0] = deadMat;
                    headMats[1] = deadMat;
                    headRenderer.materials = headMats;
                }
                foreach (var limb in limbs)
                {
                    var limbRenderer = limb.GetComponent<MeshRenderer>();
                    // For a limb with no renderer of its own, every direct child named "Limb" gets
                    // deadMat in slot 0. If no such child exists, the limb is logged and skipped.
                    if (limbRenderer == null)
                    {
                        // hard coded solution for non humanoid agents
                        foreach (Transform childTransform in limb.transform)
                        {
                            if (childTransform.name == "Limb")
                            {
                                limbRenderer = childTransform.GetComponent<MeshRenderer>();
                                var meshMat = limbRenderer.materials;
                                meshMat[0] = deadMat;
                                limbRenderer.materials = meshMat;
                            }
                        }

                        if (limbRenderer == null)
                        {
                            Debug.Log($"_no renderer on" + limb.name + " on " + controller.Agents[i].AgentName);
                            continue;
                        }
                    }else
                    {
                        // A limb with its own renderer gets deadMat in slot 0 only.
                        var meshMat = limbRenderer.materials;
                        meshMat[0] = deadMat;
                        limbRenderer.materials = meshMat;
                    }

                }
            }
            yield return Timing.WaitForSeconds(3);
            // Rotation back to the saved rotation and the FOV change to 17.5 both take 1 s, with
            // an InOutQuad ease on the rotation.
            simpleCameraFollow.transform.DORotateQuaternion(simpleCameraFollow.startingEndRot, 1).SetEase(Ease.InOutQuad);
            simpleCameraFollow.LerpCameraFOV(17.5f, 1f);
            yield return Timing.WaitForSeconds(3);
            // The floor opens only if an opener is assigned, and it is not closed again here.
            if (opener)
            {
                opener.OpenFloor();
            }
        }
    }
}
