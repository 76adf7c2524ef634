/*
 * Declares no members, so it behaves exactly as RewardModule does.
 */
using UnityEngine;

public class DirectionReward : RewardModule
{
}
