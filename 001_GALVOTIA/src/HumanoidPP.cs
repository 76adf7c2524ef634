/*
 * Turns a child mesh into a one-shot pressure plate: the first non-trigger collider tagged
 * "bodypart" to enter marks it pressed, calls HitButton on the room controller, darkens the plate
 * and, while recording, plays a button sound. Further contacts are ignored until ResetButton
 * restores the unpressed state.
 */
using UnityEngine;
using GALVOTIA.Video.ObnozoTesting;

public class HumanoidPP : MonoBehaviour
{
    public ObnozoTestingRoomController rc;
    private Color unpressedColor = new Color32(39, 118, 21, 255);  // Original color
    private Color pressedColor = new Color32(19, 19, 19, 255);  
    private Renderer plateRenderer;
    private bool isPressed = false;

    void Start()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            // GetComponentsInChildren also returns this object's own renderer, so the first
            // renderer on another object becomes the plate; with none, plateRenderer stays null
            // and colour changes are skipped.
            if (r.gameObject != gameObject) // Ensure we're not getting the parent's renderer
            {
                plateRenderer = r;
                plateRenderer.material.color = unpressedColor;
                break;
            }
        }
    }
    public void ResetButton()
    {
        if (isPressed)
        {
            isPressed = false;
            if (plateRenderer != null)
            {
                plateRenderer.material.color = unpressedColor;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger && !isPressed)
        {
            if (other.CompareTag("bodypart"))
            {
                isPressed = true;
                rc.HitButton();
                if (plateRenderer != null)
                {
                    plateRenderer.material.color = pressedColor;
                }
                if (RoomManager.Instance.IsRecording && SoundProfile.Instance.button1 != null)
                { SoundProfile.Instance.button1.Play(); }
            }
        }
    }
}
