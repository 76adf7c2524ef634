/*
 * Resets a room's tagged Resettable objects on each reset call, choosing between two modes by
 * attempt number. On attempts that are a nonzero multiple of attemptInterval, it moves every
 * object to a random pose from the SpawnChooser and wakes sleeping bodies a frame later. On other
 * attempts it calls ResetObject on each. The list is filled in Awake only when
 * shouldRandomizeSidelineObjects is set, so with it off both modes act on an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Sirenix.Utilities;
using UnityEngine;

namespace GALVOTIA.Scene
{
    public class TrainingResetter : MonoBehaviour, IResettable
    {
        [SerializeField, VideoConfig("AI", false)] private bool shouldRandomizeSidelineObjects = false;
        
        [Tooltip("On every nth attempt, this training resetter will trigger. eg: if set to 2, every other attempt will reset these objects.")]
        [SerializeField] private int attemptInterval = 0;

        [Tooltip("The ids to target for this resettable. eg: setting to 'cones' will target resettables with the 'cones' id")]
        [SerializeField] private string[] resettableIds;
        
        private SpawnChooser spawnChooser;
        private List<Resettable> resettables = new List<Resettable>();
        private RoomController room;

        private void Awake()
        {
            room = GetComponentInParent<RoomController>(); 
            if (shouldRandomizeSidelineObjects)
            {
                // Initialize resettables from children and set SpawnChooser
                room.GetComponentsInChildren<Resettable>(true).ForEach(r =>
                {
                    // Matches by id against resettableIds, including inactive children, and
                    // switches each match into training randomization.
                    if (resettableIds.Contains(r.resettableId))
                    {
                        r.EnableTrainingRandomization(true);
                        resettables.Add(r);
                    }
                });
            }

            spawnChooser = GetComponent<SpawnChooser>();
        }

        public void OnReset()
        {
            if (!room)
            {
                room = GetComponentInParent<RoomController>(); 
            }

            // With attemptInterval 3, attempts 3, 6 and 9 randomize while 0, 1, 2 and 4 use
            // ResetObject; a value of 0 or less turns randomizing off.
            if (attemptInterval > 0 && room.AttemptCount != 0 && room.AttemptCount % attemptInterval == 0)
            {
                Timing.RunCoroutine(_TrainingResetObjs());
                return;
            }
            
            foreach (var resettable in resettables)
            {
                resettable.ResetObject();
            }
        }

        private IEnumerator<float> _TrainingResetObjs()
        {
            List<SleepingRigidbody> srbs = new List<SleepingRigidbody>();
            
            foreach (Resettable resettable in resettables)
            {
                resettable.StopVelocity();
                spawnChooser.MoveObjectToRandomPositionAndRotation(resettable.transform);
                if (resettable.TryGetComponent(out SleepingRigidbody srb))
                {
                    srbs.Add(srb);
                }
            }
            
            // Waking is deferred one frame, until after all objects have been moved.
            yield return Timing.WaitForOneFrame;
            
            foreach (var srb in srbs)
            {
                srb.WakeUp();
            }
            
            yield return 0f;
        }
    }
}
