// Stand-in for Unity's UI package (UnityEngine.UI): components hold what is set; nothing is drawn or laid out.
using UnityEngine.Events;

namespace UnityEngine.UI;

/// <summary>
/// Graphic is a plain class here that can be added directly, unlike Unity, where Graphic is
/// abstract and only subclasses such as Image can be used.
/// </summary>
public class Graphic : MonoBehaviour
{
    public Color color = Color.white;
    public bool raycastTarget = true;
}

public class Image : Graphic { }

public struct ColorBlock
{
    public Color normalColor, highlightedColor, pressedColor, selectedColor;
    public float colorMultiplier;
}

public class Selectable : MonoBehaviour
{
    public Graphic targetGraphic;
    public ColorBlock colors;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new();
}

public class Shadow : MonoBehaviour
{
    public Color effectColor = new(0f, 0f, 0f, 0.5f);
    public Vector2 effectDistance = new(1f, -1f);
}

public class Outline : Shadow { }

public class LayoutGroup : MonoBehaviour
{
    public RectOffset padding = new();
    public TextAnchor childAlignment;
}

public class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing;
    public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class ContentSizeFitter : MonoBehaviour
{
    public enum FitMode { PreferredSize }
    public FitMode horizontalFit, verticalFit;
}

public class LayoutElement : MonoBehaviour
{
    public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f;
}
