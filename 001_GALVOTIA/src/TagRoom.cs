/*
 * Room controller for a tag game: agents named "Kai" go into a catcher group and all others into a
 * runner group. A tag gives catchers +1 and runners -1 as group rewards, updates per-agent reward
 * counters and calls Helper.ResetAttempt. If an attempt reaches cooldown without a tag, the
 * rewards go the other way. Each attempt start after the first ends both group episodes and
 * re-enables reward collection on every agent, while the tagged and didTagHappen flags carry the
 * outcome between these phases.
 */
using GALVOTIA;
using GALVOTIA.Scene;
using GALVOTIA.Video.V014;
using Sirenix.OdinInspector;
using Unity.MLAgents;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Tag Room
/// </summary>
public class TagRoom : RoomController
{
    public bool preventExploding = false;

    [Header("Tag Room Data")]
    public TagRewardDisplayController rewardDisplayController;
    private bool tagged = false;
    private SimpleMultiAgentGroup m_RunnerGroup;
    private SimpleMultiAgentGroup m_CatcherGroup;
    private bool didTagHappen = false;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void LateInitialize()
    {
        // A disabled room creates no groups and skips base initialization.
        if (RoomDisabled)
            return;

        m_RunnerGroup = new SimpleMultiAgentGroup();
        m_CatcherGroup = new SimpleMultiAgentGroup();
        foreach (var agent in Agents)
            (agent.AgentName == "Kai" ? m_CatcherGroup : m_RunnerGroup).RegisterAgent(agent);

        //Runner, synonymous with Albert
        //Catcher, synonymous with Kai
        
        foreach (var agent in Agents)
        {
            if(agent == null)
                Debug.Log("Agent is null in the RoomController", this.gameObject);
        }

        base.LateInitialize();
    }

    protected  override void OnPhaseCooldownStart()
    {
        base.OnPhaseCooldownStart();

        // TagHappened sets didTagHappen and each attempt start clears it, so the no-tag outcome
        // applies only to attempts that ended without a tag.
        if (!didTagHappen)
        {
            NoTagHappened();
        }
    }
    
    protected override void OnPhaseAttemptStart()
    {
        base.OnPhaseAttemptStart();
        ResetTagScene();

        didTagHappen = false;
        
        foreach (var agent in Agents)
        {
            agent.addingRewards = true;
        }
    }

    /// <summary>
    /// Happens when the catcher thinks they catch the rabbit.
    /// </summary>
    public void TagHappened()
    {
        tagged = true;

        m_RunnerGroup.AddGroupReward(-1);
        m_CatcherGroup.AddGroupReward(1);

        foreach (var agent in Agents)
        {
            // Agents named "Kai" are catchers; every other name counts as a runner and is the one
            // caught, so a tag scores the catcher up and the runner down, as the group rewards do.
            var tagRewardHandler = agent.GetHandlerOfType<TagRewardHandler>();
            if (agent.AgentName == "Kai")
            {
                tagRewardHandler.curRewards++;
            }
            else
            {
                agent.PlayRandomSoundEffect("hand");
                // Runners are removed only while global recording is on; otherwise they stay in
                // place.
                if(RoomManager.Instance.GlobalRecordingSettings.Recording)
                    agent.KillAgent();
                tagRewardHandler.curRewards--;
            }
            // Reward collection stays off for each agent until the next attempt start sets it back
            // to true.
            agent.addingRewards = false;
        }
        didTagHappen = true;

        UpdateRewardDisplay();
        Helper.ResetAttempt(false);
    }

    /// <summary>
    /// When the attempt has ended and no tag has happened. Runner should get a reward
    /// </summary>
    public void NoTagHappened()
    {
        foreach (var agent in Agents)
        {
            agent.KillAgent();
        }
        
        // If a tag already happened, the agents are still removed but no reward is given a second
        // time.
        if (tagged)
            return;
        
        m_RunnerGroup.AddGroupReward(1);
        m_CatcherGroup.AddGroupReward(-1);

        foreach (var agent in Agents)
        {
            var tagRewardHandler = agent.GetHandlerOfType<TagRewardHandler>();
            if(tagRewardHandler == null)
            {
                Debug.LogError($"No tag reward handler found on agent {agent.AgentName}. Are there warnings in the validator?", agent.gameObject);
            }
            if (agent.AgentName == "Kai")
            {
                agent.PlayRandomSoundEffect("hand");
                agent.KillAgent();
                tagRewardHandler.curRewards--;
            }
            else
            {
                tagRewardHandler.curRewards++;
            }
        }

        UpdateRewardDisplay();
    }

    public void UpdateRewardDisplay()
    {
        float totalAlbert = 0;
        // Counts are floats so the totals divide straight into per-team averages; two runners at 3
        // and 1 give 2 for Albert.
        float numOfAlberts = 0;
        float totalKai = 0;
        float numOfKai = 0;

        foreach (var agent in Agents)
        {
            var tagRewardHandler = agent.GetHandlerOfType<TagRewardHandler>();
            
            if (agent.AgentName == "Kai")
            {
                totalKai += tagRewardHandler.curRewards;
                numOfKai++;
            }
            else
            {
                totalAlbert += tagRewardHandler.curRewards;
                numOfAlberts++;
            }
        }

        totalAlbert /= numOfAlberts;
        totalKai /= numOfKai;

        rewardDisplayController.UpdateRewardDisplay(totalAlbert, totalKai);
    }

    private bool firstReset = true;
    public void ResetTagScene()
    {
        // The first attempt start only clears this flag, so group episodes are ended from the
        // second attempt on.
        if (firstReset)
        {
            firstReset = false; 
            return;
        }

        tagged = false;
        m_RunnerGroup.EndGroupEpisode();
        m_CatcherGroup.EndGroupEpisode();
        
        foreach (var agent in Agents)
        {
            agent.addingRewards = true;
        }
    }
}
