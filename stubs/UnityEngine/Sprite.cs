// Stand-in for the engine's sprites: an image asset with its name; missing art is a blank
// placeholder.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
