namespace GALVOTIA.Scripts.Utils
{
    /// <summary>
    /// Helpers for turning ML-Agents action values into values the scene uses.
    /// </summary>
    public static class MLUtils
    {
        /// <summary>
        /// Maps a continuous action value from -1..1 linearly onto positionMinToMove..max
        /// (-1 gives the minimum, 0 the middle, 1 the maximum).
        /// </summary>
        public static float MapAction(float value, float positionMinToMove, float max)
        {
            return positionMinToMove + (value + 1f) * 0.5f * (max - positionMinToMove);
        }
    }
}
