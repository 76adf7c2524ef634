/*
 * Maps quality level names to their indices in the project's quality settings and applies a level
 * by name, but only while the editor is not playing.
 */
using UnityEngine;

namespace GALVOTIA.Editor
{
    public static class QualityLevels
    {
        public static readonly string BuildQualityLevel = "Headless";
        public static readonly string DevelopmentQualityLevel = "Development";
        public static readonly string RecordingQualityLevel = "Ultra";

        public static int GetQualityLevelByName(string qualityName)
        {
            string[] qualityLevels = QualitySettings.names;
            for (int i = 0; i < qualityLevels.Length; i++)
            {
                if (qualityLevels[i] == qualityName)
                {
                    return i;
                }
            }
            Debug.LogWarning($"Quality level '{qualityName}' not found. Using default quality level.");
            // Name matching is exact and case-sensitive, and the first match wins; an unknown name
            // logs a warning and falls back to index 1.
            return 1; // Default quality level index if not found
        }

        public static void SetQualityLevel(string qualityLevel)
        {
            // In play mode the call is ignored without a log, so the current level stays.
            if (Application.isPlaying)
            {
                return;
            }
            
            int index = GetQualityLevelByName(qualityLevel);
            QualitySettings.SetQualityLevel(index, applyExpensiveChanges: true);
            Debug.Log($"Quality level set to: {qualityLevel} (index: {index})");
        }
    }
}
