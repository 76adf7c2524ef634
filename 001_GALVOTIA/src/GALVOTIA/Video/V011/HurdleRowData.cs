/*
 * Marks a hurdle row with a difficulty; HurdleRamdomizerManager collects these to find the nearest
 * row ahead.
 */
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HurdleRowData : MonoBehaviour
    {
        public HurdleDifficulty difficulty;
    
        public enum HurdleDifficulty
        {
            Easy,
            Medium,
            Hard
        }
   
    
    }
}
