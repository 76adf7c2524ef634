/*
 * Base for on-screen text. It wraps a TextMeshProUGUI reference with read, write and colour
 * methods; the write and colour methods log a warning and do nothing when the reference is unset.
 * In recording sessions it attaches a TextReplayableEntity bound to the same text component.
 */
using GALVOTIA.Recording;
using GALVOTIA.Recording.Replay.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALVOTIA.Scene.Entities
{
    public abstract class TextDisplay : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI tmp;

        /// <summary>
        /// Reads out the current text on the display
        /// </summary>
        public string Read()
        {
            return tmp.text;
        }
        
        public virtual void Awake()
        {
            if (SessionType.IsRecording)
            {
                // Added at runtime only while recording, and given the same text component the
                // display writes to.
                gameObject.AddComponent<TextReplayableEntity>().textComponent = tmp;
            }
        }
        
        /// <summary>
        /// Sets the text display color.
        /// </summary>
        public void SetColor(Color color)
        {
            if (!tmp)
            {
                DebugEditor.LogWarning("TextMeshPro Reference not set in text display.", gameObject);
                return;
            }
            tmp.color = color;
        }
        
        /// <summary>
        /// Displays a provided text value.
        /// </summary>
        public void DisplayText(string value)
        {
            if (!tmp)
            {
                DebugEditor.LogWarning("TextMeshPro Reference not set in text display.", gameObject);
                return;
            }
            tmp.text = value;
        }
    }
}
