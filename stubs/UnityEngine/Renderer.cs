// Stand-in for the Unity engine: materials and mesh renderers. A material holds its colours and
// texture by property name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        /// <summary>The "_Color" property; white until set, as in the standard shaders.</summary>
        public Color color
        {
            get => _colors.TryGetValue("_Color", out Color value) ? value : new Color(1, 1, 1, 1);
            set => SetColor("_Color", value);
        }

        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }
    }

    public class Renderer : Component
    {
        private Material _material;

        /// <summary>The renderer's own material, made on first use.</summary>
        public Material material
        {
            get => _material ?? (_material = new Material());
            set => _material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
