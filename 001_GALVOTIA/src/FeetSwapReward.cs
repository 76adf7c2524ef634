/// <summary>
/// Declares no members, so it behaves exactly as RewardModule does.
/// </summary>
public class FeetSwapReward : RewardModule
{
}
