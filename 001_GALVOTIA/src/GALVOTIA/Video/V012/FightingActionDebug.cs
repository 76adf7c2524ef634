/*
 * Gets the TextMeshPro text on the same object in Awake; UpdateDebugText then clears that text
 * whatever arguments it receives.
 */
using TMPro;
using UnityEngine;

namespace GALVOTIA.Video.V012 {
    public class FightingActionDebug : MonoBehaviour {
        private TextMeshProUGUI text;

        private void Awake() {
            text = GetComponent<TextMeshProUGUI>();
        }

        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true) {
            text.text = "";
        }
    }
}
