/*
 * Applies -5 every physics step while the agent's root is more than 10 units below its spawn
 * height, for example a spawn at 2 and a current height of -9.
 */
using UnityEngine;

public class FellOffReward : RewardModule
{
    [SerializeField] private float rewardFellOff = -5;
    [SerializeField] private float minYRelativeToSpawn = -10;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        var spawnY = a.GetHandlerOfType<ChestHandler>().AgentSpawnPosition[1];
        if (a.transform.position[1] - spawnY < minYRelativeToSpawn)
        {
            AddReward(a, rewardFellOff);
        }
    }
}
