// Stand-in for Unity's UI (UnityEngine.UI): the legacy text component holds its text; nothing is
// drawn.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
