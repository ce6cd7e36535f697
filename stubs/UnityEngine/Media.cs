// Stand-in for Unity's cameras, render textures, pixel read-back, audio and Resources: plain, they keep what is
// set through them. A texture encodes to a JPEG header that carries its size, so an uploaded photo can be read back.
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4, RGB24 = 3 }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static partial class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Gamma;
    }

    public partial class Camera : Behaviour
    {
        public float focalLength { get; set; } = 50f;
        public RenderTexture targetTexture { get; set; }
        /// <summary>How often the camera was rendered.</summary>
        public int rendered { get; private set; }
        /// <summary>
        /// Render only counts its calls here, while Unity draws the camera's view into
        /// targetTexture, which stays untouched.
        /// </summary>
        public void Render() => rendered++;
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public partial class Texture2D
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }
        /// <summary>
        /// The body is empty here, while Unity copies pixels from RenderTexture.active into this
        /// texture, so GetPixels afterwards returns only what SetPixels stored, or blank pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public Color[] GetPixels() => pixels ??= new Color[width * height];
        public void SetPixels(Color[] colors) => pixels = colors;
        public void Apply(bool updateMipmaps = true) { }
        /// <summary>A JPEG start, frame header with this size, and end: what LoadImage reads back.</summary>
        public byte[] EncodeToJPG(int quality = 75) => new byte[]
        {
            0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width,
            3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xFE, 0, 2, 0xFF, 0xD9,
        };
    }

    public partial struct Color
    {
        public Color gamma => new Color(G(r), G(g), G(b), a);
        static float G(float v) => (float)Math.Pow(v, 1 / 2.2);
    }

    public partial class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float[] data { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples, Math.Min(values.Length, data.Length - offsetSamples)); return true; }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
    }

    public static partial class Resources
    {
        /// <summary>
        /// Finishes at once here, while Unity unloads in the background and completes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}

namespace UnityEngine.UI
{
    public partial struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public partial class Selectable
    {
        public SpriteState spriteState { get; set; }
    }

    public partial class Scrollbar : Selectable { }
}
