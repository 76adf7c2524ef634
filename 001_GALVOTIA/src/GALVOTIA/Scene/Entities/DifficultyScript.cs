/*
 * Displays a level derived from the room's attempt count on every AttemptStart event, unless
 * frozen.
 */
using System;
using UnityEngine;

namespace GALVOTIA.Scene.Entities
{
    public class DifficultyScript : TextDisplay
    {
        private RoomController room;
        private bool isFrozen;

        /// <summary>
        /// Subscribed only while enabled, so a disabled display keeps its last value.
        /// </summary>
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
            if (!room)
            {
                AssignRoom(args.RoomController);
            }
            
            if (!isFrozen)
            {
                // Integer division steps the level once per thousand attempts: counts 0 to 999
                // show 1, and 1000 to 1999 show 2.
                var val = (args.RoomController.AttemptCount / 1000) + 1;
                DisplayText(val.ToString());
            }
        }
        
        private void AssignRoom(RoomController roomController)
        {
            room = roomController;
        }
    }
}
