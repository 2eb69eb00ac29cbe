// Stand-in for TextMesh Pro (TMPro): text components as plain state.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
