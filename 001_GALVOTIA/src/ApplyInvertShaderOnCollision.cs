using UnityEngine;

/// <summary>
/// Swaps the material shader on first trigger entry and keeps it until the next attempt start.
/// </summary>
public class ApplyInvertShaderOnCollision : MonoBehaviour
{
    public bool isTakeReset = true;
    // The shader to apply to the object when the agent enters the collider
    public Shader invertShader;

    // Store the original shader to revert back to it
    private Shader originalShader;

    // Reference to the object's material
    private Material objectMaterial;

    public bool isHitOnce = false;
    private Collider objectCollider;

    private void Awake()
    {
        PhasePublisher.Subscribe(Phases.AttemptStart, ResetShader, null);
    }
    void Start()
    {
        // Get the object's material at the start
        objectMaterial = GetComponent<Renderer>().material;

        // Store the object's original shader
        originalShader = objectMaterial.shader;

        // Get the collider component
        objectCollider = GetComponent<Collider>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Apply the invert shader when the agent enters the collider
        if (invertShader != null && !isHitOnce)
        {
            objectMaterial.shader = invertShader;
            isHitOnce = true;
            // Disable the collider after the first hit
            if (objectCollider != null)
                objectCollider.enabled = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Revert to the object's original shader when the agent exits the collider
        if (!isHitOnce)
        {
            objectMaterial.shader = originalShader;
        }
    }

    void ResetShader()
    {
        if (isTakeReset)
        {
            // Reset shader back to original and allow interaction again
            if (objectCollider != null)
                objectCollider.enabled = true;

            objectMaterial.shader = originalShader;
            isHitOnce = false;
        }
    }
}
