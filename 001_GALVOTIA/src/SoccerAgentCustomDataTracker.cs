/*
 * Accumulates per-agent soccer statistics and reports them. SetUp stores the handler and the
 * ML-Agents stats recorder and clears the totals. HandleFixedUpdateCustomDataCalculation adds one
 * step's ball and agent readings from the handler each time it is called.
 * SendCustomDataToTensorboard and GetCustomDataAsString turn the sums into per-step ratios and raw
 * totals. SetUp has to run before sending, since it is what fetches the recorder.
 */
using UnityEngine;
using Unity.MLAgents;

[System.Serializable]
public class SoccerAgentCustomDataTracker
{
	private StatsRecorder statsRecorder;
	
	[Header("Components")]
	public GALVOTIA.Video.V009.SoccerHandler soccerHandler;
	
	[Header("Soccer Agent Custom Data")]
	float _updateCounter;
	/// <summary>
	/// The getter reports 1 whenever the stored count is zero or below, so every division by it is
	/// by at least 1.
	/// </summary>
	public float updateCounter
	{
		get
		{
			return (_updateCounter <= 0) ? 1 : _updateCounter;
		}
		set { _updateCounter = value; }
	}
	
	//averaged at end
	public float totalAgentDistanceFromBall;
	//averaged at end
	public float totalAgentBehindBall;
	
	
	public float totalBallTravelDistance;
	public float totalBallMovementAlinementWithTargetGoal;
	public float totalBallMovementAlinementWithDefendGoal;

	//averaged at end
	public float totalAllyTeamControlBall; //the more often agents are in this state, the better they can work as a team


	public float totalCommunicationOn;

	public float kickedIntoOwnGoal;
	
	public void SetUp(GALVOTIA.Video.V009.SoccerHandler soccerHandler)
	{
		this.soccerHandler = soccerHandler;
		statsRecorder = Academy.Instance.StatsRecorder;
		ResetCustomData();
	}
	
	public void ResetCustomData()
	{
		updateCounter = 0;

		totalAgentDistanceFromBall = 0f;
		totalAgentBehindBall = 0f;

		totalBallTravelDistance = 0f;
		totalBallMovementAlinementWithTargetGoal = 0;
		totalBallMovementAlinementWithDefendGoal = 0f;

		totalAllyTeamControlBall = 0f;

		totalCommunicationOn = 0f;
	}

	public void HandleFixedUpdateCustomDataCalculation()
	{
		updateCounter++;

		totalAgentDistanceFromBall += soccerHandler.soccerBallData.AgentDistanceToBall;
		// This counts steps, not an amount: a step scores 1 when the alignment is positive, so
		// dividing by the step count gives a fraction between 0 and 1.
		totalAgentBehindBall += (soccerHandler.soccerBallData.AgentBallTargetGoalAlinement > 0) ? 1 : 0;

		totalBallTravelDistance += soccerHandler.soccerBallData.BallSpeed;
		// Steps where the ball moves at 0.05 or slower add no alignment. Faster steps add
		// alignment weighted by speed, so alignment 0.5 at speed 2 adds 1.
		if(soccerHandler.soccerBallData.BallSpeed > 0.05f)
		{
			totalBallMovementAlinementWithTargetGoal += (soccerHandler.targetGoalData.BallMovementAlinementWithGoal * soccerHandler.soccerBallData.BallSpeed);
			totalBallMovementAlinementWithDefendGoal += (soccerHandler.defendGoalData.BallMovementAlinementWithGoal * soccerHandler.soccerBallData.BallSpeed);
		}

		totalAllyTeamControlBall += (soccerHandler.soccerBallData.AllyTeamControlsBall ? 1 : 0);

		// Like the behind-ball counter, each step adds 1 while the handler reports the
		// communication collider on.
		totalCommunicationOn += soccerHandler.communcationColliderOn ? 1 : 0;
	}

	/// <summary>
	/// Each key is prefixed with the agent's name, so every agent gets its own series. Distance,
	/// behind-ball, ally-control and communication values are divided by the step count, while ball
	/// travel and both alignment sums are sent as raw totals.
	/// </summary>
	public void SendCustomDataToTensorboard(GALVOTIAAgentController agentController)
	{
		if (updateCounter == 0) return;
		
		//averages
		statsRecorder.Add(agentController.AgentName + "/Average Agent Distance From Ball", totalAgentDistanceFromBall / updateCounter);
		statsRecorder.Add(agentController.AgentName + "/Agent Behind Ball Ratio", totalAgentBehindBall / updateCounter);
		
		//totals
		statsRecorder.Add(agentController.AgentName + "/Total Ball Travel Distance", totalBallTravelDistance);
		statsRecorder.Add(agentController.AgentName + "/Average Ball Movement Alinement With Target Goal", totalBallMovementAlinementWithTargetGoal);
		statsRecorder.Add(agentController.AgentName + "/Average Ball Movement Alinement With Defend Goal", totalBallMovementAlinementWithDefendGoal);
		
		//averages
		statsRecorder.Add(agentController.AgentName + "/Ally Team Control The Ball Ratio", totalAllyTeamControlBall / updateCounter);
		
		//totals
		statsRecorder.Add(agentController.AgentName+ "/Communication On Ratio", totalCommunicationOn / updateCounter);
		// The own-goal count uses histogram aggregation instead of the default average.
		statsRecorder.Add(agentController.AgentName+ "/Kicked Into Own Goal", kickedIntoOwnGoal, StatAggregationMethod.Histogram);
	}

	public string GetCustomDataAsString()
	{
		if (updateCounter == 0) return "";
		
		string s = "";
		s += "<b>Soccer Agent Custom Data</b>\n";
		s += $"Update Counter: {updateCounter}\n";

		s += $"Average Agent Distance From Ball: {totalAgentDistanceFromBall / updateCounter}\n";
		s += $"Agent Behind Ball Ratio: {totalAgentBehindBall / updateCounter}" + "\n";

		s += "\n";
		
		s += $"Total Ball Travel Distance: {totalBallTravelDistance}\n";
		s += $"Average Ball Movement Alinement With Target Goal: {totalBallMovementAlinementWithTargetGoal}\n";
		s += $"Average Ball Movement Alinement With Defend Goal: {totalBallMovementAlinementWithDefendGoal}" + "\n";
		
		s += "\n";

		s += $"Ally Team Control The Ball Ratio: {totalAllyTeamControlBall / updateCounter}\n";

		s += $"Communication On Ratio: {totalCommunicationOn / updateCounter}\n";

		s += $"Previous Kicked Into Own Goal: {kickedIntoOwnGoal}\n";

		return s;
	}
}
