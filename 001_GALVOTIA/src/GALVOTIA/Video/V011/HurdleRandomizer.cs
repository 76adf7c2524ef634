/*
 * One hurdle row holding alternative hurdle objects. Awake shows one of the first three according
 * to hurdleDifficulty, with Easy, Medium and Hard mapping to indices 0, 1 and 2, and subscribes
 * Randomize to AttemptStart. While shouldRandomize is set, each attempt start shows one hurdle
 * picked uniformly from the whole list and hides the rest.
 */
using GALVOTIA.Video.V016;
using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HurdleRandomizer : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _hurdles;

        /// <summary>
        /// Switched by HurdleRamdomizerManager only when isFinalRow is set.
        /// </summary>
        [SerializeField] 
        internal List<GameObject> _blockers;

        [SerializeField]
        private Difficulty hurdleDifficulty;

        public bool shouldRandomize;

        public bool isFinalRow;

        enum Difficulty
        {
            Easy,
            Medium,
            Hard
        }
        private void Awake()
        {
            // Indexes 0 to 2 directly, so the list needs at least three entries; any further
            // entries keep their scene state here.
            switch (hurdleDifficulty)
            {
                case Difficulty.Easy:
                {
                    _hurdles[0].SetActive(true);
                    _hurdles[1].SetActive(false);
                    _hurdles[2].SetActive(false);
                    break;
                }
                case Difficulty.Medium:
                {
                    _hurdles[0].SetActive(false);
                    _hurdles[1].SetActive(true);
                    _hurdles[2].SetActive(false);
                    break;
                }
                case Difficulty.Hard:
                {
                    _hurdles[0].SetActive(false);
                    _hurdles[1].SetActive(false);
                    _hurdles[2].SetActive(true);
                    break;
                }
            }
            PhasePublisher.Subscribe(Phases.AttemptStart, Randomize);
        }

        private void Randomize()
        {
            if (!shouldRandomize) return;

            // The upper bound is exclusive, e.g. four hurdles give an index from 0 to 3, each
            // shown one time in four.
            var randomIndex = Random.Range(0, _hurdles.Count);
            for (int i = 0; i < _hurdles.Count; i++)
            {
                if (i == randomIndex)
                {
                    _hurdles[i].SetActive(true);
                }
                else
                {
                    _hurdles[i].SetActive(false);
                }
            }
        }
    }
}
