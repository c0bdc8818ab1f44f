// Stand-in for TextMesh Pro (TMPro): text components hold their text and size; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
