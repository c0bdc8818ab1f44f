// Stand-in for the Unity engine: cameras, canvases and render textures. Nothing is drawn: a
// render only raises onPostRender, and a render texture holds the pixels a host gives it (black
// unless set).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Raised after any camera renders.</summary>
        public static CameraCallback onPostRender;

        static Camera()
        {
            // As in the player, every enabled camera renders once per frame after LateUpdate.
            PlayerLoop.Rendering += () =>
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled)
                    {
                        camera.Render();
                    }
                }
            };
        }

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

        /// <summary>Renders now, enabled or not: draws nothing and raises onPostRender.</summary>
        public void Render()
        {
            onPostRender?.Invoke(this);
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
        private static readonly Color32 Black = new Color32(0, 0, 0, 255);

        private Color32[] _pixels = new Color32[0];

        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; set; }
        public int height { get; set; }

        /// <summary>
        /// Stand-in only: what the camera drew, width * height pixels row by row from the bottom,
        /// black unless a host sets them. A new size starts black again.
        /// </summary>
        public Color32[] pixels
        {
            get
            {
                if (_pixels.Length != width * height)
                {
                    _pixels = new Color32[width * height];
                    for (int i = 0; i < _pixels.Length; i++)
                    {
                        _pixels[i] = Black;
                    }
                }
                return _pixels;
            }
        }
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
