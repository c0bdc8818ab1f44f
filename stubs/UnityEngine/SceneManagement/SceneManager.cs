// Stand-in for the Unity engine (UnityEngine.SceneManagement): the player holds one scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
