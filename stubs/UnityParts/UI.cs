// Stand-in for Unity's uGUI components (UnityEngine.UI): plain state, no rendering; the host clicks a Button with onClick.Invoke().
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Bare-property uGUI components; Slider.value takes any number silently here, unlike Unity,
    /// which clamps it and raises onValueChanged.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class InputField : Selectable
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public bool childForceExpandHeight { get; set; } = true;
    }
}
