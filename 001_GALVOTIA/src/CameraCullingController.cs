/*
 * Hides the "Walls Invisible ToCam2" layer from the main camera while this component is enabled.
 * It restores the culling mask the camera had at Start when the component is disabled.
 */
using UnityEngine;

public class CameraCullingController : MonoBehaviour
{
    private Camera mainCamera;
    private int originalCullingMask;
    private int wallsInvisibleMask;

    void Start()
    {
        // Grab the Main Camera
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            // Store the original culling mask
            originalCullingMask = mainCamera.cullingMask;

            // Create the mask to hide specific layers
            wallsInvisibleMask = LayerMask.GetMask("Walls Invisible ToCam", "Walls Invisible ToCam2");

            enableCam(); // Start with culling applied
        }
        else
        {
            Debug.LogError("Main Camera not found. Ensure your scene has a camera tagged as 'MainCamera'.");
        }
    }

    public void enableCam()
    {
        if (mainCamera != null)
        {
            int wallsInvisibleMasktwo = LayerMask.GetMask("Walls Invisible ToCam2");
            // Clearing that layer's bit with AND-NOT leaves every other layer unchanged, and
            // repeating it does no harm.
            mainCamera.cullingMask = mainCamera.cullingMask & ~wallsInvisibleMasktwo;
        }
    }

    public void disableCam()
    {
        if (mainCamera != null)
        {
            mainCamera.cullingMask = originalCullingMask;
        }

    }

    /// <summary>
    /// Unity calls OnEnable before Start, so on first enable mainCamera is still null and Start
    /// applies the mask instead.
    /// </summary>
    void OnEnable()
    {
        enableCam();
    }

    void OnDisable()
    {
        disableCam();
    }
}
