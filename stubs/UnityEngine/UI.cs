// Stand-in for Unity's UI (UnityEngine.UI): controls that hold what is set. No event fires by itself.
using System;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn { get; set; }
    }

    public class Slider : MonoBehaviour
    {
        float current;

        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;

        // Kept within minValue..maxValue, as Unity keeps it.
        public float value
        {
            get { return current; }
            set { current = Math.Clamp(value, minValue, maxValue); }
        }
    }
}
