/*
 * Shapes each agent's reward from the state that DodgeballHandler collects. On every fixed update
 * it charges small penalties for balls on the agent's side, for not holding, for being airborne
 * and for movement changes. It also pays for the first grab and for early air throws, and adds a
 * distance-weighted term for lethal balls near the agent or near its opponent. Each flag it pays
 * is cleared, so each event pays once. HitReward runs on fixed update, on observation and at
 * attempt end.
 */
using GALVOTIA.Video;
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class DodgeballRewards : RewardModule
    {
        /// <summary>
        /// Separate from DodgeballHandler.Room and set on its own; only ROOM_3 changes the
        /// behaviour here.
        /// </summary>
        public enum Room
        {
            ROOM_1,
            ROOM_2,
            ROOM_3,
            ROOM_4
        }

        [Header("Rewards")]
        [SerializeField] private float rewardDied = -1.0f;
        [SerializeField] private float rewardHitOpponent = 1.0f;
        [SerializeField] private float rewardInAir = -0.002f;
        [SerializeField] private float rewardBallOnSide = -0.001f;
        [SerializeField] private float rewardBallNotHeld = -0.001f;
        [SerializeField] private float rewardFirstBallHold = 0.5f;
        [SerializeField] private float rewardLethalBallNearMultiplier = 0.01f;
        [SerializeField] private float rewardThrewBallInAir = 0.1f;
        [SerializeField] private float rewardMovementChange = -0.01f;
        private int maxTimesThrownInAir = 2;
        private int maxTimesBallGrabbed = 1;

        public Room room;

        private void HitReward(GALVOTIAAgentController a, DodgeballHandler dodgeballHandler)
        {
            // Several hits counted between calls earn one hit reward, because the counter is
            // zeroed after paying.
            if (dodgeballHandler.agentsHit > 0)
            {
                AddReward(a, rewardHitOpponent, "Hit Reward");

                // Bonus for few air throws: 0 throws gives +0.2, 2 gives 0 and 3 gives -0.1.
                AddReward(a, (maxTimesThrownInAir - dodgeballHandler.TimesAirBallThrown) * rewardThrewBallInAir, "Hit Reward");
                dodgeballHandler.agentsHit = 0;
            }
        }

        protected override void RewardAttemptEnd(GALVOTIAAgentController a)
        {
            if (a.isDead)
            {
                // The death penalty is added without a label, unlike the other rewards.
                AddReward(a, rewardDied);
            }

            DodgeballHandler dodgeballHandler = a.GetHandlerOfType<DodgeballHandler>();
            HitReward(a, dodgeballHandler);
        }

        protected override void RewardObservation(GALVOTIAAgentController a)
        {
            DodgeballHandler dodgeballHandler = a.GetHandlerOfType<DodgeballHandler>();
            HitReward(a, dodgeballHandler);
        }

        protected override void RewardFixedUpdate(GALVOTIAAgentController a)
        {
            DodgeballHandler dodgeballHandler = a.GetHandlerOfType<DodgeballHandler>();

            // Example: two balls on the agent's side with nothing held costs 2 × -0.001 + -0.001 =
            // -0.003 per fixed update.
            if (dodgeballHandler.numBallsOnMySide > 0 && room != Room.ROOM_3)
            {
                AddReward(a, rewardBallOnSide * dodgeballHandler.numBallsOnMySide, "Frame Ticks");

                if (!dodgeballHandler.holdingBall)
                {
                    AddReward(a, rewardBallNotHeld, "Frame Ticks");
                }
            }

            HitReward(a, dodgeballHandler);

            if (dodgeballHandler.ballGrabbedFlag)
            {
                // With the limit at 1, only the first grab of an attempt pays 0.5; the flag is
                // cleared either way.
                if (dodgeballHandler.TimesBallGrabbed <= maxTimesBallGrabbed)
                {
                    AddReward(a, rewardFirstBallHold, "First Ball Hold");
                }

                dodgeballHandler.ballGrabbedFlag = false;
            }

            if (dodgeballHandler.ClosestDodgeballs[0].BallIsLethal && dodgeballHandler.holdingBall == false)
            {
                float dist = dodgeballHandler.ClosestDodgeballs[0].DistanceToBall;
                // DangerScore is at most 1, so this term never rewards. A lethal ball at distance
                // 0 moving straight at the agent gives (-1-1) × 0.01 × 1 = -0.02, and one moving
                // directly away gives 0.
                float rewardAmount = ((dodgeballHandler.ClosestDodgeballs[0].DangerScore - 1)
                                      * rewardLethalBallNearMultiplier) * Mathf.Exp(-dist);
                AddReward(a, rewardAmount, "Ball Near Self");
            }

            // Pays for any lethal ball near an opponent, whoever threw it: 0.01 at distance 0 and
            // about 0.0000335 at the clamp of 8.
            if (dodgeballHandler.ClosestDodgeballToOpponent.BallIsLethal)
            {
                float dist = dodgeballHandler.ClosestDodgeballToOpponent.OpponentDistanceToBall;
                float rewardAmount = rewardLethalBallNearMultiplier * Mathf.Exp(-dist);
                AddReward(a, rewardAmount, "Ball Near Opp");
            }

            if (dodgeballHandler.canJump == false)
            {
                AddReward(a, rewardInAir, "Frame Ticks");
            }

            if (dodgeballHandler.airBallThrownFlag)
            {
                // Only the first two air throws of an attempt are rewarded.
                if (dodgeballHandler.TimesAirBallThrown <= maxTimesThrownInAir)
                {
                    AddReward(a, rewardThrewBallInAir, "Air Throw");
                }

                dodgeballHandler.airBallThrownFlag = false;
            }

            if (dodgeballHandler.movementChangeFlag)
            {
                AddReward(a, rewardMovementChange, "Movement Change");
                dodgeballHandler.movementChangeFlag = false;
            }
        }
    }
}
