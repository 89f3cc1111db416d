// A stand-in for the Unity engine's TextMesh Pro: texts and dropdowns holding their values.
using System.Collections.Generic;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// The value is the chosen option's index; -1, nothing chosen, is allowed only with a placeholder.
    /// </summary>
    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        private int current;

        public List<OptionData> options = new List<OptionData>();
        public Graphic placeholder;

        public int value
        {
            get => current;
            set => current = UnityEngine.Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
        }
    }
}
