// Stand-in for Unity's Camera, Renderer, SpriteRenderer, Sprite, Material, Shader and Canvas: the settings the
// plugin reads and writes, with no rendering behind them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3
    }

    public sealed class Camera : Component
    {
        public bool orthographic { get; set; }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; }

        public void ResetProjectionMatrix()
        {
        }
    }

    public class Renderer : Component
    {
        public bool forceRenderingOff { get; set; }

        public Material sharedMaterial { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Shader : Object
    {
    }

    public sealed class Canvas : Component
    {
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, float> floats;
        private readonly HashSet<string> keywords;

        public Material(Shader shader)
        {
            this.shader = shader;
            this.floats = new Dictionary<string, float>();
            this.keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            this.name = source.name;
            this.shader = source.shader;
            this.floats = new Dictionary<string, float>(source.floats);
            this.keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; }

        /// <summary>
        /// HasProperty is true only for names already given to SetFloat here. In Unity the answer
        /// depends on the shader's properties.
        /// </summary>
        public bool HasProperty(string name) => this.floats.ContainsKey(name);

        public float GetFloat(string name) => this.floats[name];

        public void SetFloat(string name, float value)
        {
            this.floats[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            this.keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword) => this.keywords.Contains(keyword);
    }
}
