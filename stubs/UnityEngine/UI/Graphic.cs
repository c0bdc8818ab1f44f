// Stand-in for Unity's UI (UnityEngine.UI): graphics hold their colour; nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}
