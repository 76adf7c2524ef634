/*
 * At each attempt start the box collider becomes a trigger so the ball can pass through it; once a
 * soccer ball leaves it, the collider turns solid again and walls the ball in.
 */
using System;
using GALVOTIA.Agent;
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class EnableSoccerballBoundary : MonoBehaviour
    {
        private BoxCollider boxCollider;

        void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
            PhasePublisher.Subscribe(Phases.AttemptStart, () => { boxCollider.isTrigger = true; }, null);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<SoccerBall>())
            {
                boxCollider.isTrigger = false;
            }
        }
    }
}
