/*
 * Runs a hurdles race room with low gravity, lead and last-place queries along x, and attempt
 * resets for a stalled or fallen leader. Each fixed step, after the base update, it takes the
 * agent furthest along x and reads that agent's HurdlesTestHandler. The handler's progress history
 * and ground-contact flag decide whether Helper.ResetAttempt is called. CheckIfAttemptOver reports
 * the attempt as over only when no agent is alive.
 */
using System;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using Sirenix.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GALVOTIA.Video.V011
{
    public class HurdlesRoomController : AgentVsAgentRoomController
    {
        public GALVOTIAAgentController winningAgent;

        //===========
        // Private Fields
        //===========
        private HurdleRamdomizerManager  _hurdleManager;
        //===========
        // Properties
        //===========
        public HurdleRamdomizerManager HurdleManager => _hurdleManager ??= GetComponent<HurdleRamdomizerManager>();

        protected override void Start()
        {
            base.Start();
            // Physics.gravity is global, so after this room starts every rigidbody in the scene
            // falls at 3 units/s² instead of Unity's default 9.81.
            Physics.gravity = new Vector3(0, -3f, 0);
        }


        /// <summary>
        /// Returns the agent in the room that is furthest along the x axis
        /// </summary>
        /// <returns></returns>
        public GALVOTIAAgentController GetAgentInLead()
        {
            // The starting value is below any real position, so the first agent with a rig
            // replaces it; with no valid agent the method returns null. The strict > keeps the
            // first of any tied agents.
            float          leadPosition = float.MinValue;
            GALVOTIAAgentController agent        = null;
            foreach (GALVOTIAAgentController item in Agents)
            {
                if (item != null && item.Rig.transform != null)
                {
                    if (item.Rig.transform.position.x > leadPosition)
                    {
                        leadPosition = item.Rig.transform.position.x;
                        agent        = item;
                    }
                }
            }
            return agent;
        }

        public GALVOTIAAgentController GetAgentInLastPosition()
        {
            // This mirrors GetAgentInLead, with the smallest x winning.
            float          lastPosition = float.MaxValue;
            GALVOTIAAgentController agent        = null;
            foreach (GALVOTIAAgentController item in Agents)
            {
                if (item != null && item.Rig.transform != null)
                {
                    if (item.Rig.transform.position.x < lastPosition)
                    {
                        lastPosition = item.Rig.transform.position.x;
                        agent        = item;
                    }
                }
            }
            return agent;
        }

        public override void AgentKilledHandler(GALVOTIAAgentController agent)
        {
            base.AgentKilledHandler(agent);
        }


        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // check that the leading agent is making progress
            GALVOTIAAgentController     agent   = GetAgentInLead();
            // Only the leader is checked; if the leader has no HurdlesTestHandler, none of the
            // three resets below can fire.
            HurdlesTestHandler test = agent?.GetHandlerOfType<HurdlesTestHandler>();
            // One-time check in the 4 to 4.5 s window: less than 0.9 units past the start mark
            // resets. StartingXPos sits 5 units behind the start, so the 5 is added back.
            if (test != null && TimeElapsed > 4f && TimeElapsed<4.5f && (agent.Rig as AgentRigHumanoid).AvgPosition.x - (test.StartingXPos + 5f) < .9f)
            {
                Helper.ResetAttempt();
            }
            // After 4 s, the attempt resets if the leader's furthest progress rose by less than
            // ProgressThreshold across the handler's 120-sample history. With the default 0.3,
            // that means under 0.3 units in about the last 2.4 s.
            if (test != null && TimeElapsed > 4f && test.DifferenceInProgressX < test.ProgressThreshold)
            {
                Helper.ResetAttempt();
            }
            
            // if a non-foot limb is touching the ground, reset the attempt
            if (test != null && TimeElapsed>.1f && test.IsNonFootTouchingGround)
            {
                // Ground contact is ignored during the first 0.1 s of room time, the same window
                // the handler skips.
                Helper.ResetAttempt();
            }
        }

        public override bool CheckIfAttemptOver()
        {
            // This ends the attempt only when no agent is left alive.
            if (Helper.GetAliveAgents().Length == 0)
            {
                return true;
            }
            return false;
        }


        protected override void OnTimerFinished()
        {
            base.OnTimerFinished();
        }
    }
}
