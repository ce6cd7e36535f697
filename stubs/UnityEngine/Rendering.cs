// Stand-in for Unity's rendering and audio pieces the big-screen panels touch: texture settings, RenderTexture,
// Graphics.Blit, ReadPixels, materials, AudioSource, Scrollbar, Resources, Application. Nothing is drawn: a copy
// of a texture is a blank texture of its size; sizes, volumes and settings are kept.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public partial class Texture
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        static Texture2D white;
        public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public partial class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public partial class Renderer : Component
    {
        public Material[] materials { get; set; } = { new Material() };
    }
    public partial class MeshRenderer : Renderer { }
    public partial class CanvasRenderer : Component { }

    public partial class AudioSource : Behaviour
    {
        float level = 1f;
        /// <summary>Kept in 0..1, as Unity clamps it.</summary>
        public float volume { get => level; set => level = Mathf.Clamp01(value); }
        public bool mute { get; set; }
    }

    public static partial class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
    }

}

namespace UnityEngine.UI
{
    public partial class Scrollbar : Selectable
    {
        public float size { get; set; } = 0.2f;
    }
}
