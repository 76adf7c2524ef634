/*
 * Scripted room-end sequence run as a MEC coroutine that overrides RoomEndSequencer._DoEndRoom.
 * For room one it waits, starts shrinking the arena floor, then after a further delay hides the
 * floor and kill box, switches to the second camera and tweens the second room's volume weight up,
 * and finally removes the darkness object and tweens the weight back to zero. For room two it
 * releases the listed rigidbodies one by one, 0.1 s apart.
 */
using System.Collections.Generic;
using GALVOTIA.Scene;
using DG.Tweening;
using MEC;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingRoomEndSequencer : RoomEndSequencer
    {
        private FightingRoomController roomController;

        public GameObject room1Cam;
        public GameObject room2Cam;
        public GameObject killBox;
        public GameObject room1Darkness;
        public GameObject floor;

        public ArenaFloorSwitcher floorSwitcher;
        public float tillTheFloorShrinks;
        public float timeUntilCameraSwap;
        public float durationOfVolumeWeightRaising;

       
        public float timeUntilLightsComeOn;
        public float  timeForLightsToTurnOn;

        public List<Rigidbody> rigidbodies;
        private void Awake()
        {
            // roomNum and room2Vol come from a FightingRoomController on this same GameObject.
            roomController = GetComponent<FightingRoomController>();
            
        }
        protected override IEnumerator<float> _DoEndRoom()
        {
            if (roomController.roomNum ==
                FightingRoomController.RoomNum.One)
            {
                // wait till the floor shrinks
                yield return Timing.WaitForSeconds(tillTheFloorShrinks);
                // Runs as a separate coroutine, so the shrink continues while this sequence waits
                // below.
                Timing.RunCoroutine(floorSwitcher.ShrinkToHalfSizeCoroutine());
                // wait till the camera swaps to the second room and deactivate first room
                yield return Timing.WaitForSeconds(timeUntilCameraSwap);
                floor.SetActive(false);
                // The tween is not awaited; it runs while the sequence moves on to the camera
                // switch.
                DOTween.To(() => this.roomController.room2Vol.weight, x => this.roomController.room2Vol.weight = x, 1f,
                    durationOfVolumeWeightRaising);
                room1Cam.SetActive(false);
                room2Cam.SetActive(true);
                killBox.SetActive(false);
                yield return Timing.WaitForSeconds(timeUntilLightsComeOn);
                room1Darkness.SetActive(false);
                DOTween.To(() => this.roomController.room2Vol.weight, x => this.roomController.room2Vol.weight = x, 0f,
                    timeForLightsToTurnOn);
            }
            else if (roomController.roomNum ==
                     FightingRoomController.RoomNum.Two)
            {
                foreach (var rb in rigidbodies)
                {
                    // Making each body non-kinematic with gravity lets physics take over, so they
                    // drop in list order.
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    yield return Timing.WaitForSeconds(.1f);
                }
            }
        }
    }
}
