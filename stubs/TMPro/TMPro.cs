// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: text and colours are stored, nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
