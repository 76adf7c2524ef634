using System;
using GALVOTIA.Agent;

/// <summary>
/// Class for storing data relating to each instantiated agent prototype
/// </summary>
[Serializable]
public class AgentPrototypesData
{
    public GALVOTIAAgentInfo AgentInfo;
    /// <summary>
    /// How many agents to create from this AgentInfo.
    /// </summary>
    public int NumberOfAgentsToSpawn;
}
