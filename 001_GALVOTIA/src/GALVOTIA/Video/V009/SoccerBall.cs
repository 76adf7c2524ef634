/*
 * Tracks which agent last touched the ball and, through a tracker object, counts passes and
 * steals. Touches arrive through OnInteracted and through collisions with any child of an agent
 * controller. Each switch of toucher between Albert and Kai counts as a pass or a steal and is
 * credited with the distance the ball rolled since the previous touch. FixedUpdate accumulates
 * that distance, and every assignment of LastAgentToInteract resets it. Goalpost hits also mark
 * the last toucher's team in the SoccerRoom, and in recording sessions impacts play sounds chosen
 * by tag.
 */
using GALVOTIA.Agent;
using GALVOTIA.Physic;
using GALVOTIA.Recording.Replay.Types;
using GALVOTIA.Scene;
using UnityEngine;
using UnityEngine.Serialization;

namespace GALVOTIA.Video.V009
{
    public class SoccerBall : MonoBehaviour, IInteractable, IResettable
    {

        [SerializeField] private float maxLinearVelocity;
        public SoccerEnvironmentCustomDataTracker soccerEnvironmentCustomDataTracker;
        
        private GALVOTIAAgentController _lastAgentToInteract;
        public GALVOTIAAgentController LastAgentToInteract
        {
            get => _lastAgentToInteract;
            // Stats change only when the tracker, the old agent and the new agent are all non-null
            // and the two agents differ; a first touch, a repeat touch or a reset to null counts
            // nothing. A pass needs a different controller with the same name. Example: Albert
            // touched, the ball rolls 3.2, then Kai touches, so totalKaiSteals rises by 1 and
            // totalDistanceKaiSteals by 3.2.
            set
            {
                // if the last agent to interact is different, complete a tracker stats loop
                if (soccerEnvironmentCustomDataTracker != null && _lastAgentToInteract != null && value != null &&
                    _lastAgentToInteract != value)
                {
                    //if lastpasser == Albert && catcher == Albert, totalAlbertPasses++
                    if (_lastAgentToInteract.AgentName == "Albert" && value.AgentName == "Albert")
                    {
                        soccerEnvironmentCustomDataTracker.totalAlbertPasses++;
                        soccerEnvironmentCustomDataTracker.totalDistanceAlbertPasses += distanceTraveledSinceLastIntercepted;
                    }

                    //if lastpasser == Kai && catcher == Albert, totalAlbertSteals++
                    else if (_lastAgentToInteract.AgentName == "Kai" && value.AgentName == "Albert")
                    {
                        soccerEnvironmentCustomDataTracker.totalAlbertSteals++;
                        soccerEnvironmentCustomDataTracker.totalDistanceAlbertSteals += distanceTraveledSinceLastIntercepted;
                    }

                    //if lastpasser == Kai && catcher == Kai, totalKaiPasses++
                    else if (_lastAgentToInteract.AgentName == "Kai" && value.AgentName == "Kai")
                    {
                        soccerEnvironmentCustomDataTracker.totalKaiPasses++;
                        soccerEnvironmentCustomDataTracker.totalDistanceKaiPasses += distanceTraveledSinceLastIntercepted;
                    }

                    //if lastpasser == Albert && catcher == Kai, totalKaiSteals++
                    else if (_lastAgentToInteract.AgentName == "Albert" && value.AgentName == "Kai")
                    {
                        soccerEnvironmentCustomDataTracker.totalKaiSteals++;
                        soccerEnvironmentCustomDataTracker.totalDistanceKaiSteals += distanceTraveledSinceLastIntercepted;
                    }
                }
                
                // This reset runs on every assignment, including repeat touches by the same agent,
                // so the distance measures travel since the latest touch and not since the latest
                // change of agent.
                distanceTraveledSinceLastIntercepted = 0;
                
                _lastAgentToInteract = value;

            }
        }


        private Rigidbody rb;

        public Vector3 lastPosition;
        private float _distanceTraveledSinceLastIntercepted;

