// Stand-in for the Unity engine: CanvasGroup, which fades and locks a UI subtree. It holds its
// settings; nothing is drawn.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
    }
}
