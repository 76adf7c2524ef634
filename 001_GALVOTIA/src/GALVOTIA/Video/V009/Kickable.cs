/*
 * Interaction for kickable objects: it plays the ball-kick sound if this object has a SoccerBall
 * component, otherwise the obstacle-kick sound, and reports success every time.
 */
using GALVOTIA.Agent;
using UnityEngine;
using GALVOTIA.Scene;

namespace GALVOTIA.Video.V009
{
    public class Kickable : Interactable
    {
        public override bool Interact(GALVOTIAAgentController agent)
        {
            return Kick(agent);
        }

        private bool Kick(GALVOTIAAgentController agent)
        {
            if (gameObject.GetComponent<SoccerBall>())
            {
                SoundProfile.Instance.ballKick.Play();    
            }
            else
            {
                SoundProfile.Instance.obstacleKick.Play();
            }
            return true;
        }
    }
}