        //tracker for CustomDataRecorder
        private float distanceTraveledSinceLastIntercepted
        {
            get => _distanceTraveledSinceLastIntercepted;
            // The setter mirrors each new value into the tracker so the recorder sees the running
            // distance.
            set
            {
                _distanceTraveledSinceLastIntercepted = value;
                if (soccerEnvironmentCustomDataTracker != null)
                {
                    soccerEnvironmentCustomDataTracker.SoccerDistanceTraveledSinceLastIntercepted =
                        _distanceTraveledSinceLastIntercepted;
                }
            }
        }

        private SoundProfile soundProfile;
        private void Awake()
        {
            // Only recording sessions add a TransformReplayableEntity to the ball.
            if (SessionType.IsRecording)
            {
                gameObject.AddComponent<TransformReplayableEntity>();
            }
        }

        private void Start()
        {
            rb = GetComponent<Rigidbody>();

            soundProfile = SoundProfile.Instance;
        }

        private void Update()
        {
            // This is reapplied every frame, so inspector changes take effect at runtime. rb is
            // assigned in Start, which runs before the first Update.
            rb.maxLinearVelocity = maxLinearVelocity;
        }

        private void FixedUpdate()
        {
            // This adds the distance rb moved during each physics step. lastPosition is public and
            // is not reset here, so any jump from its previous value, such as a teleport, is
            // counted too.
            distanceTraveledSinceLastIntercepted += Vector3.Distance(rb.position, lastPosition);
            lastPosition = rb.position;
        }

        public void OnInteracted(GALVOTIAAgentController agent)
        {
            LastAgentToInteract = agent;
        }

        public void OnReleased()
        {
        }

        public void OnReset()
        {
            // Clearing through the setter zeroes the distance and counts no stats, because a null
            // new agent skips the stats branch.
            LastAgentToInteract = null;
        }


        private void OnCollisionEnter(Collision other)
        {
            // The parent lookup means that a hit on any collider under an agent credits that
            // agent.
            var agent = other.gameObject.GetComponentInParent<GALVOTIAAgentController>();
            if (agent != null)
            {
                LastAgentToInteract = agent;
            }

            // A post hit is credited to the team of the agent that touched the ball last, for
            // SoccerRewards to pay at the attempt end.
            if (other.gameObject.tag == "goalpost" && LastAgentToInteract != null &&
                GetComponentInParent<SoccerRoom>() is SoccerRoom soccerRoom)
            {
                // Agents with names other than Albert or Kai mark nothing. The room flag stays set
                // until something else clears it.
                if (LastAgentToInteract.AgentName == "Albert")
                    soccerRoom.albertAlreadyHitGoalPost = true;
                else if (LastAgentToInteract.AgentName == "Kai")
                    soccerRoom.kaiAlreadyHitGoalPost = true;
            }

            // Impact sounds play only in recording sessions.
            if (SessionType.IsRecording)
            {
                CheckColliderToPlayFx(other);
            }
        }

        /// <summary>
        /// Tags not listed here play nothing. Net and post hits also log a message.
        /// </summary>
        private void CheckColliderToPlayFx(Collision other)
        {
            switch (other.gameObject.tag)
            {
                case "net":
                    soundProfile.ballHitNet.Play();
                    Debug.Log("Net Sound!");
                    break;
                
                case "goalpost":
                    soundProfile.ballHitPost.Play();
                    Debug.Log("Post Sound!");
                    break;
                
                case "kai":
                case "albert":
                    soundProfile.ballHitAgent.Play();
                    break;
                
                case "obj6" :
                    soundProfile.ballHitObstacle.Play();
                    break;
                
                case "ground":
                    soundProfile.ballHitGround.Play();
                    break;
                    
            } 
            
        }

        /// <summary>
        /// This keeps re-crediting the agent during sustained contact such as dribbling, and it
        /// also zeroes the travelled distance on each step the contact lasts.
        /// </summary>
        private void OnCollisionStay(Collision other)
        {
            var agent = other.gameObject.GetComponentInParent<GALVOTIAAgentController>();
            if (agent != null)
            {
                LastAgentToInteract = agent;
            }
        }
    }
}
