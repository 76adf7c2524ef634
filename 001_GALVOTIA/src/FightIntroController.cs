/*
 * Runs the arena intro on start: it starts the falling-object sequence, waits timeToShrinkFloor
 * seconds, then has the floor switcher shrink. Releasing A triggers the same shrink, which the
 * switcher ignores while a transition runs.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class FightIntroController : MonoBehaviour
{
    public NewFallFromSkyController fallFromSkyController;
    public ArenaFloorSwitcher arenaFloorSwitcher;

    public float timeToShrinkFloor;

    private void Start() {
        Timing.RunCoroutine(FightIntro());
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.A))
        {
            arenaFloorSwitcher.IntroSwapStage();
        }
    }

    public IEnumerator<float> FightIntro()
    {
        fallFromSkyController.PlaySequence();
        yield return Timing.WaitForSeconds(timeToShrinkFloor);
        arenaFloorSwitcher.IntroSwapStage();
    }
}
