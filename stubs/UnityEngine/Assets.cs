// Stand-in for Unity's assets and scenes: Texture, Texture2D (reads a PNG or JPEG's size), Sprite, AssetBundle,
// SceneManager (keeps the scenes loaded). Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>Reads the image's size from its PNG or JPEG header; false where the bytes are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the size is read, from a PNG header or JPEG SOF0–SOF3 segment; Unity's
            // LoadImage decodes the pixels into the texture.
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { height = data[i + 5] << 8 | data[i + 6]; width = data[i + 7] << 8 | data[i + 8]; return true; }
                    i += 2 + len;
                }
            return false;
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public partial class AssetBundle : Object
    {
        internal byte[] bytes;
        /// <summary>
        /// Unload does nothing here, where Unity frees the bundle and, given true, its loaded
        /// objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static partial class SceneManager
    {
        static readonly List<string> loaded = new List<string>();
        static SceneManager() { Engine.AddResetHook(loaded.Clear); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            if (mode == LoadSceneMode.Single) loaded.Clear();
            loaded.Add(sceneName);
            op.Complete();
            return op;
        }
    }
}
