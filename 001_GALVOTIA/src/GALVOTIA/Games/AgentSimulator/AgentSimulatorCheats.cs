/*
 * Registers named cheats that turn on mouse-driven play in the agent simulator: a left click
 * either grabs a rigidbody and drags it, or launches a prefab from the camera, and a flag makes
 * killed humanoid agents burst apart. The activation methods set shared flags, which Update and
 * the kill handlers read each time they run. Grabbing spawns a joint anchor that a coroutine
 * moves, while thrown objects are kept in a list and destroyed when an attempt ends.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Cinemachine;
using System;
using DG.Tweening;
using GALVOTIA.Scene;

namespace GALVOTIA.Games.AgentSimulator
{
    public class AgentSimulatorCheats : CheatManager
    {
        [SerializeField] private GameObject ThrowPrefab;
        [SerializeField] private GameObject ThrowDeathPrefab;
        /// <summary>
        /// Every object ThrowObject spawns, kept so OnAttemptEnd can remove them; some may already
        /// be destroyed by then.
        /// </summary>
        private List<GameObject> thrownObjects = new List<GameObject>();
        private bool isThrowing = false;
        private bool isThrowingDeadly = false;
        private bool isGrabbing;
        private bool isExplosions;
        private CinemachineBrain cinemachineBrain;

        private void Awake()
        {
            RegisterCheat("MORGAN", ActivateMorgan);
            RegisterCheat("DALEHUXLEY", ActivateHuxley);
            RegisterCheat("CANNON", ActivateThrowing);
            RegisterCheat("BIGHAND", ActivateGrabbing);
            RegisterCheat("DEBRIS", ActivateExplosions);
            RegisterCheat("QUINN", ActivateDeadlyThrowing);

            PhasePublisher.Subscribe(Phases.AttemptEnd, OnAttemptEnd);
            PhasePublisher.Subscribe(Phases.RoomStart, OnRoomStart);
        }

        private void OnRoomStart()
        {
            // Needs a RoomController on this object or a parent. The handler reads isExplosions
            // when the agent dies, not when it is attached, so toggling explosions later still
            // applies to agents already hooked.
            foreach (var agent in GetComponentInParent<RoomController>().Agents)
            {
                agent.OnAgentKilled += () =>
                {
                    var humanoid = agent.Rig as GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
                    if (isExplosions && humanoid != null)
                        humanoid.ExplodeAllLimbs();
                };
            }
        }

        private void ActivateDeadlyThrowing()
        {
            // Only chooses which prefab ThrowObject spawns; nothing is thrown unless throw mode is
            // also on.
            isThrowingDeadly = !isThrowingDeadly;
        }

        protected override void Update()
        {
            base.Update();

            // Each mode's activation clears the other flag, so a click grabs or throws but not
            // both; with neither on, clicks do nothing here.
            if (isGrabbing && Input.GetMouseButtonDown(0))
            {
                GrabObject();
            }
            if (isThrowing && Input.GetMouseButtonDown(0))
            {
                ThrowObject();
            }
        }

        private void OnAttemptEnd(RoomEventArgs args)
        {
            // Iterates a copy so the list can be cleared afterwards; the null check skips objects
            // already destroyed elsewhere, which Unity reports as null.
            foreach (var obj in new List<GameObject>(thrownObjects))
            {
                if (obj != null)
                    Destroy(obj);
            }
            thrownObjects.Clear();
        }

        private void ActivateMorgan()
        {

        }

        private void ActivateHuxley()
        {

        }

        private void ActivateThrowing()
        {
            isThrowing = true;
            isGrabbing = false;
        }

        private void ActivateGrabbing()
        {
            isGrabbing = true;
            isThrowing = false;
        }

        private void ActivateExplosions()
        {
            isExplosions = !isExplosions;
        }


        private void GrabObject()
        {
            // Only a hit on a collider with an attached rigidbody starts a grab.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                Rigidbody targetRb = hit.collider.attachedRigidbody;
                if (targetRb != null)
                {
                    Debug.Log("Grabbing object: " + targetRb.gameObject.name);
                    // Kinematic anchor at the hit point: the coroutine moves it directly and the
                    // joint pulls the target after it.
                    GameObject grabbedPoint = new GameObject("GrabPoint");
                    grabbedPoint.transform.position = hit.point;
                    Rigidbody grabbedpointRb = grabbedPoint.AddComponent<Rigidbody>();
                    grabbedpointRb.isKinematic = true;
                    ConfigurableJoint joint = grabbedPoint.AddComponent<ConfigurableJoint>();
                    joint.connectedBody = targetRb;
                    // The target may drift up to 5 units from the anchor, held by a 1000 spring
                    // with 50 damping, and may twist up to 45 degrees per axis under a softer
                    // spring.
                    joint.xMotion = ConfigurableJointMotion.Limited;
                    joint.yMotion = ConfigurableJointMotion.Limited;
                    joint.zMotion = ConfigurableJointMotion.Limited;
                    joint.linearLimitSpring = new SoftJointLimitSpring { spring = 1000f, damper = 50f };
                    joint.linearLimit = new SoftJointLimit { limit = 5f };
                    joint.angularXLimitSpring = joint.angularYZLimitSpring = new SoftJointLimitSpring { spring = 500f, damper = 25f };
                    joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Limited;
                    joint.lowAngularXLimit = joint.highAngularXLimit = joint.angularYLimit = joint.angularZLimit = new SoftJointLimit { limit = 45f };
                    StartCoroutine(FollowMouse(grabbedPoint));
                }
            }
        }

        private void ThrowObject()
        {
            cinemachineBrain = FindObjectOfType<CinemachineBrain>();
            if (cinemachineBrain == null || cinemachineBrain.ActiveVirtualCamera == null)
            {
                Debug.LogWarning("No active CinemachineBrain or virtual camera found!");
                return;
            }

            Camera cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("No camera component found on active virtual camera!");
                return;
            }

            Vector3 mousePos = Input.mousePosition;
            Ray ray = cam.ScreenPointToRay(mousePos);

            GameObject thrown = null;
            if (!isThrowingDeadly)
            {
                thrown = Instantiate(ThrowPrefab, cam.transform.position, Quaternion.identity);
            }
            else
            {
                thrown = Instantiate(ThrowDeathPrefab, cam.transform.position, Quaternion.identity);
            }
            Rigidbody targetRb = thrown.GetComponent<Rigidbody>();
            if (targetRb != null)
            {
                // Default force mode spreads this over one physics step, so launch speed depends
                // on the prefab's mass; a prefab without a rigidbody is spawned but not launched.
                targetRb.AddForce(ray.direction * (30000f));
            }
            thrownObjects.Add(thrown);
        }


        private IEnumerator FollowMouse(GameObject grabPoint)
        {
            Camera cam = Camera.main;
            if (cam == null)
                yield break;
            while (grabPoint != null && Input.GetMouseButton(0))
            {
                Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                // An upward plane with distance minus the anchor's height holds every point at
                // that height: an anchor at y = 2 gives Plane(up, -2), so dragging moves it only
                // horizontally at y = 2.
                Plane objPlane = new Plane(Vector3.up, -grabPoint.transform.position.y);
                if (objPlane.Raycast(ray, out float distance))
                {
                    Vector3 worldPosition = ray.GetPoint(distance);
                    grabPoint.transform.position = worldPosition;
                }//convert 2d mouse pos to 3d hit
                Drawing.Draw.ingame.SphereOutline(grabPoint.transform.position, .5f, Color.red);
                yield return null;
            }
            if (grabPoint != null)
            {
                var joint = grabPoint.GetComponent<ConfigurableJoint>();
                // A zero break force makes the joint snap at once, freeing the target before the
                // anchor is destroyed 0.1 s later.
                if (joint != null)
                    joint.breakForce = 0f;
                Destroy(grabPoint, .1f);
            }

        }
    }
}
