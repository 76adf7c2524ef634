using System;
using GALVOTIA.Recording.Replay;
using UnityEngine;

/// <summary>
/// Tutorial pressure plate which will animate upon interaction with an GALVOTIAAgentController
/// </summary>
public class PressurePlateExample : PressurePlateBase
{
	[field: SerializeField] public float RewardMultiplier { get; private set; } = 1f;
	public Color startColor = new Color(33 / 255f, 87 / 255f, 22 / 255f);
	public Color endColor = new Color(25 / 255f, 25 / 255f, 25 / 255f);
	[field: SerializeField] public bool TargetHit { get; private set; }
	[SerializeField] public RoomController roomController;
	public int idx;

	private void Start()
	{
		GetComponent<Renderer>().material.color = startColor;
	}
	protected override void OnPress()
	{
	}

	protected override void OnRelease()
	{
	}

	private void OnEnable()
	{
		// Reset once the agents are back on their spawns: through the cooldown an agent still on the
		// plate would press it again.
		PhasePublisher.Subscribe(Phases.AttemptStart, OnAttemptStart);
	}

	private void OnAttemptStart()
	{
		ResetPressurePlate();
	}

	private void OnTriggerEnter(Collider col)
	{
		// Any collider tagged "bodypart" counts, so one agent can hit the plate through several
		// limbs in the same step.
		if (col.gameObject.CompareTag("bodypart"))
		{
			// Captured before ReachTarget sets TargetHit, so the sound plays only on the first hit
			// since the last reset.
			bool alreadyHit = TargetHit;

			ReachTarget();
			foreach (var target in roomController.Targets)
				if (target.pressurePlateExample == this)
					target.isHit = true;

			// Assumes every "bodypart" sits under an GALVOTIAAgentController; one without it
			// throws here.
			string agentName = col.gameObject.GetComponentInParent<GALVOTIAAgentController>().AgentName;
			TargetEventData eventData = new TargetEventData(RewardMultiplier, idx, agentName);
			roomController.AgentEventPublish(eventData);

			if (RoomManager.Instance.GlobalRecordingSettings.UseAudio && !alreadyHit)
			{
				// Range with int bounds excludes the upper bound, so this picks 1 or 2 with even
				// odds.
				if (UnityEngine.Random.Range(1, 3) == 1)
				{
					SoundProfile.Instance.button1.Play();
				} else
				{
					SoundProfile.Instance.button2.Play();
				}
			}
		}
	}

	private void ReachTarget()
	{
		// Disabling the collider stops further enters until ResetPressurePlate turns it back on.
		GetComponent<BoxCollider>().enabled = false;
		GetComponent<Renderer>().material.color = endColor;
		GetComponent<Animator>().Play("DownPressurePlate");
		TargetHit = true;
	}

	public void ResetPressurePlate()
	{
		// The up animation plays only if the plate went down, so an untouched plate does not pop
		// up.
		if (TargetHit)
		{
			GetComponent<Animator>().Play("UpPressurePlate");
		}
		TargetHit = false;
		foreach (var target in roomController.Targets)
			if (target.pressurePlateExample == this)
				target.isHit = false;
		GetComponent<Renderer>().material.color = startColor;
		GetComponent<BoxCollider>().enabled = true;
	}
}
