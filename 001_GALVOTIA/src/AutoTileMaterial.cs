/*
 * Keeps the main texture's tiling tied to the object's scale, in the editor and at runtime: it
 * recomputes on inspector edits and whenever Update sees the local scale differ from the last
 * recorded value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoTileMaterial : MonoBehaviour
{
    [field: SerializeField] public float ScaleX { get; set; } = 1;
    [field: SerializeField] public float ScaleY { get; set; } = 1;
    [field: SerializeField] public float OffsetX { get; set; }
    [field: SerializeField] public float OffsetY { get; set; }
    
    private Renderer _renderer;
    private Vector3 _previousScale;

    private void OnValidate()
    {
        _renderer = GetComponent<Renderer>();
        UpdateTextureScale();
    }

    void Start()
    {
        _previousScale = transform.localScale;
    }

    void Update()
    {
        // Check if the transform scale has changed
        if (_previousScale != transform.localScale)
        {
            UpdateTextureScale();
            _previousScale = transform.localScale;
        }
    }
    
    void UpdateTextureScale()
    {
        if (_renderer == null)
        {
            _renderer = GetComponent<Renderer>();
        }

        // Z scale is ignored; e.g. local scale (4, 2, 1) with ScaleX 1 and ScaleY 0.5 gives a
        // tiling of (4, 1).
        Vector2 textureScale = new Vector2(transform.localScale.x * ScaleX, transform.localScale.y * ScaleY);

        _renderer.material.SetTextureScale("_MainTex", textureScale);
        _renderer.material.SetTextureOffset("_MainTex", new Vector2(OffsetX, OffsetY));
    }
}
