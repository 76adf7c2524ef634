/*
 * Scrolls the texture of this object's material at a set UV speed each frame, using scaled or
 * unscaled time. Start takes renderer.material, which gives this renderer its own material
 * instance, so Update and ResetOffset affect only this object. Without a Renderer, nothing
 * scrolls.
 */
using UnityEngine;
public class ScrollingUV : MonoBehaviour
{
    [Header("UV Scrolling Settings")]
    [SerializeField] private Vector2 scrollSpeed = new Vector2(0.1f, 0.1f);
    [SerializeField] private string mainTextureProperty = "_BaseMap";
    [SerializeField] private bool useUnscaledTime = false;
    
    private Material material;
    private Vector2 currentOffset = Vector2.zero;
    
    private void Start()
    {
        // Get the material from the Renderer component
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            material = renderer.material;
        }
        else
        {
            Debug.LogWarning("ScrollingUV: No Renderer component found on " + gameObject.name);
        }
    }
    
    private void Update()
    {
        if (material == null) return;
        
        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        
        // Calculate new offset
        currentOffset += scrollSpeed * deltaTime;
        
        // Keep offset values within one unit to avoid precision issues
        currentOffset.x = currentOffset.x % 1f;
        // The C# % operator keeps the sign of its left operand, so negative speeds stay between -1
        // and 0. For example, 1.03 becomes 0.03 and -1.2 becomes -0.2.
        currentOffset.y = currentOffset.y % 1f;
        
        // Apply the offset to the material's UV
        material.SetTextureOffset(mainTextureProperty, currentOffset);
    }
    
    // Public methods for runtime control
    public void SetScrollSpeed(Vector2 newSpeed)
    {
        scrollSpeed = newSpeed;
    }
    
    public void SetScrollSpeedX(float xSpeed)
    {
        scrollSpeed.x = xSpeed;
    }
    
    public void SetScrollSpeedY(float ySpeed)
    {
        scrollSpeed.y = ySpeed;
    }
    
    public Vector2 GetCurrentOffset()
    {
        return currentOffset;
    }
    
    public void ResetOffset()
    {
        currentOffset = Vector2.zero;
        // Applies the zero offset at once, so it shows even before the next Update.
        if (material != null)
        {
            material.SetTextureOffset(mainTextureProperty, currentOffset);
        }
    }
}
