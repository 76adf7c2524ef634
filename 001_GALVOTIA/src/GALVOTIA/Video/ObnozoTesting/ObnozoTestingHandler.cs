/*
 * Computes, for a humanoid ML-Agents agent, the observation vector and the step-by-step progress
 * toward a pressure plate, and holds the flag that marks a button press for the reward module.
 * Initialize caches the room, rig and limbs and builds one LimbData per limb. Each fixed step,
 * HandleFixedUpdate first turns the rig's main transform to face the room centre, then derives
 * agent-level values in that frame and refreshes every LimbData. AddObservation writes those
 * cached values to the sensor in a fixed order, and GetObservationsAsString renders the same
 * values as text.
 */
using System;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using Drawing;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.Rendering;

namespace GALVOTIA.Video.ObnozoTesting
{
    public class ObnozoTestingHandler : AgentHandler, IResettable
    {
        /// <summary>
        /// One entry per limb in the rig's limb order, which fixes the order of the per-limb
        /// observations.
        /// </summary>
        public LimbData[] AllLimbData { get; private set; }
        
        [Header("Reference")]
        public ObnozoTestingRoomController rc;

        [HideInInspector]
        public GameObject pressurePlate;
        
        [Header("Agent References")]
        public AgentRigHumanoid rig;

        public HumanoidLimb[] limbs;
        public Transform orientationCube;
        
        [Header("Agent Limb References")]
        public HumanoidLimb chest;

        public HumanoidLimb hips;
        
        [Header("Agent Observations")]
        public Vector3 AverageLimbVelocityInCubeWorldSpace;

        public float DistanceToTheCenterInTheCubeWorldSpace;

        public Quaternion HeadAndCubeForwardRotationDelta;
        public Quaternion HipAndCubeForwardRotationDelta;
        
        /// <summary>
        /// Starting at 5 means the first step measures progress from 5 rather than from the real
        /// starting distance.
        /// </summary>
        public float prevDistToTarget = 5f;
        public float currentDistToTarget = 5f;

        /// <summary>
        /// Positive when the agent got closer this step: prev 5 and current 4.8 give 0.2. The
        /// reward module multiplies it by its move reward every fixed step.
        /// </summary>
        public float distanceMovedToTarget;
        
        /// <summary>
        /// Set by HitButton, cleared by OnReset and by the reward module once it pays the press.
        /// </summary>
        [HideInInspector]
        public bool rewardForButton;
        
        public override int GetPriority()
        {
            return 0;
        }

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            
            rc = (ObnozoTestingRoomController)a.roomController;
            pressurePlate = rc.pressurePlate;
            
            rig = a.Rig as AgentRigHumanoid;
            limbs = rig.Limbs;
            orientationCube = rig.MainTransform;
            // Matched by GameObject name; both must exist, since later code reads chest and hips
            // every step.
            chest = limbs.FirstOrDefault(limb => limb.name == "Chest");
            hips = limbs.FirstOrDefault(limb => limb.name == "Hips");
            
            AllLimbData = new LimbData[limbs.Length];
            for (int i = 0; i < limbs.Length; i++)
            {
                AllLimbData[i] = new LimbData();
                // Each LimbData finds this handler through the agent, so it must be the agent's
                // first ObnozoTestingHandler among its children.
                AllLimbData[i].InitializeData(a, limbs[i]);
            }
        }

        public void OnReset()
        {
            rewardForButton = false;
        }

        public void HitButton()
        {
            rewardForButton = true;
        }
        
        public override void HandleFixedUpdate()
        {
            // Flattened to the horizontal plane so the main transform only yaws toward the room
            // centre.
            Vector3 directionToRoomCenter = rc.transform.position - rig.MainTransform.position;
            directionToRoomCenter.y = 0;

            // Skips the turn when the agent stands almost on the centre, where LookRotation would
            // get a near-zero direction.
            if (directionToRoomCenter.sqrMagnitude > 0.001f)
            {
                Quaternion desiredRotation = Quaternion.LookRotation(directionToRoomCenter.normalized);
                rig.MainTransform.rotation = desiredRotation;
            }
            
            currentDistToTarget = Vector3.Distance(pressurePlate.transform.position, rig.AvgPosition);
            
            distanceMovedToTarget = prevDistToTarget - currentDistToTarget;
            prevDistToTarget = currentDistToTarget;
            
            // The cube was just turned toward the room centre, so a positive z here means moving
            // toward the centre.
            AverageLimbVelocityInCubeWorldSpace = orientationCube.InverseTransformDirection((rig.AvgVelocity));
            DistanceToTheCenterInTheCubeWorldSpace = Vector3.Distance(rc.transform.position, orientationCube.position);

            HeadAndCubeForwardRotationDelta = Quaternion.FromToRotation(rig.GetLimbsOfType(LimbType.Head)[0].transform.forward, orientationCube.forward);
            HipAndCubeForwardRotationDelta = Quaternion.FromToRotation(hips.transform.forward, orientationCube.forward);

            // Updated after the turn, so limb values share this step's frame.
            foreach (var limbData in AllLimbData)
            {
                limbData.UpdateData(Agent);
            }
        }
        
        /// <summary>
        /// ML-Agents reads these as one flat vector: 3 for velocity, 1 for distance, 4 per
        /// quaternion, then each limb's values; order and count must stay fixed for a trained
        /// policy to read them.
        /// </summary>
        public override void AddObservation(VectorSensor sensor)
        {
            sensor.AddObservation(AverageLimbVelocityInCubeWorldSpace);
            sensor.AddObservation(DistanceToTheCenterInTheCubeWorldSpace);

            sensor.AddObservation(HeadAndCubeForwardRotationDelta);
            sensor.AddObservation(HipAndCubeForwardRotationDelta);

            foreach (var limbData in AllLimbData)
            {
                limbData.AddObservation(sensor);
            }
        }

