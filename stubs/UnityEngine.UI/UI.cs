// Stand-in for UnityEngine.UI's Graphic, Image, Slider and Button: values are stored, nothing is drawn; a slider tells its listeners when its value changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        [SerializeField] private float _fill = 1f;
    }

    public class Button : MonoBehaviour { }

    public class Slider : MonoBehaviour
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        [field: SerializeField] public float minValue { get; set; } = 0f;
        [field: SerializeField] public float maxValue { get; set; } = 1f;

        // Clamped to the range; listeners hear only real changes.
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
