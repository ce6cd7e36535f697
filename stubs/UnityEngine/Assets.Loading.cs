// Stand-in for Unity's asset-bundle loading, scene switching and camera culling masks, as the loading-scene
// controller uses them. A scene bundle here is a file whose text is "scenes:" and then its scene paths, one a
// line; LoadFromFile (from an offset), LoadFromMemory and LoadFromStream read it at once (anything else loads as
// no bundle, as Unity's null assetBundle). SceneManager's active scene is the first one loaded ("Start" at boot).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle
    {
        string[] scenes = new string[0];
        public bool isStreamedSceneAssetBundle => scenes.Length > 0;
        public string[] GetAllScenePaths() => scenes;

        static AssetBundleCreateRequest Request(byte[] data)
        {
            var text = data == null ? "" : Encoding.UTF8.GetString(data);
            var op = new AssetBundleCreateRequest();
            if (text.StartsWith("scenes:"))
                op.assetBundle = new AssetBundle { bytes = data, scenes = text.Substring(7).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) };
            op.Complete();
            return op;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0) =>
            Request(File.Exists(path) ? File.ReadAllBytes(path).Skip((int)offset).ToArray() : null);
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Request(binary);
        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Request(ms.ToArray());
        }
    }

    public partial class Camera
    {
        /// <summary>The layers drawn, one bit a layer: all at first.</summary>
        public int cullingMask { get; set; } = -1;
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene { public string name { get; internal set; } }

    public static partial class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = loaded.Count > 0 ? loaded[0] : "Start" };
        public static Scene GetSceneByName(string name) => new Scene { name = name };
        public static void LoadScene(string sceneName) { loaded.Clear(); loaded.Add(sceneName); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            loaded.Remove(scene.name);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
