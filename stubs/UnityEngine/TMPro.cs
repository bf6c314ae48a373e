// Stand-in for Unity's TextMesh Pro package (TMPro): text, input field and dropdown components that hold what is set.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

public class TMP_FontAsset : ScriptableObject { }

public class TMP_Text : Graphic
{
    public string text;
    public TMP_FontAsset font;
    public float fontSize = 36f;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    public bool enableWordWrapping = true;
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_InputField : Selectable
{
    public TMP_Text textComponent;
}

public class TMP_Dropdown : Selectable
{
    public class OptionData
    {
        public string text;
        public OptionData(string text) => this.text = text;
    }

    public class DropdownEvent : UnityEvent<int> { }

    public List<OptionData> options = new();
    public DropdownEvent onValueChanged = new();
    int m_Value;

    public int value { get => m_Value; set => Set(value, true); }
    public void SetValueWithoutNotify(int input) => Set(input, false);

    /// <summary>
    /// Unlike TMP_Dropdown, nothing here refreshes a caption label: setting the value, clearing or
    /// adding options only changes value, options and onValueChanged.
    /// </summary>
    void Set(int input, bool notify)
    {
        if (input == m_Value || options.Count == 0) return;
        m_Value = Mathf.Clamp(input, 0, options.Count - 1);
        if (notify) onValueChanged.Invoke(m_Value);
    }

    public void ClearOptions()
    {
        options.Clear();
        m_Value = 0;
    }

    public void AddOptions(List<string> options) => this.options.AddRange(options.Select(o => new OptionData(o)));
}
