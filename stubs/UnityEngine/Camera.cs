// Stand-in for the Unity engine: cameras, canvases and render textures. Nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Orthographic mapping of screen pixels to world units around the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            Vector3 offset = new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * offset;
        }
    }

    public class Canvas : Behaviour
    {
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }

    [System.Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}
