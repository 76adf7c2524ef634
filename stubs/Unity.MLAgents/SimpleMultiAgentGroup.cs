// Stand-in for ML-Agents' SimpleMultiAgentGroup: a team of agents sharing a group reward and episode ends.
using System.Collections.Generic;

namespace Unity.MLAgents
{
    public class SimpleMultiAgentGroup
    {
        readonly List<Agent> m_Agents = new List<Agent>();

        /// The group reward of the running group episode.
        public float GroupReward { get; private set; }

        public void RegisterAgent(Agent agent)
        {
            if (agent == null || m_Agents.Contains(agent))
                return;
            // A member of another group moves here; ML-Agents throws instead, until the agent is
            // unregistered from that group.
            agent.Group?.UnregisterAgent(agent);
            agent.Group = this;
            m_Agents.Add(agent);
        }

        public void UnregisterAgent(Agent agent)
        {
            if (!m_Agents.Remove(agent))
                return;
            if (agent.Group == this)
                agent.Group = null;
        }

        public void AddGroupReward(float reward) => GroupReward += reward;

        public void SetGroupReward(float reward) => GroupReward = reward;

        public void EndGroupEpisode()
        {
            foreach (var agent in m_Agents.ToArray())
                agent.EndEpisode();
            GroupReward = 0f;
        }

        public void GroupEpisodeInterrupted()
        {
            foreach (var agent in m_Agents.ToArray())
                agent.EpisodeInterrupted();
            GroupReward = 0f;
        }
    }
}
