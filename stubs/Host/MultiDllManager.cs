// Stand-in for the app's loader of extra hot-fix assemblies: it keeps what it is handed.
using System.Collections.Generic;

public partial class MultiDllManager
{
    public enum MultiDllLoadType { Share, Single }
    public static MultiDllManager Instance { get; } = new MultiDllManager();
    public readonly List<MultiDllInstanceData> loaded = new List<MultiDllInstanceData>();
    public void LoadOnlineDllAssembly(MultiDllInstanceData data, MultiDllLoadType type, bool startNow) => loaded.Add(data);
}

public partial class MultiDllInstanceData
{
    public string name;
    public byte[] dll, pdb;
    public MultiDllInstanceData(string name, byte[] dll, byte[] pdb) { this.name = name; this.dll = dll; this.pdb = pdb; }
}
