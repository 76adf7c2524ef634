/*
 * Pressure plate that agents press by resting on it. A press fires UnityEvents split by whether
 * recording is on, recolours a child renderer, plays plate animations and sounds, and can end the
 * room. OnTriggerStay presses it, OnTriggerExit releases it unless IsToggle is set,
 * TogglePressurePlate flips a toggle plate from events, and ResetButton releases it at each
 * attempt end. isPressed makes each press and release fire its events once, and presser records
 * the collider that pressed, so only that collider can release it.
 */
using System.Collections.Generic;
using GALVOTIA.Scene.Helpers;
using UnityEngine;
using UnityEngine.Events;

public class UniversalPressurePlate : MonoBehaviour
{
	/// <summary>
	/// When true, walking off never releases the plate; only TogglePressurePlate or ResetButton do.
	/// </summary>
	[Header("isToggle means it's 1 way button, !isToggle means it's a 2 way button")]
	public bool IsToggle = false;
	public bool playSoundOnPress = true;
	public bool playSoundOnLeave = true;
	public List<string> tagsToIgnore;
	[SerializeField] private bool endRoomOnPress = false;
	//change events
	public UnityEvent onPressurePlateActivated;
	public UnityEvent onPressurePlateDeactivated;
	public UnityEvent onRecordingPressurePlateActivated;
	public UnityEvent onRecordingPressurePlateDeactivated;
	public UnityEvent onNotRecordingPressurePlateActivated;
	public UnityEvent onNotRecordingPressurePlateDeactivated;
	public Color unpressedColor = new Color32(39, 118, 21, 255);
	public Color pressedColor = new Color32(19, 19, 19, 255);
	private Renderer plateRenderer;
	public Animator pressurePlateAnimator;
	private bool isPressed;
	/// <summary>
	/// Collider that caused the current press; compared on exit.
	/// </summary>
	private Collider presser;

	void OnEnable()
	{
		// Subscribed in OnEnable and removed in OnDisable, so a re-enabled plate still resets at
		// attempt end.
		PhasePublisher.Subscribe(Phases.AttemptEnd, AttemptEndHandler, true);
	}

	void OnDisable()
	{
		PhasePublisher.Unsubscribe(Phases.AttemptEnd, AttemptEndHandler);
	}

	private void AttemptEndHandler(RoomEventArgs args)
	{
		ResetButton();
	}

	void Start()
	{
		// Find the child renderer
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		// GetComponentsInChildren includes this object's own renderer, so that one is skipped and
		// the first renderer on a child is coloured.
		foreach (Renderer renderer in renderers)
		{
			if (renderer.gameObject != this.gameObject)
			{
				plateRenderer = renderer;
				plateRenderer.material.color = unpressedColor; // Set initial color
				break;
			}
		}
	}	

	public void ResetButton()
	{
		// An unpressed plate fires no deactivated events and keeps its look.
		if (isPressed)
		{
			isPressed = false;
			InvokeDeactivatedEvents();
			if (plateRenderer != null)
			{
				plateRenderer.material.color = unpressedColor;
			}
			if (pressurePlateAnimator != null)
			{
				pressurePlateAnimator.Play("UpPressurePlate");
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		// Only non-trigger colliders with an GALVOTIAAgentController on the same object press the
		// plate; an agent part without it does nothing.
		if (!other.isTrigger && !isPressed && !tagsToIgnore.Contains(other.tag) && other.GetComponent<GALVOTIAAgentController>() != null) // Use !isTrigger to only detect non-trigger collisions
		{
			// OnTriggerStay runs every physics step while a collider overlaps, so this flag stops
			// repeat events, and after ResetButton an agent still on the plate presses it again on
			// the next step.
			isPressed = true;
			presser = other;

			InvokeActivatedEvents();
			// The room end is requested after the activated events and before the colour,
			// animation and sound changes.
			if (endRoomOnPress)
				GetComponentInParent<RoomController>().Helper.EndRoom(RoomControllerHelper.EndType.Immediately);


			if (plateRenderer != null)
			{
				plateRenderer.material.color = pressedColor;
			}
			if (pressurePlateAnimator != null)
			{
				pressurePlateAnimator.Play("DownPressurePlate");
			}

			if (playSoundOnPress)
			{
				button1SoundProfile();
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (IsToggle)
		{
			return;
		}
		// Only the collider that pressed the plate turns it off by leaving.
		if (!other.isTrigger && isPressed && !tagsToIgnore.Contains(other.tag) && other == presser) // Use !isTrigger to only detect non-trigger collisions
		{
			isPressed = false;
			InvokeDeactivatedEvents();
			if (plateRenderer != null)
			{
				plateRenderer.material.color = unpressedColor;
			}
			if (pressurePlateAnimator != null)
			{
				pressurePlateAnimator.Play("UpPressurePlate");
			}
			if (playSoundOnLeave)
			{
				button2SoundProfile();
			}
		}
	}

	public bool IsPressed()
	{
		return isPressed;
	}

	public void TogglePressurePlate()
	{
		// If it's not a toggle then it is 1 directional, so do nothing
		if (!IsToggle) return;

		// If it is a toggle, it's 2 directional
		isPressed = !isPressed; // Toggle the pressed state

		// Toggling changes the look and fires events but plays no sound and leaves presser
		// unchanged.
		if (isPressed)
		{
			InvokeActivatedEvents();
			if (plateRenderer != null)
			{
				plateRenderer.material.color = pressedColor;
			}
			if (pressurePlateAnimator != null)
			{
				pressurePlateAnimator.Play("DownPressurePlate");
			}
		}
		else
		{
			InvokeDeactivatedEvents();
			if (plateRenderer != null)
			{
				plateRenderer.material.color = unpressedColor;
			}
			if (pressurePlateAnimator != null)
			{
				pressurePlateAnimator.Play("UpPressurePlate");
			}
		}
	}

	void InvokeActivatedEvents()
	{
		// The recording-specific event fires first, then the general one in either case.
		if (RoomManager.Instance.GlobalRecordingSettings.Recording) onRecordingPressurePlateActivated.Invoke();
		else onNotRecordingPressurePlateActivated.Invoke();

		onPressurePlateActivated.Invoke();
	}

	void InvokeDeactivatedEvents()
	{
		if (RoomManager.Instance.GlobalRecordingSettings.Recording) onRecordingPressurePlateDeactivated.Invoke();
		else onNotRecordingPressurePlateDeactivated.Invoke();

		onPressurePlateDeactivated.Invoke();
	}

	public void NotifyAgentPlateActivated()
	{
		// Publishes a target event with a zero reward multiplier, index 0 and an empty agent name
		// to the parent room's agents.
		TargetEventData eventData = new TargetEventData(0f, 0, "");
		GetComponentInParent<RoomController>().AgentEventPublish<TargetEventData>(eventData);
	}
	public void button1SoundProfile() {
		// Sound plays only when audio is enabled globally and the clip source is assigned.
		if (RoomManager.Instance.GlobalRecordingSettings.UseAudio && SoundProfile.Instance.button1 != null)
		{
			SoundProfile.Instance.button1.Play();
		}
	}
	public void button2SoundProfile() {
		if (RoomManager.Instance.GlobalRecordingSettings.UseAudio && SoundProfile.Instance.button2 != null)
		{
			SoundProfile.Instance.button2.Play();
		}
	}
}
