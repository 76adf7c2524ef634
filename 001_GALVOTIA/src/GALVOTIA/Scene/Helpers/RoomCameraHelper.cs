/*
 * Switches a room's start and end camera containers on and off and can temporarily raise the
 * priority of the start cameras. EnableStartCameras launches a MEC coroutine that adds the boost,
 * waits five seconds and writes back the saved priorities. The helper also points a virtual camera
 * at a target group built from agents, and reports an Odin validation error when a room holds more
 * than one such helper.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GALVOTIA.Scene.Helpers
{
    public class RoomCameraHelper : MonoBehaviour, ISelfValidator
    {
        [SerializeField] private GameObject roomStartCameraContainer;
        [SerializeField] private GameObject roomEndCameraContainer;
        
        /// <summary>
        /// Private and not serialized, so every boost lasts five seconds.
        /// </summary>
        private float boostLengthInSec = 5f;

        /// <summary>
        /// True while a boost runs, so a second boost does not take the boosted priorities as the
        /// ones to restore.
        /// </summary>
        private bool isBoosting;

        /// <summary>
        /// Enables or disables the room default start camera.
        /// </summary>
        public void EnableStartCameras(bool status = true, bool shouldBoostPriority = false, int boostAmount = 20)
        {
            roomStartCameraContainer.SetActive(status);
            
            // The container is switched either way; a boost request while one is running is
            // dropped, not queued or extended.
            if (shouldBoostPriority && !isBoosting)
            {
                var cams = roomStartCameraContainer.GetComponentsInChildren<CinemachineVirtualCamera>();
                Timing.RunCoroutine(_BoostPriority(cams, boostAmount));
            }
        }
        
        private IEnumerator<float> _BoostPriority(CinemachineVirtualCamera[] cameras, int amount)
        {
            List<int> initialPriorities = new List<int>();
            isBoosting = true;
            
            for (int i = 0; i < cameras.Length; i++)
            {
                // Saves each priority by index before raising it; e.g. priority 10 with amount 20
                // becomes 30 and returns to 10 after the wait.
                initialPriorities.Insert(i, cameras[i].Priority);
                cameras[i].Priority += amount;
            }
            
            yield return Timing.WaitForSeconds(boostLengthInSec);
            
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].Priority = initialPriorities[i];
            }
            isBoosting = false;
        }

        /// <summary>
        /// Disables all cameras related to this helper.
        /// </summary>
        public void DisableAllCameras()
        {
            roomStartCameraContainer.SetActive(false);
            if (roomEndCameraContainer)
            {
                roomEndCameraContainer.SetActive(false);
            }
        }
        
        /// <summary>
        /// Enables or disables the room default end camera.
        /// </summary>
        public void EnableEndCameras(bool status = true)
        {
            roomEndCameraContainer.SetActive(status);
        }
        
        /// <summary>
        /// Sets a virtual camera to follow a provided target group.
        /// </summary>
        public void SetVcamToFollowAgentTargetGroup(CinemachineVirtualCamera vcam,
            CinemachineTargetGroup cinemachineTargetGroup, GALVOTIAAgentController[] agents)
        {
            List<CinemachineTargetGroup.Target> targets = new List<CinemachineTargetGroup.Target>();
            foreach (var agent in agents)
            {
                // Every agent gets weight 1 and radius 1, so the group framing treats them alike.
                targets.Add(new CinemachineTargetGroup.Target
                {
                    target = agent.transform,
                    weight = 1f,
                    radius = 1f
                });
            }
            
            // Replaces the whole target list, so agents from an earlier call are dropped.
            cinemachineTargetGroup.m_Targets = targets.ToArray();
            vcam.Follow = cinemachineTargetGroup.Transform;
        }

        public void Validate(SelfValidationResult result)
        {
            // Counts helpers across the whole hierarchy under the parent RoomController, not only
            // among siblings.
            if (GetComponentInParent<RoomController>().GetComponentsInChildren<RoomCameraHelper>().Length > 1)
            {
                result.AddError("There should only be at most 1 RoomControllerCameraHelper per room!");
            }
        }
    }
}
