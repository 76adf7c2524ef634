/*
 * Runs one shared countdown for the bombs below this object and moves them between the agents of
 * the enclosing room. Start subscribes to room phases and to each humanoid rig's collision event.
 * RoomStart collects the child bombs, readies every agent's BombAgentHandler and attaches each
 * bomb to the nearest living agent. AttemptStart detaches and resets the bombs, then reattaches
 * them after a delay. FixedUpdate counts down and, at zero, explodes the bombs and reattaches
 * them, while a holder touching another living humanoid hands its bomb over.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Video.V016
{
    public class BombManager : MonoBehaviour
    {
        [VideoConfig("V016/Bomb")]
        [SerializeField] private float initialTime = 10f;
        [VideoConfig("V016/Bomb")]
        [SerializeField] private float timeBeforeAttachingToFirstAgent = 5f;
        [VideoConfig("V016/Bomb")]
        [SerializeField] private GameObject bombPrefab;
        
        /// <summary>
        /// Each Bomb reads this to time its blinking. It is set back to initialTime after every
        /// explosion and after each post-attempt wait.
        /// </summary>
        public float timeLeft;

        public List<Bomb> bombs;
        private RoomController room;

        /// <summary>
        /// Set during the delay after AttemptStart so that FixedUpdate freezes the countdown. It is
        /// false by default, so counting starts with the first physics step.
        /// </summary>
        private bool isWaitingForInitialAttachment;

        void Start()
        {
            timeLeft = initialTime;
            
            bombs = new List<Bomb>();
            
            room = GetComponentInParent<RoomController>();
        
            // Passing null filters to the room found above this manager, so it receives the
            // phases of its own room only.
            PhasePublisher.Subscribe(Phases.RoomStart,   OnRoomStart, null);
            PhasePublisher.Subscribe(Phases.AttemptStart,OnAttemptStart, null);

            foreach (var agentController in room.Agents)
            {
                AgentRigHumanoid humanoid = agentController.Rig as AgentRigHumanoid;
                if(humanoid)
                {
                    humanoid.OnHumanoidCollisionEnter += OnRigCollisionEnter;
                }
                else
                {
                    Debug.LogError("BombManager not configured to use non-humanoid rigs");
                }
            }
        }

        private void OnRigCollisionEnter(AgentRigHumanoid rig, HumanoidLimb limb, Collision other)
        {
            // The bomb is the one held by the colliding agent, so only the current holder's
            // collisions pass it on.
            Bomb bomb = bombs.FirstOrDefault(b => b.AgentCurrentlyAttachedTo && b.AgentCurrentlyAttachedTo.agent == rig.Agent);
            
            AgentRigHumanoid otherRig = other.gameObject.GetComponentInParent<AgentRigHumanoid>();
            
            // Other must be a different, living humanoid, and the bomb must have been held past
            // TimeToTransfer, which stops instant back-and-forth passing.
            if (otherRig && 
                otherRig != rig && !otherRig.Agent.isDead && bomb && bomb.IsAbleToBeTransferred())
                
            {
                Debug.Log("other hit");
                // The bomb goes to whichever living humanoid was touched.
                bomb.AttachToAgent(otherRig.Agent.GetComponentInChildren<BombAgentHandler>());
            }
        }

        private void FixedUpdate()
        {
            if (!isWaitingForInitialAttachment)
            {
                timeLeft -= Time.fixedDeltaTime;
                if (timeLeft <= 0)
                {
                    // Explode kills any holder, then AttachBombToClosestAgent reattaches every
                    // bomb, not just this one. Because the call sits inside the loop, with two
                    // bombs each bomb is reattached twice.
                    foreach (Bomb bomb in bombs)
                    {
                        bomb.Explode();
                        AttachBombToClosestAgent();
                    }
                    // With the default 10 s, the next explosion comes 10 s after this one.
                    timeLeft = initialTime;
                }
            }
        }
        
        public void OnRoomStart()
        {
            // Initialize sets each handler's agent, which Explode and the collision lookup read
            // once a bomb is attached, so it runs before attaching.
            InitializeBombs();
            AttachBombToClosestAgent();
        }

        private void OnAttemptStart()
        {
            foreach (Bomb bomb in bombs)
            {
                bomb.Detatch();
            }
            StartCoroutine(ResetBombsAndWaitForAttachment());
        }

        private IEnumerator ResetBombsAndWaitForAttachment()
        {
            foreach (Bomb bomb in bombs)
            {
                bomb.ResetToInitialPosition();
            }
            
            isWaitingForInitialAttachment = true;
            
            // With the default 5 s, the bombs wait at their start positions for 5 s while the
            // countdown is frozen.
            yield return new WaitForSeconds(timeBeforeAttachingToFirstAgent);
            
            isWaitingForInitialAttachment = false;
            timeLeft = initialTime;
            
            AttachBombToClosestAgent();
        }

        private void InitializeBombs()
        {
            foreach (Bomb bomb in GetComponentsInChildren<Bomb>())
            {
                bombs.Add(bomb);   
            }

            if (bombs.Count == 0)
            {
                Debug.LogError("No bombs found for this scene");
            }

            foreach (GALVOTIAAgentController agent in room.Agents)
            {
                agent.GetComponentInChildren<BombAgentHandler>().Initialize();
            }
        }

        private void AttachBombToClosestAgent()
        {
            // Agents are ordered by distance from the bomb to their rig, and the nearest one not
            // dead is taken, so a closer dead agent is skipped.
            foreach (Bomb bomb in bombs)
            {
                // Find the closest alive agent
                var closestAgent = room.Agents
                    .OrderBy(a => Vector3.Distance(bomb.transform.position, a.Rig.transform.position))
                    .FirstOrDefault(a => !a.isDead); // Only consider alive agents
                
                // Attach the bomb to the closest alive agent
                if (closestAgent)
                {
                    bomb.AttachToAgent(closestAgent.GetComponentInChildren<BombAgentHandler>());
                }
                else
                {
                    // Reached when every agent in the room is dead; the bomb stays unattached.
                    Debug.Log("Logic error: no closest agent found");
                }
            }
        }




    }
}
