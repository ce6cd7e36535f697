/*
 * Runs the example program and single hosted hot-fix classes on the test engine, and checks what
 * they write to Engine.Log. LoadBundle is the shared path for the bundle tests: it sets
 * LoadDllByDown's private script paths by reflection, starts its private LoadAB coroutine, runs
 * the engine and returns what MultiDllManager loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

public class StartTests : HostTest
{
    [Fact]
    public void ExampleHostsEveryClassAndRuns()
    {
        Program.Main(new string[0]);
        foreach (var name in new[] { "LoginPanel", "DemoCode", "LoadDllByDown", "OrderPanel", "Test", "ChangeUIDefaultColor" })
            Assert.Contains(Engine.Log, l => l.StartsWith("Hosted ") && l.EndsWith("." + name));
        // Each HoffixTestMono line is cut to its second word without a trailing "!", and Distinct
        // keeps first-seen order, so the four lifecycle calls must first appear in exactly this
        // order.
        Assert.Equal(new[] { "Init", "Awake", "OnEnable", "Start" },
            Engine.Log.Where(l => l.StartsWith("HoffixTestMono")).Select(l => l.Split(' ')[1].TrimEnd('!')).Distinct());
        // A class whose scene data the example leaves blank may fail as it would in Unity; these need none.
        foreach (var name in new[] { "LoginPanel", "DemoCode", "LoadDllByDown", "OrderPanel", "Test.", "ChangeTextColor", "ChangeImageColor", "ChangeButtonColor", "ChangeUIDefaultColor", "ILYoutubeController" })
            Assert.DoesNotContain(Engine.Log, l => l.StartsWith("[Exception]") && l.Contains("." + name));
    }

    /// <summary>Starts LoadDllByDown's bundle download at a path of the server, its scripts at x.dll and x.pdb there.</summary>
    static List<MultiDllInstanceData> LoadBundle(string bundle)
    {
        (Server.State["bundles"]["x.dll"], Server.State["bundles"]["x.pdb"]) = ("dll", "pdb");
        // loaded is a list on a shared singleton, so it is cleared first and the returned list
        // then holds only what this download adds.
        MultiDllManager.Instance.loaded.Clear();
        var s = Host<HotFix_Project.LoadDllByDown>();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(HotFix_Project.LoadDllByDown).GetField("dllPath", flags).SetValue(s, Server.Url + "/bundle?name=x.dll");
        typeof(HotFix_Project.LoadDllByDown).GetField("pdbPath", flags).SetValue(s, Server.Url + "/bundle?name=x.pdb");
        // LoadAB is private and returns an IEnumerator, so it is invoked by reflection with the
        // bundle URL and 0f and run as a coroutine on the host MonoBehaviour.
        s.BaseMono.StartCoroutine((IEnumerator)typeof(HotFix_Project.LoadDllByDown).GetMethod("LoadAB", flags).Invoke(s, new object[] { Server.Url + "/bundle?name=" + bundle, 0f }));
        Engine.Run(1f);
        return MultiDllManager.Instance.loaded;
    }

    [Fact] // mended: an error status is no bundle
    public void LoadDllByDown_BundleNotFound_LoadsNothing()
    {
        Assert.Empty(LoadBundle("none.scene"));
        Assert.True(Logged("error:HTTP/1.1 404"));
    }

    [Fact] // mended: the bundle's scripts are downloaded and loaded
    public void LoadDllByDown_LoadsTheDownloadedScripts()
    {
        var dll = Assert.Single(LoadBundle("wclass.scene"));
        Assert.Equal(("dll", "pdb"), (Encoding.UTF8.GetString(dll.dll), Encoding.UTF8.GetString(dll.pdb)));
    }

    [Fact]
    public void HoffixTestMonoLogsItsLifecycle()
    {
        var t = Host<HotFix_Project.HoffixTestMono>();
        Engine.Step();
        t.BaseMono.gameObject.SetActive(false);
        // Every log line is compared here, so the log must hold only this class's lines, ending
        // with OnDisable after the object is deactivated.
        Assert.Equal(new[] { "Init", "Awake", "OnEnable", "Start", "OnDisable" },
            Engine.Log.Select(l => l.Split(' ')[1].TrimEnd('!')));
    }
}
