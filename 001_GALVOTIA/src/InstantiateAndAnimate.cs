/*
 * Stages a trophy reveal: a drop removes the ceiling at once, may show a team's name plate, and
 * hides the ground under the trophy after a set delay. Reset puts the ground, ceiling and trophy
 * back. Drop asks the current recording room whether only one team remains and picks the Kai or
 * Albert variant from the team name. The context-menu entries let the variants be triggered by
 * hand in the editor.
 */
using System.Collections;
using System.Collections.Generic;
using GALVOTIA.Scene;
using UnityEngine;

public class InstantiateAndAnimate : MonoBehaviour, IResettable
{
    [SerializeField] private GameObject Ceiling;
    [SerializeField] private GameObject TrophyGround;
    [SerializeField] private GameObject Trophy;

    [SerializeField] private GameObject AlbertName;
    [SerializeField] private GameObject KaiName;

    // The delay before the trophy ground is hidden
    [SerializeField] private float instantiationDelay = 2f;

    public void Drop()
    {
        // Nothing happens when more than one team remains or when the winning name is neither
        // "Kai" nor "Albert".
        if (RoomManager.Instance.CurrentRecordingRoom.Helper.IsOneTeamLeft(out string winningTeam))
        {
            if (winningTeam == "Kai")
            {
                DropKaiTrophy();
            }
            if (winningTeam == "Albert")
            {
                DropAlbertTrophy();
            }
        }
    }

    private void DropDefaultTrophy()
    {
        DropNamelessTrophy();
    }

    /// <summary>
    /// Name plates are not touched here; the Kai, Albert and nameless drops set them again.
    /// </summary>
    public void ResetTrophyGround()
    {
        if (TrophyGround != null)
        {
            TrophyGround.SetActive(true);
        }

        if (Ceiling != null)
        {
            Ceiling.SetActive(true);
        }
        // Reset Trophy if it exists
        if (Trophy != null)
        {
            Trophy.SetActive(true);
        }
    }

    /// <summary>
    /// Unlike the named drops, this leaves both name plates as they are.
    /// </summary>
    public void DropTrophy()
    {
        StartCoroutine(HideTrophyGroundAfterDelay());

        if (Ceiling != null)
        {
            Ceiling.SetActive(false);
        }
    }

    public void DropNamelessTrophy()
    {
        StartCoroutine(HideTrophyGroundAfterDelay());

        AlbertName.SetActive(false);
        KaiName.SetActive(false);

        if (Ceiling != null)
        {
            Ceiling.SetActive(false);
        }
    }

    public void DropKaiTrophy()
    {
        StartCoroutine(HideTrophyGroundAfterDelay());

        AlbertName.SetActive(false);
        KaiName.SetActive(true);

        if (Ceiling != null)
        {
            Ceiling.SetActive(false);
        }
    }

    public void DropAlbertTrophy()
    {
        StartCoroutine(HideTrophyGroundAfterDelay());

        AlbertName.SetActive(true);
        KaiName.SetActive(false);

        if (Ceiling != null)
        {
            Ceiling.SetActive(false);
        }
    }

    // Coroutine to wait for the delay and then hide the trophy ground
    private IEnumerator HideTrophyGroundAfterDelay()
    {
        // Wait for the specified delay
        yield return new WaitForSeconds(instantiationDelay);

        // Deactivate TrophyGround after delay
        if (TrophyGround != null)
        {
            // The ground goes only after instantiationDelay, for example 2 seconds after the
            // ceiling has already been removed.
            TrophyGround.SetActive(false);
        }
    }

    [ContextMenu("Drop Trophy")]
    public void TestDropTrophy()
    {
        DropTrophy();
    }

    [ContextMenu("Drop Kai Trophy")]
    public void TestDropKaiTrophy()
    {
        DropKaiTrophy();
    }

    [ContextMenu("Drop Albert Trophy")]
    public void TestDropAlbertTrophy()
    {
        DropAlbertTrophy();
    }

    /// <summary>
    /// This IResettable entry point only restores the ground, ceiling and trophy.
    /// </summary>
    public void OnReset()
    {
        ResetTrophyGround();
    }
}
