/*
 * Declares a RewardModule subclass with no members, so it behaves exactly as its base class.
 */
using UnityEngine;

public class TagCatcherRewards : RewardModule
{
    
}
