using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace GALVOTIA.Scene.Helpers
{
    /// <summary>
    /// Runs the phases of the RoomController on the same object, and is the only one that raises
    /// them through PhasePublisher. Others ask for a change through RoomControllerHelper.
    /// <para>Flow: RoomStart, AttemptStart, then per attempt AttemptEnd, AttemptCooldown and either
    /// the next AttemptStart or, once the room is marked as ending, RoomEnd.</para>
    /// </summary>
    public class RoomPhaseController : MonoBehaviour
    {
        [Tooltip("Seconds of AttemptCooldown before the next attempt starts, unless the reset is immediate.")]
        [SerializeField] private float attemptCooldownTime = 0.5f;

        private RoomController _room;

        /// <summary>
        /// Looked up lazily so it works even if it is called before this component's Awake.
        /// </summary>
        private RoomController Room
        {
            get
            {
                if (_room == null)
                    _room = GetComponent<RoomController>();
                return _room;
            }
        }

        /// <summary>
        /// True from a start or end request until the phases it raises are all out, so requests made
        /// meanwhile (a handler of the new AttemptStart, a kill during the cooldown, a timer that
        /// fires every step) are ignored.
        /// </summary>
        private bool isChangingPhase;

        private bool hasPlayedFallFromSky;

        #region Public API

        public Phases CurrentPhase { get; private set; } = Phases.RoomNotStarted;

        /// <summary>
        /// False while the room's fall-from-sky sequence plays; attempts are not counted before it
        /// is done. True when there is no sequence to play.
        /// </summary>
        public bool IsDoneWithFalling { get; private set; } = true;

        /// <summary>
        /// True once MarkRoomAsEnding was called, until the room is started again.
        /// </summary>
        public bool IsEndingRoom { get; private set; }

        /// <summary>
        /// Raises RoomStart, then the first AttemptStart. Ignored unless the room has not started yet
        /// or has ended.
        /// </summary>
        public void RequestStartRoom()
        {
            if (isChangingPhase || (CurrentPhase != Phases.RoomNotStarted && CurrentPhase != Phases.RoomEnd))
                return;

            isChangingPhase = true;
            IsEndingRoom = false;
            PlayFallFromSkyIfSet();

            RaisePhase(Phases.RoomStart);
            RaisePhase(Phases.AttemptStart);
            isChangingPhase = false;
        }

        /// <summary>
        /// The room ends after the current attempt: the cooldown is followed by RoomEnd instead of
        /// the next AttemptStart.
        /// </summary>
        public void MarkRoomAsEnding()
        {
            IsEndingRoom = true;
        }

        /// <summary>
        /// Ends the running attempt: raises AttemptEnd and ends every agent's episode, then raises
        /// AttemptCooldown, during which the agents stay where the attempt left them (debris, kills
        /// made by the timer). After the cooldown wait (none when resetImmediately) the room, its
        /// resettables and its agents are reset for the next AttemptStart, or RoomEnd follows when
        /// the room is marked as ending. Ignored outside an attempt and while an earlier request is
        /// still under way.
        /// </summary>
        public void RequestEndAttempt(bool resetImmediately)
        {
            if (isChangingPhase || CurrentPhase != Phases.AttemptStart)
                return;

            isChangingPhase = true;
            RaisePhase(Phases.AttemptEnd);
            // Episodes end while the timer still holds the time left in the attempt (reward
            // modules read it).
            foreach (var agent in Room.Agents)
                agent.EndAgentEpisode();
            RaisePhase(Phases.AttemptCooldown);

            if (resetImmediately)
                FinishCooldown();
            else
                Timing.RunCoroutine(_AttemptCooldown(), Segment.FixedUpdate);
        }

        #endregion

        #region Phases

        private void RaisePhase(Phases phase)
        {
            CurrentPhase = phase;
            PhasePublisher.RaiseEvent(phase, new RoomEventArgs(phase, Room));
            // The agents' attempts begin once the room has set the attempt up (targets, resets).
            if (phase == Phases.AttemptStart)
                foreach (var agent in Room.Agents)
                    agent.BeginAttempt();
        }

        /// <summary>
        /// The room resets first (attempt count, timer), then its resettables (spawn choosers among
        /// them), and the agents are put at new spawn points last.
        /// </summary>
        private void ResetRoomForNextAttempt()
        {
            var room = Room;
            room.ResetRoom();

            foreach (var resettable in room.GetComponentsInChildren<IResettable>())
                resettable.OnReset();

            foreach (var agent in room.Agents)
                agent.ResetAgent(room.GetNewAgentSpawnpoint(agent));
        }

        private IEnumerator<float> _AttemptCooldown()
        {
            yield return Timing.WaitForSeconds(attemptCooldownTime);

            // The room may have been destroyed during the wait.
            if (this == null)
                yield break;

            FinishCooldown();
        }

        private void FinishCooldown()
        {
            if (!IsEndingRoom)
                ResetRoomForNextAttempt();
            RaisePhase(IsEndingRoom ? Phases.RoomEnd : Phases.AttemptStart);
            isChangingPhase = false;
        }

        /// <summary>
        /// While recording with fall from sky on, the room's fall-from-sky sequence plays once, on
        /// the first start; IsDoneWithFalling turns true when its last pass is over.
        /// </summary>
        private void PlayFallFromSkyIfSet()
        {
            if (hasPlayedFallFromSky || !SessionType.IsRecording || !RoomManager.Instance.GlobalRecordingSettings.FallFromSky)
                return;

            var fallFromSkyController = GetComponentInChildren<FallFromSkyController>();
            if (fallFromSkyController == null)
                return;

            hasPlayedFallFromSky = true;
            IsDoneWithFalling = false;
            fallFromSkyController.PlaySequence(() => IsDoneWithFalling = true);
        }

        #endregion
    }
}
