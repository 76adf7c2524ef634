using UnityEngine;

/// <summary>
/// Swaps the quality level of the application using QualitySettings.SetQualityLevel(level,true)
/// </summary>
public class SwapToNextQualityLevel : MonoBehaviour
{
    [Header("Quality Level Settings")]
    [SerializeField] private KeyCode swapKey = KeyCode.P;
    [SerializeField] private bool showDebugInfo = true;
    
    /// <summary>
    /// Cached copy of the level; it stays stale if anything else calls
    /// QualitySettings.SetQualityLevel.
    /// </summary>
    private int currentQualityLevel;
    private int maxQualityLevels;
    
    void Start()
    {
        // Initialize with current quality level
        currentQualityLevel = QualitySettings.GetQualityLevel();
        maxQualityLevels = QualitySettings.names.Length;
        
        if (showDebugInfo)
        {
            Debug.Log($"Quality Level System Initialized - Current: {currentQualityLevel}, Max: {maxQualityLevels - 1}");
            Debug.Log($"Press {swapKey} to cycle through quality levels");
        }
    }
    
    void Update()
    {
        if (Input.GetKeyDown(swapKey))
        {
            CycleToNextQualityLevel();
        }
    }
    
    /// <summary>
    /// Cycles to the next quality level, wrapping back to 0 after reaching max
    /// </summary>
    private void CycleToNextQualityLevel()
    {
        // Wraps to level 0 past the last one, e.g. with 4 levels, 3 goes to (3 + 1) % 4 = 0. With
        // no levels defined this divides by zero.
        int nextLevel = (currentQualityLevel + 1) % maxQualityLevels;
        
        // Apply quality level immediately
        QualitySettings.SetQualityLevel(nextLevel, true);
        
        currentQualityLevel = nextLevel;
        
        if (showDebugInfo)
        {
            string qualityName = QualitySettings.names[currentQualityLevel];
            Debug.Log($"Quality Level Changed to: {currentQualityLevel} ({qualityName})");
        }
    }
    
    /// <summary>
    /// Gets the current quality level
    /// </summary>
    public string GetCurrentQualityLevelName()
    {
        return QualitySettings.names[currentQualityLevel];
    }
    
    /// <summary>
    /// Gets the current quality level number
    /// </summary>
    public int GetCurrentQualityLevel()
    {
        return currentQualityLevel;
    }
    
    /// <summary>
    /// Manually set a specific quality level
    /// </summary>
    public void SetQualityLevel(int qualityLevel)
    {
        // Out-of-range requests are logged and ignored, leaving the current level unchanged.
        if (qualityLevel >= 0 && qualityLevel < maxQualityLevels)
        {
            QualitySettings.SetQualityLevel(qualityLevel, true);
            currentQualityLevel = qualityLevel;
            
            if (showDebugInfo)
            {
                string qualityName = QualitySettings.names[currentQualityLevel];
                Debug.Log($"Quality Level Set to: {currentQualityLevel} ({qualityName})");
            }
        }
        else
        {
            Debug.LogWarning($"Invalid quality level: {qualityLevel}. Must be between 0 and {maxQualityLevels - 1}");
        }
    }
}
