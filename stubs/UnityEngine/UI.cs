// Plain stand-in of Unity's UI and TextMesh Pro widgets: values only, nothing drawn; no Unity code.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Slider : MonoBehaviour
    {
        float sliderValue;
        public float minValue, maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => sliderValue;
            // Each set fires onValueChanged even if the value is unchanged; Unity fires it only on
            // a change. Toggle and the dropdown here do the same.
            set
            {
                sliderValue = Mathf.Clamp(value, minValue, maxValue);
                onValueChanged.Invoke(sliderValue);
            }
        }
    }

    public class Toggle : MonoBehaviour
    {
        bool toggleOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn { get => toggleOn; set { toggleOn = value; onValueChanged.Invoke(value); } }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }

    public class TMP_Dropdown : UnityEngine.MonoBehaviour
    {
        public class OptionData
        {
            public string text;
        }

        int selected;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public string captionText;
        public int value { get => selected; set { selected = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> list) => list.ForEach(t => options.Add(new OptionData { text = t }));
        public void RefreshShownValue() => captionText = options.Count > 0 ? options[selected].text : "";
    }
}
