using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Video.V010
{
    /// <summary>
    /// Recording-only graph of hider survival times: one line per hider, one point per attempt.
    /// The room hands it each attempt's times after the attempt ends.
    /// </summary>
    public class UIGridRenderer : MonoBehaviour
    {
        public static UIGridRenderer Instance { get; private set; }

        private readonly List<List<Vector2>> lines = new List<List<Vector2>>();

        /// <summary>
        /// Points (attempt, survival seconds) of each line, in hider order.
        /// </summary>
        public IReadOnlyList<List<Vector2>> Lines => lines;

        private void Awake()
        {
            Instance = this;
        }

        public void UpdateLineValuesInAnimator(int attempt, float[] surviveTimes)
        {
            for (int i = 0; i < surviveTimes.Length; i++)
            {
                if (lines.Count <= i) lines.Add(new List<Vector2>());
                lines[i].Add(new Vector2(attempt, surviveTimes[i]));
            }
        }
    }
}
