/*
 * Runs one dodgeball. It remembers its spawn pose in Start and tracks whether it is lethal and who
 * last held it. A grab reaches OnInteracted, which can kill the previous holder and then arms the
 * ball for the new holder. OnCollisionEnter disarms a free ball that touches the ground, and while
 * the ball is not held it passes agent contacts to HitAgent, which reports to the parent
 * DodgeballRoom and kills the agent. ResetPosition clears the pose, velocity, lethality and holder
 * between attempts. Sounds play only in recording sessions and depend on the ball's squared speed.
 */
using GALVOTIA.Physic;
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    [RequireComponent(typeof(Grabbable))]
    public class Dodgeball : MonoBehaviour, IInteractable
    {
        private Rigidbody rb;
        public enum Side { ALBERT, KAI }
        public Side side;

        public bool randomizeSpawn;
        
        public bool isLethal { get; private set; }
        public GALVOTIAAgentController LastAgentController { get; private set; }
        [SerializeField] public bool KillKaiOnNormalCatch = true;

        private Grabbable grabbable;
        private Renderer ballRenderer;

        private Vector3 startingPosition;
        private Vector3 alternateStartingPosition;
        private Quaternion startingRotation;
        private DodgeballRoom room;
        private SoundProfile soundProfile;

        private float fastThreshold = 20f;

        void Start()
        {
            rb = GetComponent<Rigidbody>();
            ballRenderer = GetComponent<Renderer>();
            startingPosition = transform.localPosition;

            if (!randomizeSpawn)
            {
                alternateStartingPosition = startingPosition;
            }
            else
            {
                // Mirrors only the local x, so the ball can start at the same height and depth on
                // the other side; (3, 1, -2) gives (-3, 1, -2).
                alternateStartingPosition = new Vector3(-startingPosition.x, startingPosition.y, startingPosition.z);
            }
            
            // Rotation is stored in world space while the positions are local, and ResetPosition
            // restores each of them in that same space.
            startingRotation = transform.rotation;
            room = GetComponentInParent<DodgeballRoom>();
            grabbable = GetComponent<Grabbable>();
            soundProfile = SoundProfile.Instance;
        }

        public void OnInteracted(GALVOTIAAgentController agent)
        {
            // A catch only matters when the ball is already lethal and the last holder has a
            // different agent name, so regrabbing your own throw does nothing.
            if (isLethal && LastAgentController.AgentName != agent.AgentName)
            {
                //if Albert catches the ball and Kai is throwing, Kai dies.
                //if Kai catches the ball in the air and Albert is throwing, Albert dies (AirBall)

                if (KillKaiOnNormalCatch && (agent.AgentName == "Albert") || agent.isGrounded == false)
                {
                    // The condition holds when KillKaiOnNormalCatch is set and the catcher is
                    // Albert, or when the catcher is airborne whatever the flag. The previous
                    // holder is passed as the agent hit and the catcher as its thrower, so the
                    // earlier thrower dies.
                    HitAgent(LastAgentController, agent);
                }
            }

            // Every grab arms the ball, so the grabber's later throw stays lethal until it touches
            // the ground or is reset.
            isLethal = true;
            LastAgentController = agent; //Prepare for the next catch  
        }

        public void OnReleased()
        {
        }

        public void ResetPosition()
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            transform.rotation = startingRotation;

            // Random.Range with int bounds excludes the upper bound, so this is a 50/50 pick; with
            // randomizeSpawn off, both branches give the same position.
            if (Random.Range(0, 2) == 0)
            {
                transform.localPosition = startingPosition;
            }
            else
            {
                transform.localPosition = alternateStartingPosition;
            }

            isLethal = false;

            if (ballRenderer != null)
            {
                ballRenderer.material.color = Color.white;
            }

            LastAgentController = null;
        }

        private void OnCollisionEnter(Collision other)
        {
            bool isGround = other.gameObject.CompareTag("ground");
            bool isWall = other.gameObject.CompareTag("wall");

            // Debris contacts are ignored entirely: no sound, no disarming and no hit.
            if (other.gameObject.TryGetComponent<DebrisScript>(out DebrisScript debris))
            {
                return;
            }

            if (isGround || isWall)
            {
                // The environment sound plays even while the ball is held.
                SoundHitEnvironment();
            }

            if (!grabbable.isGrabbed & isGround)
            {
                // Only a free ball touching the ground loses lethality; hitting a wall keeps it
                // lethal.
                HitGround();
            }

            if (grabbable.isGrabbed)
            {
                // A held ball returns here, so swinging it into an agent never kills.
                return;
            }

            if (other.gameObject.TryGetComponent<GALVOTIAAgentController>(out GALVOTIAAgentController agent))
            {
                HitAgent(agent, LastAgentController);
                SoundHitAgent();
            }
        }

        private void HitGround()
        {
            //Image if it was caught, the lethal status changes. The last thrower has changed by grabbing the ball again.
            grabbable.ChangeColor(grabbable.safeColor);
            isLethal = false;
        }

        private void HitAgent(GALVOTIAAgentController agentHit, GALVOTIAAgentController thrower)
        {
            // isLethal is tested first, so a null thrower left by ResetPosition is only read once
            // the ball has been armed again.
            if (isLethal && thrower.AgentName != agentHit.AgentName)
            {
                room.HitHappened(agentHit, thrower);
                agentHit.KillAgent();
            }
        }

        public void SetLethal(bool value)
        {
            isLethal = value;
        }
        
        public void BallTestMethod() 
        {
            room.Helper.PauseTimer();
        }

        public void SoundHitEnvironment()
        {
            // Squared speed below 0.1 means a speed under about 0.32, which keeps a resting or
            // slowly rolling ball silent.
            if (IsGoingTooSlow()) return;
            
            float varPitch = 0.08f; //value used to create pitch variance

            if (SessionType.IsRecording)
            {
                // Pitch is drawn between 0.67 and 1.08.
                soundProfile.ballHitGround1.PlayWithPitch(0.75f - varPitch, 1f + varPitch);
                
                if (IsGoingFast())
                {
                    soundProfile.ballHitGroundFast.PlayWithPitch(0.75f - varPitch, 1f + varPitch);
                }
            }
        }

        public void SoundHitAgent()
        {
            if (SessionType.IsRecording)
            {
                // The impact layer still checks for a near-still ball, while the kill sound below
                // does not.
                SoundHitEnvironment();
                
                if (isLethal)
                {
                    // The kill sound plays on every lethal hit, and a fast ball adds the extra
                    // layer on top of it.
                    if (!IsGoingFast())
                    {
                        soundProfile.ballKillAgent.Play();
                    }
                    
                    if (IsGoingFast())
                    {
                        soundProfile.ballKillAgent.Play();
                        soundProfile.ballKillAgentFastAdditive.Play();
                    }
                }
            }
        }

        private bool IsGoingFast()
        {
            // This compares squared speed, so the threshold of 20 means a speed of about 4.47; a
            // ball at speed 5 (25 squared) counts as fast.
            if (rb.linearVelocity.sqrMagnitude < fastThreshold)
            {
                return false; //not fast
            }

            return true;
        }

        private bool IsGoingTooSlow()
        {
            if (rb.linearVelocity.sqrMagnitude < 0.1f)
            {
                return true;
            }

            return false;
        }
    }
    
}
