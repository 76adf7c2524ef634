/*
 * Shows a safe or deadly state by swapping the mesh material and tweening the color of every
 * listed light.
 */
using DG.Tweening;
using UnityEngine;

public class LightIndicator : MonoBehaviour
{
    MeshRenderer meshRenderer;

    [SerializeField] Light[] lights;
    [SerializeField] Material safeMaterial;
    [SerializeField] Material deadlyMaterial;

    [SerializeField] Color safeColor;
    [SerializeField] Color deadlyColor;


    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        // The serialized safeColor is replaced by the first light's color, so the array needs at
        // least one light.
        safeColor = lights[0].color;
    }

    public void ResetLightAndMaterials()
    {
        meshRenderer.material = safeMaterial;

        foreach (var l in lights)
        {
            // A zero-duration tween snaps the color back at once instead of fading.
            l.DOColor(safeColor, 0f);
        }
    }

    public void SetDeadlyColor(bool isDeadly)
    {
        if (isDeadly)
        {
            meshRenderer.material = deadlyMaterial;
            
            foreach (var l in lights)
            {
                // Both directions fade over a tenth of a second.
                l.DOColor(deadlyColor, 0.1f);
            }
        }
        else
        {
            meshRenderer.material = safeMaterial;
            
            foreach (var l in lights)
            {
                l.DOColor(safeColor, 0.1f);
            }
        }
    }
}
