// Stand-in for the Unity engine: ReflectionProbe, a lighting component; it bakes nothing.
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
    }
}
