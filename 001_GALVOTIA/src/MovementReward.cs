/*
 * Each observation rewards twice the progress made toward the closest target, so moving 0.05
 * closer adds 0.1 and moving away subtracts.
 */
using UnityEngine;

public class MovementReward : RewardModule
{
    #region Variables
    [Header("Rewards")]
    [SerializeField] private float rewardMovement = 2f;
    #endregion

    #region UnityMethods
    #endregion

    #region Methods
    protected override void RewardObservation(GALVOTIAAgentController a)
    {
        TargetHandler targetHandler = a.GetHandlerOfType<TargetHandler>();
        AddReward(a, targetHandler.TargetDistanceDifference * rewardMovement);
    }
    #endregion
}
