/*
 * Displays a given string on the TextMeshPro UI text of its own object, which Awake caches for
 * later calls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALVOTIA.Video.ObnozoTesting
{
    public class TestingDebug : MonoBehaviour
    {
        private TextMeshProUGUI text;

        void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        public void UpdateDebugText(string value)
        {
            text.text = value;
        }
    }
}
