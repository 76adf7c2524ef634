/*
 * Drives an agent's eye animations. While the room's global recording settings enable eyes, a
 * countdown plays a blink at random intervals. As a collision listener under the rig, it closes
 * the eyes on wall hits, and for the agent named Albert it plays a hit sound on ground, agent or
 * wall contacts. A dead agent gets no eye animation.
 */
using UnityEngine;
using GALVOTIA.Physic;

namespace GALVOTIA.Agent {
    public class GALVOTIAAgentBodyEyeController : MonoBehaviour, IChildCollisionListener {
        private GALVOTIAAgentController agent;
        private Animator animator;

        public float MinBlinkTime = 0.6f;
        public float MaxBlinkTime = 1.2f;

        private float timeToBlink = 0f;

        private void Awake() {
            agent = GetComponentInParent<GALVOTIAAgentController>();
            animator = GetComponent<Animator>();
        }

        private void Update() {
            if (!RoomManager.Instance.GlobalRecordingSettings.EnableEyes) {
                return;
            }

            if (RoomManager.Instance.GlobalRecordingSettings.EnableEyes) {
                // The countdown starts at zero, so the first enabled frame blinks at once; with
                // the defaults, each later blink comes 0.6 to 1.2 seconds after the previous one.
                timeToBlink -= Time.deltaTime;
                if (timeToBlink <= 0) {
                    PlayEyeAnimation("EyeBlink");
                    timeToBlink = GetTimeToBlink();
                }
            }
        }

        public void PlayEyeAnimation(string animationName = "EyeBlink") {
            // "StopAnimation" does nothing, while other unrecognised names are logged and still
            // passed to the animator.
            if(animationName == "StopAnimation") {
                return;
            }

            // The agent reference comes from Awake, and this check keeps blinks from playing after
            // death.
            if (agent.isDead) {
                return;
            }

            if (animationName != "EyeBlink" && animationName != "EyeClose" && animationName != "DefaultState") {
                Debug.Log("No eye animation found! Make sure to only use either EyeBlink or EyeClose.");
            }

            animator.Play(animationName);
        }

        private float GetTimeToBlink() {
            return UnityEngine.Random.Range(MinBlinkTime, MaxBlinkTime);
        }

        public void OnParentCollisionEnter(Collision collision) {
            bool hit = false;

            // Ground and agent tags count as a hit without changing the eyes; only walls also
            // close them.
            if (collision.gameObject.CompareTag("ground") || collision.gameObject.CompareTag("albert") || collision.gameObject.CompareTag("kai")) {
                hit = true;
            }
            else if (collision.gameObject.CompareTag("wall")) {
                PlayEyeAnimation("EyeClose");
                hit = true;
            }

            if (hit && agent.AgentName == "Albert") {
                agent.PlayRandomSoundEffect("hit");
            }
        }

        public void OnParentCollisionExit(Collision other) {
        }
    }
}
