// Stand-in for Unity's skinned meshes, asset-bundle requests and Application.persistentDataPath:
// plain, they keep what is set through them (enabled flags, blend-shape names and weights). Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        /// <summary>The blend shapes the mesh was imported with, by index.</summary>
        public List<string> blendShapeNames = new List<string>();
        public int blendShapeCount => blendShapeNames.Count;
        public int GetBlendShapeIndex(string blendShapeName) => blendShapeNames.IndexOf(blendShapeName);
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static partial class Application
    {
        /// <summary>The app's data folder: a folder under the system's temp folder.</summary>
        public static string persistentDataPath { get; } =
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "HotFix_Project.persistent")).FullName;
    }
}