        public string GetObservationsAsString()
        {
            string s = "";
            s += "<b>Agent Observations</b>\n";
            s += "Average Limb Velocity In Cube World Space: " + AverageLimbVelocityInCubeWorldSpace + "\n";
            s += "Distance To The Center In The Cube World Space: " + DistanceToTheCenterInTheCubeWorldSpace + "\n";
            s += "\n";
            s += "Head And Cube Forward Rotation Delta: " + HeadAndCubeForwardRotationDelta + "\n";
            s += "Hip And Cube Forward Rotation Delta: " + HipAndCubeForwardRotationDelta + "\n";
            s += "\n";
            
            foreach (var limbData in AllLimbData)
            {
                s += limbData.GetObservationsAsString();
            }

            s += "\n";
            
            return s;
        }

        [Serializable]
        public class LimbData
        {
            [Header("References For Calculating Limb Observations")] 
            public ObnozoTestingHandler agentHandler;

            public ObnozoTestingRoomController roomController;
            public HumanoidLimb limb;

            [Header("Limb Observations")] 
            public bool LimbTouchingGround;

            public float LimbDistanceFromGround;
            public Vector3 VelocityInCubeWorldSpace;
            public Vector3 AngularVelocityInCubeWorldSpace;
            public Vector3 PositionToHipInCubeWorldSpace;
            public Quaternion RotationLocalToParentLimb;
            public Quaternion TargetRotation;
            public float CurrentStrength;
            public float MuscleFatigueReward;

            public void InitializeData(GALVOTIAAgentController a, HumanoidLimb limb)
            {
                agentHandler = a.GetComponentInChildren<ObnozoTestingHandler>();
                roomController = agentHandler.rc;
                this.limb = limb;
            }

            public void UpdateData(GALVOTIAAgentController a)
            {
                LimbTouchingGround = limb.IsGrounded;
                // Height above the room controller's origin, not above whatever surface lies below
                // the limb.
                LimbDistanceFromGround = limb.transform.position.y - roomController.transform.position.y;
                VelocityInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.linearVelocity);
                AngularVelocityInCubeWorldSpace =
                    agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.angularVelocity);
                
                // The main transform is the same object as orientationCube, so all vectors here
                // share one frame.
                PositionToHipInCubeWorldSpace =
                    agentHandler.rig.MainTransform.InverseTransformDirection((limb.Rigidbody.position - agentHandler.hips.Rigidbody.position));

                // The chest and both hands skip the joint values below; every other limb needs a
                // Joint with a connected body.
                if (limb.name != agentHandler.chest.name && limb.name != "Hand_L" && limb.name != "Hand_R")
                {
                    // The limb's rotation in its parent body's frame: inverse of the parent
                    // rotation times the limb rotation.
                    RotationLocalToParentLimb = Quaternion.Inverse(limb.Joint.connectedBody.rotation) * limb.Rigidbody.rotation;
                    TargetRotation = limb.Joint.targetRotation;
                    CurrentStrength = limb.Strength;

                    // Limbs without fatigue keep the previous value, zero unless set before.
                    if (limb.HasLimbFatigue(out LimbFatigue fatigue))
                    {
                        MuscleFatigueReward = fatigue.Fatigue;
                    }
                }
            }
            
            public void AddObservation(VectorSensor sensor)
            {
                // Each limb adds 11 values (the bool as 0 or 1, one float, three 3-vectors), plus
                // 10 more when the check below passes.
                sensor.AddObservation(LimbTouchingGround);
                sensor.AddObservation(LimbDistanceFromGround);
                sensor.AddObservation(VelocityInCubeWorldSpace);
                sensor.AddObservation(AngularVelocityInCubeWorldSpace);
                sensor.AddObservation(PositionToHipInCubeWorldSpace);
                
                // This check excludes the hips and both hands, and decides both the vector size
                // and what GetObservationsAsString prints.
                if (limb.name != agentHandler.hips.name && limb.name != "Hand_L" && limb.name != "Hand_R")
                {
                    sensor.AddObservation(RotationLocalToParentLimb);
                    sensor.AddObservation(TargetRotation);
                    sensor.AddObservation(CurrentStrength);
                    sensor.AddObservation(MuscleFatigueReward);
                }
            }
            
            public string GetObservationsAsString()
            {
                string s = "";
                s += "<b>" + limb.name + "</b>\n";
                s += "Limb Touching Ground: " + LimbTouchingGround + " \n";
                s += "Limb Distance From Ground: " + LimbDistanceFromGround + " \n";
                s += "Velocity In Cube World Space: " + VelocityInCubeWorldSpace + " \n";
                s += "Angular Velocity In Cube World Space: " + AngularVelocityInCubeWorldSpace + " \n";
                s += "Position To Hip In Cube World Space: " + PositionToHipInCubeWorldSpace + " \n";

                if (limb.name != agentHandler.hips.name && limb.name != "Hand_L" && limb.name != "Hand_R")
                {
                    s += "Rotation Local To Parent Limb: " + RotationLocalToParentLimb + " \n";
                    s += "Target Rotation: " + TargetRotation + "\n";
                    s += "Current Strength: " + CurrentStrength + "\n";
                    s += "Muscle Fatigue Reward: " + MuscleFatigueReward + "\n";
                }

                s += "\n";
                return s;
            }
        }
    }
}
