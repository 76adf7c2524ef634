/*
 * Computes per-step and end-of-attempt rewards for a fighting agent through RewardModule's
 * RewardFixedUpdate and RewardAttemptEnd hooks. Both hooks first cache the agent's controller, its
 * FightingHandler and its FightingRoomController in fields that every helper reads, so that
 * caching must run first. Each step registers every weight with the handler's totalRewardTracker,
 * then adds terms scaled by posture, ground contact, facing and distance readings from the
 * handler; most facing and distance terms pay only while only the feet touch the ground and the
 * body is upright. At attempt end it gives a win or lose reward, or interrupts on timeout, then
 * adds the cumulative reward to static per-name totals.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    /// <summary>
    /// Each weight below is a multiplier applied to a handler measurement or paid flat when a
    /// condition holds. A weight of zero switches its term off completely, because AddReward drops
    /// zero rewards before they reach the agent or the tracker.
    /// </summary>
    public class FightingRewards : RewardModule
    {
        // Rewards For Each agent controller
        [Header("Upright Rewards")]
        [SerializeField]
        private float rewardForChestHeight = 0.01f;

        [SerializeField]
        private float rewardForUprightUpperBody = 0.01f;

        [SerializeField]
        private float rewardForUprightLegs = 0.01f;

        /// <summary>
        /// rewardLimbTouchingGround is a penalty added once per grounded body part, so three
        /// grounded parts give three times its value.
        /// </summary>
        [Header("Touching Ground Rewards")]
        [SerializeField]
        private float rewardLimbTouchingGround = -0.005f;

        [SerializeField]
        private float rewardOnlyFeetTouchingGround = 0.01f;

        [Header("Flat Feet Rewards")]
        [SerializeField]
        private float rewardFlatFeetTouchingGround = 0.01f;

        /// <summary>
        /// Scaled by the fraction of the eight foot corners touching, so with the default 0.01 six
        /// corners give 0.0075.
        /// </summary>
        [SerializeField]
        private float rewardFootCornerTouchingGround = 0.01f;

        [Header("Facing Target Rewards")]
        [SerializeField]
        private float rewardForUpperBodyFacingTarget = 0.01f;

        [SerializeField]
        private float rewardForLegsFacingTarget = 0.01f;

        [SerializeField]
        private float rewardForFeetFacingTarget = 0.01f;

        [SerializeField]
        private float rewardForAverageBodyFacingTarget = 0.01f;

        [Header("Distance To Target Rewards")]
        [SerializeField]
        private float rewardForCubeDistanceToTarget = 0.01f;

        [SerializeField]
        private float rewardForLeftFeetDistanceToTarget = 0.01f;

        [SerializeField]
        private float rewardForRightFeetDistanceToTarget = 0.01f;

        /// <summary>
        /// The three standing weights step up by a factor of ten (1, 10, 100), so each stricter
        /// stance outweighs the looser ones paid alongside it.
        /// </summary>
        [Header("Desired Stance Rewards")]
        [SerializeField]
        private float rewardOnlyAndAllFootCornersTouchingGround = 0.1f;

        [SerializeField]
        private float rewardStandingUpright = 1f;

        [SerializeField]
        private float rewardStandingUprightAndFacingTarget = 10f;

        [SerializeField]
        private float rewardStandingUprightAndFacingTargetAndNearTarget = 100f;

        [Header("End Episode Rewards")]
        [SerializeField]
        private float rewardWin = 1f;

        [SerializeField]
        private float rewardLose = -1f;

        /// <summary>
        /// rewardTie is only registered with the tracker; a timeout interrupts the episode without
        /// adding any reward.
        /// </summary>
        [SerializeField]
        private float rewardTie = 0f;

        [Header("Agent Cached Components")]
        private GALVOTIAAgentController agentController;
        private FightingHandler agentHandler;
        private FightingRoomController roomController;

        /// <summary>
        /// The as cast leaves roomController null when the agent's room is not a
        /// FightingRoomController, and the attempt-end path reads timerTimeRemaining from it.
        /// </summary>
        private void UpdateAgentCachedComponent(GALVOTIAAgentController a)
        {
            agentController = a;
            agentHandler = a.GetHandlerOfType<FightingHandler>();
            roomController = a.roomController as FightingRoomController;
        }

        /// <summary>
        /// Runs once per attempt end and adds the agent's whole cumulative reward to a static total
        /// shared by every room; agents with any other name add nothing.
        /// </summary>
        private void KeepTrackOfTotalCumulativeReward()
        {
            if (agentController.AgentName == "Albert")
            {
                FightingRoomController.AlbertTotalIndividualReward += agentController.GetCumulativeReward();
            }

            if (agentController.AgentName == "Kai")
            {
                FightingRoomController.KaiTotalIndividualReward += agentController.GetCumulativeReward();
            }
        }

        /// <summary>
        /// Sends the reward to the inherited three-argument AddReward and also records it under the
        /// weight's field name, matching the names TrackAllRewards registers. Zero rewards stop
        /// here, so an unmet condition or a zero measurement leaves both the agent and the tracker
        /// untouched.
        /// </summary>
        private void AddReward(GALVOTIAAgentController a, float reward, string name, string rewardVariableName)
        {
            if (reward == 0)
            {
                return;
            }

            AddReward(a, reward, name);
            agentHandler.totalRewardTracker.AddReward(rewardVariableName, reward);
        }

        private void RewardForChestHeight()
        {
            // Linear in height: a chest height of 1.5 times the default 0.01 gives 0.015.
            var chestHeight = agentHandler.GetChestHeight();
            var chestHeightReward = rewardForChestHeight * chestHeight;
            AddReward(agentController, chestHeightReward, "Chest Height", nameof(rewardForChestHeight));
        }

        private void RewardForUprightUpperBody()
        {
            // Proportional to the handler's average up-alignment; for example, 0.8 gives 0.008
            // with the default weight.
            var upperBodyAlignmentValue = agentHandler.GetAverageUpperBodyUpAlignmentWithCubeUp();
            var upperBodyAlignmentReward = rewardForUprightUpperBody * upperBodyAlignmentValue;
            AddReward(agentController, upperBodyAlignmentReward, "Upright Upper Body", nameof(rewardForUprightUpperBody));
        }

        private void RewardForUprightLegs()
        {
            var legAlignmentValue = agentHandler.GetAverageLegUpAlignmentWithCubeUp();
            var legAlignmentReward = rewardForUprightLegs * legAlignmentValue;
            AddReward(agentController, legAlignmentReward, "Upright Leg", nameof(rewardForUprightLegs));
        }

        private void RewardForLimbTouchingTheGround()
        {
            // Only these seven parts are checked, and feet are not among them. Head and chest
            // grounded together give 2 × -0.005 = -0.01. With none grounded the total stays 0 and
            // AddReward skips it.
            var totalRewardFromCollision = 0f;
            if (agentHandler.Head.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            if (agentHandler.Chest.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            if (agentHandler.Hips.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            if (agentHandler.Left_UpperLeg.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            if (agentHandler.Right_UpperLeg.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            if (agentHandler.Left_LowerLeg.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }
            if (agentHandler.Right_LowerLeg.IsGrounded)
            {
                totalRewardFromCollision += rewardLimbTouchingGround;
            }

            AddReward(agentController, totalRewardFromCollision, "Limb Touching Ground", nameof(rewardLimbTouchingGround));
        }

        private void RewardForOnlyFeetTouchingGround()
        {
            // Flat bonus each step the handler reports that nothing but the feet touches the
            // ground.
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            var onlyFeetTouching = rewardOnlyFeetTouchingGround;
            AddReward(agentController, onlyFeetTouching, "Only Feet Touching Ground",nameof(rewardOnlyFeetTouchingGround));
        }

        private void RewardForFlatFeetTouchingGround()
        {
            // The same feet-only gate as above, then the bonus is scaled by how closely the feet's
            // up direction matches the cube's.
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            var alignment = agentHandler.GetAverageFeetUpAlignmentWithCubeUp();
            var flatFeetTouching = rewardFlatFeetTouchingGround * alignment;
            AddReward(agentController, flatFeetTouching, "Flat Feet Touching Ground", nameof(rewardFlatFeetTouchingGround));
        }

        private void RewardForFootCornersTouchingGround()
        {
            var numFootCorners = agentHandler.GetNumFootCornersTouchingGround();
            // The float weight multiplies the count before dividing by 8, so the division is
            // floating point; for example, 3 corners give 0.01 × 3 / 8 = 0.00375. This term has no
            // feet-only or upright gate.
            var footCornersTouching = rewardFootCornerTouchingGround * numFootCorners / 8;
            AddReward(agentController, footCornersTouching, "Foot Corners Touching Ground", nameof(rewardFootCornerTouchingGround));
        }

        private void RewardForUpperBodyFacingTarget()
        {
            // All four facing terms share these gates: only the feet are grounded and
            // IsUpright(1f) holds. The reward is then the weight times the handler's
            // forward-alignment average for that body region.
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            var upperBodyAlignmentValue = agentHandler.GetAverageUpperBodyForwardAlignmentWithCubeForward();
            var upperBodyAlignmentReward = rewardForUpperBodyFacingTarget * upperBodyAlignmentValue;
            AddReward(agentController, upperBodyAlignmentReward, "Upper Body Facing Target", nameof(rewardForUpperBodyFacingTarget));
        }

        private void RewardForLegsFacingTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            var legAlignmentValue = agentHandler.GetAverageLegsForwardAlignmentWithCubeForward();
            var legAlignmentReward = rewardForLegsFacingTarget * legAlignmentValue;
            AddReward(agentController, legAlignmentReward, "Legs Facing Target", nameof(rewardForLegsFacingTarget));
        }

        private void RewardForFeetFacingTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            var feetAlignmentValue = agentHandler.GetAverageFeetForwardAlignmentWithCubeForward();
            var feetAlignmentReward = rewardForFeetFacingTarget * feetAlignmentValue;
            AddReward(agentController, feetAlignmentReward, "Feet Facing Target", nameof(rewardForFeetFacingTarget));
        }

        private void RewardForAverageBodyFacingTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            var bodyAlignmentValue = agentHandler.GetAverageBodyForwardAlignmentWithCubeForward();
            var bodyAlignmentReward = rewardForAverageBodyFacingTarget * bodyAlignmentValue;
            AddReward(agentController, bodyAlignmentReward, "Average Body Facing Target", nameof(rewardForAverageBodyFacingTarget));
        }

        private void RewardForCubeDistanceToTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            // The distance terms add a third gate, that the agent is at least halfway facing the
            // target.
            if (!agentHandler.IsHalfWayFacingTarget())
            {
                return;
            }

            var distance = agentHandler.GetCubeDistanceToTheTarget();
            // Maps distance linearly from 1 at zero to 0 at 3 or more; for example, a distance of
            // 1.5 gives 0.5, times 0.01 is 0.005.
            var normalized = Mathf.Clamp01(1f - distance / 3f);
            var finalReward = rewardForCubeDistanceToTarget * normalized;
            AddReward(agentController, finalReward, "Cube Distance To Target", nameof(rewardForCubeDistanceToTarget));
        }

        private void RewardForLeftFeetDistanceToTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            if (!agentHandler.IsHalfWayFacingTarget())
            {
                return;
            }

            var distance = agentHandler.GetLeftFootDistanceToTheTarget();
            // The same 3-unit linear falloff as the cube distance, measured from the left foot.
            var normalized = Mathf.Clamp01(1f - distance / 3f);
            var finalReward = rewardForLeftFeetDistanceToTarget * normalized;
            AddReward(agentController, finalReward, "Left Feet Distance To Target", nameof(rewardForLeftFeetDistanceToTarget));
        }

        private void RewardForRightFeetDistanceToTarget()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            if (!agentHandler.IsUpright(1f))
            {
                return;
            }

            if (!agentHandler.IsHalfWayFacingTarget())
            {
                return;
            }

            var distance = agentHandler.GetRightFootDistanceToTheTarget();
            // The same 3-unit linear falloff, measured from the right foot.
            var normalized = Mathf.Clamp01(1f - distance / 3f);
            var finalReward = rewardForRightFeetDistanceToTarget * normalized;
            AddReward(agentController, finalReward, "Right Feet Distance To Target", nameof(rewardForRightFeetDistanceToTarget));
        }

        private void RewardForOnlyAndAllFootCornersTouchingGround()
        {
            if (!agentHandler.OnlyFeetTouchingGround())
            {
                return;
            }

            var numFootCorners = agentHandler.GetNumFootCornersTouchingGround();
            // Requires every one of the eight corners, so seven corners pay nothing here even
            // though the graded corner term above pays 0.00875.
            if (numFootCorners != 8)
            {
                return;
            }

            var footCornersTouching = rewardOnlyAndAllFootCornersTouchingGround;
            AddReward(agentController, footCornersTouching, "Only Foot Corners Touching Ground", nameof(rewardOnlyAndAllFootCornersTouchingGround));
        }

        private void RewardForStandingUpright()
        {
            var incrementAmount = 0.2f;
            // i takes 1, 0.8 and about 0.6; the next value, about 0.4, ends the loop. The handler
            // is therefore tried with 1, 1.25 and about 1.67 in that order, and the first pass
            // pays and returns. Full weight is paid at i = 1; otherwise the weight is halved and
            // scaled by i cubed, giving 0.256 at i = 0.8 and 0.108 at i = 0.6 of the weight.
            for (var i = 1f; i >= 0.5f; i -= incrementAmount)
            {
                var currentUprightValue = 1f / i;
                if (agentHandler.IsStandingUpright(currentUprightValue))
                {
                    var reward = rewardStandingUpright;
                    // i starts at exactly 1f, so this exact comparison singles out only the first
                    // level.
                    if (i != 1)
                    {
                        reward /= 2f;
                        reward *= Mathf.Pow(i, 3f);
                    }
                    AddReward(agentController, reward, "Standing Upright", nameof(rewardStandingUpright));
                    return;
                }
            }
        }

        private void RewardForStandingUprightAndFacingTarget()
        {
            var incrementAmount = 0.2f;
            // Same three-level ladder as RewardForStandingUpright; with weight 10 the levels pay
            // 10, 2.56 and 1.08.
            for (var i = 1f; i >= 0.5f; i -= incrementAmount)
            {
                var currentUprightValue = 1f / i;
                if (agentHandler.IsStandingUprightAndFacingTarget(currentUprightValue))
                {
                    var reward = rewardStandingUprightAndFacingTarget;
                    if (i != 1)
                    {
                        reward /= 2f;
                        reward *= Mathf.Pow(i, 3f);
                    }
                    AddReward(agentController, reward, "Standing Upright And Facing Target", nameof(rewardStandingUprightAndFacingTarget));
                    return;
                }
            }
        }

        private void RewardForStandingUprightAndFacingTargetAndNearTarget()
        {
            var incrementAmount = 0.2f;
            // Same ladder again; with weight 100 the levels pay 100, 25.6 and 10.8.
            for (var i = 1f; i >= 0.5f; i -= incrementAmount)
            {
                var currentUprightValue = 1f / i;
                if (agentHandler.IsStandingUprightAndFacingTargetAndNearTarget(currentUprightValue))
                {
                    var reward = rewardStandingUprightAndFacingTargetAndNearTarget;
                    if (i != 1)
                    {
                        reward /= 2f;
                        reward *= Mathf.Pow(i, 3f);
                    }
                    AddReward(agentController, reward, "Standing Upright And Facing Target And Near Target", nameof(rewardStandingUprightAndFacingTargetAndNearTarget));
                    return;
                }
            }
        }

        /// <summary>
        /// The timeout check comes first, so an agent still alive when time runs out is interrupted
        /// rather than credited with a win. Otherwise a living agent wins and a dead one loses.
        /// </summary>
        private void HandleRewardAttemptEnd(GALVOTIAAgentController a)
        {
            // Tie
            if (roomController.timerTimeRemaining <= 0f)
            {
                agentController.EpisodeInterrupted();
                Debug.Log($"{agentController.AgentName} Agent Tie");
                return;
            }
            // Win
            if (!a.isDead)
            {
                AddReward(a, rewardWin, "Win", nameof(rewardWin));
                Debug.Log($"{agentController.AgentName} Agent Win");
                return;
            }

            // Lose
            AddReward(a, rewardLose, "Lose",  nameof(rewardLose));
            Debug.Log($"{agentController.AgentName} Agent Lose");

        }

        /// <summary>
        /// Registers every weight under its field name on each call, in both hooks, always before
        /// any term for that call is added.
        /// </summary>
        private void TrackAllRewards(GALVOTIAAgentController a)
        {
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForChestHeight, nameof(rewardForChestHeight));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForUprightUpperBody, nameof(rewardForUprightUpperBody));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForUprightLegs, nameof(rewardForUprightLegs));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardLimbTouchingGround, nameof(rewardLimbTouchingGround));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardOnlyFeetTouchingGround, nameof(rewardOnlyFeetTouchingGround));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardFlatFeetTouchingGround, nameof(rewardFlatFeetTouchingGround));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardFootCornerTouchingGround, nameof(rewardFootCornerTouchingGround));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForUpperBodyFacingTarget, nameof(rewardForUpperBodyFacingTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForLegsFacingTarget, nameof(rewardForLegsFacingTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForFeetFacingTarget, nameof(rewardForFeetFacingTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForAverageBodyFacingTarget, nameof(rewardForAverageBodyFacingTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForCubeDistanceToTarget, nameof(rewardForCubeDistanceToTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForLeftFeetDistanceToTarget, nameof(rewardForLeftFeetDistanceToTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardForRightFeetDistanceToTarget, nameof(rewardForRightFeetDistanceToTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardOnlyAndAllFootCornersTouchingGround, nameof(rewardOnlyAndAllFootCornersTouchingGround));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardStandingUpright, nameof(rewardStandingUpright));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardStandingUprightAndFacingTarget, nameof(rewardStandingUprightAndFacingTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardStandingUprightAndFacingTargetAndNearTarget, nameof(rewardStandingUprightAndFacingTargetAndNearTarget));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardWin, nameof(rewardWin));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardLose, nameof(rewardLose));
            agentHandler.totalRewardTracker.TrackRewardName(a, rewardTie, nameof(rewardTie));
        }

        /// <summary>
        /// HandleRewardAttemptEnd runs before KeepTrackOfTotalCumulativeReward, so the static
        /// totals are read after any win or lose reward has been given.
        /// </summary>
        protected override void RewardAttemptEnd(GALVOTIAAgentController a)
        {
            UpdateAgentCachedComponent(a);
            TrackAllRewards(a);
            HandleRewardAttemptEnd(a);
            KeepTrackOfTotalCumulativeReward();
        }

        /// <summary>
        /// Every term is evaluated every physics step and the results add up. With default weights,
        /// an agent passing all three standing checks at their first level gets 1 + 10 + 100 = 111
        /// from those terms alone in that step.
        /// </summary>
        protected override void RewardFixedUpdate(GALVOTIAAgentController a)
        {
            // cache the components
            UpdateAgentCachedComponent(a);
            TrackAllRewards(a);

            RewardForChestHeight();
            RewardForUprightUpperBody();
            RewardForUprightLegs();

            RewardForLimbTouchingTheGround();
            RewardForOnlyFeetTouchingGround();
            RewardForFlatFeetTouchingGround();
            RewardForFootCornersTouchingGround();

            RewardForUpperBodyFacingTarget();
            RewardForLegsFacingTarget();
            RewardForFeetFacingTarget();
            RewardForAverageBodyFacingTarget();
            RewardForCubeDistanceToTarget();
            RewardForLeftFeetDistanceToTarget();
            RewardForRightFeetDistanceToTarget();

            RewardForOnlyAndAllFootCornersTouchingGround();

            RewardForStandingUpright();
            RewardForStandingUprightAndFacingTarget();
            RewardForStandingUprightAndFacingTargetAndNearTarget();
        }
    }
}
