/*
 * Shows the room's attempt number, refreshed on every AttemptStart phase event, plus a manual
 * offset changed by Increment and Decrement. Freeze stops updates. When the global
 * FrozenAttemptCounter setting is on, the display shows a fixed value and stays frozen until
 * Unfreeze is called.
 */
using GALVOTIA.Scene;
using TMPro;
using UnityEngine;

namespace GALVOTIA.Scene.Entities
{
    /// <summary>
    /// Attempt Counter in charge of displaying the current attempt in the room at a specific point in time.
    /// </summary>
    public class AttemptCounter : TextDisplay
    {
        private RoomController room;
        /// <summary>
        /// Added to AttemptCount before display; e.g. a count of 12 with nudgeAmount -2 shows 10.
        /// </summary>
        public int nudgeAmount = 0;
        private bool isFrozen;

        private void OnEnable()
        {
            PhasePublisher.Subscribe(Phases.AttemptStart, UpdateText);
        }

        private void OnDisable()
        {
            PhasePublisher.Unsubscribe(Phases.AttemptStart, UpdateText);
        }

        private void Start()
        {
            room = GetComponentInParent<RoomController>(); 
        }
        
        private void UpdateText(RoomEventArgs args)
        {
            // Falls back to the event's room when Start found no RoomController among the parents.
            if (!room)
            {
                AssignRoom(args.RoomController);
            }

            if (!isFrozen)
            {
                if (RoomManager.Instance.GlobalRecordingSettings.FrozenAttemptCounter)
                {
                    // Setting the flag here makes the fixed value stick: later events skip the
                    // whole block until Unfreeze clears it.
                    isFrozen = true;
                    DisplayText(RoomManager.Instance.GlobalRecordingSettings.FrozenAttemptValue.ToString());
                    return;
                }
                
                int currentAttempt = args.RoomController.AttemptCount + nudgeAmount;
                DisplayText(currentAttempt.ToString());
            }
        }
        
        private void AssignRoom(RoomController roomController)
        {
            room = roomController;
        }

        public void Freeze()
        {
            isFrozen = true;
        }

        public void Unfreeze()
        {
            isFrozen = false;
        }

        public void Increment()
        {
            nudgeAmount++;
        }

        public void Decrement()
        {
            nudgeAmount--;
        }
    }
}
