using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using GALVOTIA.Scene.Helpers;
using GALVOTIA.Recording.Replay;
using Sirenix.OdinInspector;

public abstract class PressurePlateBase : MonoBehaviour
{
	/// <summary>
	/// Odin describes these types, but the press logic below reads IsToggle, not pressType.
	/// </summary>
	protected enum PressType {Single, Hold, Toggle}
	[SerializeField] protected PressType pressType;
	[Header("isToggle means it's 1 way button, !isToggle means it's a 2 way button")]
	public bool IsToggle = false;
	[SerializeField] protected List<string> tagsToIgnore;
	public bool playSoundOnPress = true;
	public bool playSoundOnLeave = true;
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
	/// Subclasses must supply these, but the base class never calls them.
	/// </summary>
	protected abstract void OnPress();
	protected abstract void OnRelease();

    void Awake()
    {
        // Subscribed in Awake, removed in OnDisable; a plate disabled and then re-enabled stops
        // resetting at attempt end.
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

	/// <summary>
	/// The first child renderer is the plate surface; the root's own renderer is skipped.
	/// </summary>
	void Start()
	{
		// Find the child renderer
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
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

	private void HandlePress(Collider other)
	{
		if (!other.isTrigger && !isPressed && !tagsToIgnore.Contains(other.tag))
		{
			if (other.GetComponent<GALVOTIAAgentController>() != null)
			{
			}
		}
	}

	// Reset button to unpressed state
	public void ResetButton()
	{
        // Deactivated events fire only if the plate was down, so resetting an idle plate has no
        // side effects.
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
		// OnTriggerStay lets an agent already on the plate press it again right after a reset,
		// without having to leave and re-enter.
		if (!other.isTrigger && !isPressed && !tagsToIgnore.Contains(other.tag) && other.GetComponent<GALVOTIAAgentController>() != null) // Use !isTrigger to only detect non-trigger collisions
		{
			isPressed = true;
			InvokeActivatedEvents();
			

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
		// If it's a toggle, the button stays on
		if (IsToggle)
		{
			return;
		}
		// If it's not a toggle, the button turns back off
		if (!other.isTrigger && isPressed && !tagsToIgnore.Contains(other.tag)) // Use !isTrigger to only detect non-trigger collisions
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

	/// <summary>
	/// Toggles the state of the pressure plate.
	/// If the pressure plate is not a toggle, it does nothing.
	/// If the pressure plate is a toggle, it changes the state of the plate and triggers the appropriate actions.
	/// </summary>
	public void TogglePressurePlate()
	{
		// If it's not a toggle then it is 1 directional, so do nothing
		if (!IsToggle) return;

		// If it is a toggle, it's 2 directional
		isPressed = !isPressed; // Toggle the pressed state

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

        /// <summary>
        /// Invokes the events associated with the plate being activated.
        /// => If the recording setting is on, it invokes the onRecordingPressurePlateActivated event
        /// => If the recording setting is off, it invokes the onNotRecordingPressurePlateActivated event.
        /// => Invokes the onPressurePlateActivated event in any case.
        /// </summary>
        private void InvokeActivatedEvents()
	{
		if (RoomManager.Instance.GlobalRecordingSettings.Recording) onRecordingPressurePlateActivated.Invoke();
		else onNotRecordingPressurePlateActivated.Invoke();

		onPressurePlateActivated.Invoke();
	}

/// <summary>
/// Invokes the events associated with the plate being deactivated.
/// If the recording setting is on, it invokes the onRecordingPressurePlateDeactivated event.
/// If the recording setting is off, it invokes the onNotRecordingPressurePlateDeactivated event.
/// It also invokes the onPressurePlateDeactivated event.
/// </summary>
private void InvokeDeactivatedEvents()
	{
		if (RoomManager.Instance.GlobalRecordingSettings.Recording) onRecordingPressurePlateDeactivated.Invoke();
		else onNotRecordingPressurePlateDeactivated.Invoke();

		onPressurePlateDeactivated.Invoke();
	}

    /// <summary>
    /// Use this method in events to signal to the agent it has reached a plate, rewarding it.
    /// </summary>
    public void NotifyAgentPlateActivated()
    {
        TargetEventData eventData = new TargetEventData(0f, 0, "");
        GetComponentInParent<RoomController>().AgentEventPublish<TargetEventData>(eventData);
    }
	public void button1SoundProfile() {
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

    #region Odin
    private string Odin_GetPressTypeDescription()
    {
        // Text for the inspector; an unknown value gives an empty description.
        switch (pressType)
        {
            case PressType.Single:
                return "This press type will make the button trigger one time only.";
            case PressType.Hold:
                return "This press type will make the button trigger when pressed, and it will release when nothing is on top of it.";
            case PressType.Toggle:
                return "This press type will make the button trigger when pressed, and it will stay pressed until it is released and then pressed again.";
            default:
                return "";
        }
    }
    #endregion
}
