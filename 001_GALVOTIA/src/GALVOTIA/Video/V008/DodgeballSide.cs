/*
 * Trigger volume for one half of the court: any dodgeball that enters it takes this half's side
 * and keeps it until it enters the other half's trigger.
 */
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class DodgeballSide : MonoBehaviour
    {
        public bool albertSide;

        private void OnTriggerEnter(Collider obj)
        {
            if (obj.transform.TryGetComponent(out Dodgeball ball))
            {
                if (albertSide)
                {
                    ball.side = Dodgeball.Side.ALBERT;
                }
                else
                {
                    ball.side = Dodgeball.Side.KAI;
                }
            }
        }
    }
}
