/*
 * Two-agent boxing room that keeps a rolling scoreboard of which agent, Albert or Kai, dealt more
 * hit force in each attempt. At every AttemptEnd phase it scores the finished attempt from each
 * BoxingHandler's cumulativeReward, then recomputes both win rates from the scoreboard. Agents are
 * found by name in Start and their handlers in LateInitialize, so scoring needs LateInitialize to
 * have run.
 */
using GALVOTIA.Agent.Humanoid;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoxingRoom : RoomController
{
    [Header("References")]
    public DigitalTimer winRateAlbert;
    public DigitalTimer winRateKai;

    /// <summary>
    /// Holds 1 for an Albert win and 0 for a Kai win, oldest first, with at most 15 entries.
    /// </summary>
    public List<int> scoreboard = new List<int>();

    private GALVOTIAAgentController albert, kai;
    private BoxingHandler albertBH, kaiBH;
    private AgentRigHumanoid rig;

    /// <summary>
    /// Both rates read 1 until the scoreboard has an entry.
    /// </summary>
    private float albertWinRateValue = 1;
    private float kaiWinRateValue = 1;
    private bool firstReset = true;

    protected override void OnEnable()
    {
        base.OnEnable();
        PhasePublisher.Subscribe(Phases.AttemptEnd, OnAttemptEnd);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PhasePublisher.Unsubscribe(Phases.AttemptEnd, OnAttemptEnd);
    }

    private void OnAttemptEnd(RoomEventArgs args)
    {
        AssignWinner();
        UpdateWinRateDisplay();
    }

    protected override void Start()
    {
        // Exactly two agents are required, and this is checked before base.Start runs.
        if (Agents.Count != 2)
        {
            throw new Exception("BoxingRoom is designed for two Agent!");
        }

        albert = Helper.GetAgentsByName("Albert")[0];
        kai = Helper.GetAgentsByName("Kai")[0];

        base.Start();
    }

    /// <summary>
    /// Handlers register as the agents initialize, which ends after Start, so they are looked up
    /// here.
    /// </summary>
    protected override void LateInitialize()
    {
        albertBH = albert.GetHandlerOfType<BoxingHandler>();
        kaiBH = kai.GetHandlerOfType<BoxingHandler>();
        base.LateInitialize();
    }

    public void UpdateWinRateDisplay()
    {
        if (scoreboard.Count > 0)
        {
            // With entries [1, 1, 0], Albert's rate is 2/3 and Kai's is 1/3; ties are never
            // stored, so the two rates sum to 1 once any entry exists.
            int albertWinCount = scoreboard.Count(element => element == 1);
            int kaiWinCount = scoreboard.Count(element => element == 0);

            // Calculate win rates
            albertWinRateValue = (float)albertWinCount / scoreboard.Count;
            kaiWinRateValue = (float)kaiWinCount / scoreboard.Count;
        }

        if (RoomManager.Instance.GlobalMimicLearningSettings.EnableMimicLearning)
        {
            if (albertWinRateValue == 1 || kaiWinRateValue == 1)
            {
                if (!albert.MimicLearning.usingFinalModel)
                {
                    if (kai.MimicLearning.usingFinalModel) { }
                }
            }
        }
    }

    public void AssignWinner()
    {
        // The first AttemptEnd is not scored and leaves the handlers' totals untouched.
        if (firstReset)
        {
            firstReset = false;
            return;
        }

        // The agent that dealt more hit force this round wins it; a tie is no entry.
        if (albertBH.cumulativeReward != kaiBH.cumulativeReward)
            scoreboard.Add(albertBH.cumulativeReward > kaiBH.cumulativeReward ? 1 : 0);
        // Totals are cleared after each scored attempt, tie or not, so the next attempt starts
        // from zero.
        albertBH.cumulativeReward = kaiBH.cumulativeReward = 0f;
    
        // Adding a 16th entry pushes out the oldest, which keeps only the last 15 attempts.
        if (scoreboard.Count > 15)
        {
            scoreboard.RemoveAt(0);
        }
    }
}
