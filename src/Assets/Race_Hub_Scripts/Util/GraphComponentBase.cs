using UnityEngine;

namespace Assets.Race_Hub_Scripts.Util
{
    /// <summary>
    /// The chart that a graph editor's curve is drawn on. The pedal map component only holds it;
    /// nothing calls a member of it yet.
    /// </summary>
    public class GraphComponentBase : MonoBehaviour
    {
    }
}
