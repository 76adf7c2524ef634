/*
 * Tracks the hurdle randomizers and hurdle rows under this object. Start collects the rows and,
 * unless the inspector list is already filled, the randomizers, copying the current randomize flag
 * to each. ToggleRandomization and ActivateBlockersOnFinalRow flip manager-wide flags and pass
 * them on to the randomizers, and the Odin color methods report each flag's state as one of two
 * colors. GetNextHurdleRow lets callers find the closest row ahead of a position.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HurdleRamdomizerManager : MonoBehaviour
    {
        [SerializeField] private List<HurdleRandomizer> _hurdleRandomizers;
        /// <summary>
        /// Color returned while a toggle is on; the next field is the color while it is off.
        /// </summary>
        Color32 Odin_ToggleRecBtnTrue = new Color32(226, 56, 20, 255);
        Color32 Odin_ToggleRecBtnFalse = new Color32(154, 215, 248, 255);
        /// <summary>
        /// Filled in Start, so GetNextHurdleRow needs Start to have run.
        /// </summary>
        private HurdleRowData[] hurdleDatas;

        private bool _shouldRandomize;    
        /// <summary>
        /// Finds the nearest row strictly ahead on +X. The distance stays float.MaxValue with a
        /// null row if none is ahead.
        /// </summary>
        public (HurdleRowData, float) GetNextHurdleRow(Vector3 position)
        {
            HurdleRowData closestRow = null;
            float shortestDistance = float.MaxValue;
    
            foreach (var hurdleData in hurdleDatas)
            {
                var rowTransform = hurdleData.transform;

                if(rowTransform.position.x <= position.x)
                    continue;
                // Distance is the full 3D offset, not just the X gap; e.g. a row 3 ahead and 4 to
                // the side counts as 5.
                var distance = Vector3.Distance(position, rowTransform.position);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closestRow = hurdleData;
                }
            }

            return (closestRow, shortestDistance);
        }

        private bool _activateBlockers;
        /// <summary>
        /// Each call flips _activateBlockers and sets every blocker of final-row randomizers to
        /// match; other rows are left alone.
        /// </summary>
        private void ActivateBlockersOnFinalRow()
        {
            _activateBlockers = !_activateBlockers;
            
            if (_activateBlockers)
            {
                foreach (var hurdle in _hurdleRandomizers)
                {
                    foreach (var blockers in hurdle._blockers)
                    {
                        if (hurdle.isFinalRow)
                        {
                            blockers.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                foreach (var hurdle in _hurdleRandomizers)
                {
                    foreach (var blockers in hurdle._blockers)
                    {
                        if (hurdle.isFinalRow)
                        {
                            blockers.SetActive(false);
                        }
                    }
                }
            }
        }

        private Color32 Odin_GetRecBtnColorBlockers()
        {
            return _activateBlockers ? Odin_ToggleRecBtnTrue : Odin_ToggleRecBtnFalse;
        }

        /// <summary>
        /// Flips the shared flag and copies it into every collected randomizer, which read it on
        /// their next AttemptStart.
        /// </summary>
        public void ToggleRandomization()
        {
            _shouldRandomize = !_shouldRandomize;
            foreach (var hurdle in _hurdleRandomizers)
            {
                hurdle.shouldRandomize = _shouldRandomize;
            }
        }

        private Color32 Odin_GetRecBtnColorRandomize()
        {
            return _shouldRandomize ? Odin_ToggleRecBtnTrue : Odin_ToggleRecBtnFalse;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Rows are always collected, even when the randomizer list was filled in the
            // inspector.
            hurdleDatas = GetComponentsInChildren<HurdleRowData>();
            // A list filled in the inspector skips discovery.
            if (_hurdleRandomizers.Count > 0)
                return;
            var hurdleRandomizers = transform.GetComponentsInChildren<HurdleRandomizer>();
            foreach (var hurdle in hurdleRandomizers)
            {
                _hurdleRandomizers.Add(hurdle);
                // Copies the flag here; ToggleRandomization passes later changes on.
                hurdle.shouldRandomize = _shouldRandomize;
            }
        }
    }
}
