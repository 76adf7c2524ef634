/*
 * Base for trigger plates pressed by agents. On entry, a non-trigger collider with a
 * GALVOTIAAgentController in its parents and no ignored tag presses the plate; when the plate is
 * not a toggle, leaving releases it. SetPressedState is the only place _isPressed changes: it
 * skips repeats, then calls the subclass hook, updates colour and animation, and plays a sound.
 * Each AttemptEnd phase event resets the plate to unpressed, and a plate with _endRoomOnPress ends
 * the room immediately when pressed.
 */
using System.Collections.Generic;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;
using UnityEngine;

namespace GALVOTIA.Scene.Entities
{
    /// <summary>
    /// Base class for activatable objects with visual and physical feedback
    /// Handles room ending triggers and visual state changes
    /// </summary>
    public abstract class PressurePlate : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] protected bool _isToggle = true;
        [SerializeField] protected bool _endRoomOnPress = false;
        [SerializeField] protected List<string> _tagsToIgnore = new();
        [SerializeField] protected Color _unpressedColor = new Color32(39, 118, 21, 255);
        [SerializeField] protected Color _pressedColor = new Color32(19, 19, 19, 255);
        
        [Header("Visual Feedback")]
        [SerializeField] protected Renderer _plateRenderer;
        [SerializeField] protected Animator _pressurePlateAnimator;
        
        [Header("Audio")]
        [SerializeField] protected bool _playSoundOnPress = true;
        [SerializeField] protected bool _playSoundOnLeave = true;

        protected bool _isPressed;
        protected Collider _collider;
        protected RoomController room;

        #region Abstract Methods
        
        protected abstract void OnButtonActivated();
        protected abstract void OnButtonDeactivated();

        #endregion

        #region Unity Lifecycle

        protected virtual void Awake()
        {
            _collider = GetComponent<Collider>();
            // Forced to a trigger so agents pass over the plate and trigger events fire instead of
            // collisions.
            _collider.isTrigger = true;
            
            room = GetComponentInParent<RoomController>();
            
            // Subscribed in Awake and removed in OnDestroy, so a disabled plate still resets at
            // attempt end.
            PhasePublisher.Subscribe(Phases.AttemptEnd, HandleAttemptEnd);
            
            // Find renderer if not set
            if (_plateRenderer == null)
            {
                _plateRenderer = GetComponentInChildren<Renderer>();
            }
            
            // Initialize visual state
            SetVisualState(false);
        }

        protected virtual void OnDestroy()
        {
            PhasePublisher.Unsubscribe(Phases.AttemptEnd, HandleAttemptEnd);
        }

        #endregion

        #region Trigger Handling

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (ShouldIgnoreCollision(other)) return;
            
            // Only trigger on first contact
            if (!_isPressed)
            {
                // Entry while already pressed does nothing, so a second agent, or a toggle that
                // stays down, neither repeats the hooks nor ends the room twice.
                SetPressedState(true);
                
                // Handle room ending
                if (_endRoomOnPress)
                {
                    var room = GetComponentInParent<RoomController>();
                    // Immediately marks the room as ending and requests the end of the current
                    // attempt at once, rather than after it finishes.
                    room?.Helper.EndRoom(RoomControllerHelper.EndType.Immediately);
                }
            }
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            // Toggle plates return before any release, so they stay down until ResetButton,
            // TogglePressurePlate or the next attempt end.
            if (_isToggle || ShouldIgnoreCollision(other)) return;
            
            // Only release if toggle mode is disabled
            SetPressedState(false);
        }

        protected virtual bool ShouldIgnoreCollision(Collider other)
        {
            // Ignores other triggers, tagged exceptions and anything without an agent controller
            // above it, so only agent bodies press the plate.
            return other.isTrigger || _tagsToIgnore.Contains(other.tag) || other.GetComponentInParent<GALVOTIAAgentController>() == null;
        }

        #endregion

        #region State Management

        protected virtual void SetPressedState(bool pressed)
        {
            // Repeated calls return here, so ResetButton on an unpressed plate fires no hook,
            // animation or sound.
            if (_isPressed == pressed) return;
            _isPressed = pressed;
            
            if (_isPressed)
            {
                OnButtonActivated();
                SetVisualState(true);
                PlaySound(_playSoundOnPress, SoundProfile.Instance?.button1);
            }
            else
            {
                OnButtonDeactivated();
                SetVisualState(false);
                PlaySound(_playSoundOnLeave, SoundProfile.Instance?.button2);
            }
        }

        protected virtual void SetVisualState(bool pressed)
        {
            if (_plateRenderer != null)
            {
                // Renderer.material gives this renderer its own material instance, so the colour
                // change does not spread to other plates sharing the asset.
                _plateRenderer.material.color = pressed ? _pressedColor : _unpressedColor;
            }

            if (_pressurePlateAnimator != null)
            {
                _pressurePlateAnimator.Play(pressed ? "DownPressurePlate" : "UpPressurePlate");
            }
        }

        protected virtual void PlaySound(bool shouldPlay, AudioSource audioSource)
        {
            // Needs the per-call flag, audio enabled in the global recording settings, and a clip
            // from the sound profile; a missing RoomManager or SoundProfile instance just skips
            // the sound.
            if (shouldPlay && 
                RoomManager.Instance?.GlobalRecordingSettings.UseAudio == true &&
                audioSource != null)
            {
                audioSource.Play();
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Resets the pressure plate to its default state (unpressed).
        /// Automatically called at the end of each training attempt.
        /// </summary>
        public virtual void ResetButton() => SetPressedState(false);

        /// <summary>
        /// Manually toggles the state of a toggleable pressure plate.
        /// Only works if the plate was configured as toggleable in the inspector.
        /// </summary>
        public virtual void TogglePressurePlate()
        {
            if (_isToggle) SetPressedState(!_isPressed);
        }
        
        /// <summary>
        /// Returns whether the pressure plate is currently pressed
        /// </summary>
        public bool IsPressed() => _isPressed;

        #endregion

        protected virtual void HandleAttemptEnd(RoomEventArgs args) => ResetButton();
    }
}
