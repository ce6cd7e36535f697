using System.Linq;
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
        Assert.Equal(new[] { "Init", "Awake", "OnEnable", "Start" },
            Engine.Log.Where(l => l.StartsWith("HoffixTestMono")).Select(l => l.Split(' ')[1].TrimEnd('!')).Distinct());
        // A class whose scene data the example leaves blank may fail as it would in Unity; these need none.
        foreach (var name in new[] { "LoginPanel", "DemoCode", "LoadDllByDown", "OrderPanel", "Test.", "ChangeTextColor", "ChangeImageColor", "ChangeButtonColor", "ChangeUIDefaultColor", "ILYoutubeController" })
            Assert.DoesNotContain(Engine.Log, l => l.StartsWith("[Exception]") && l.Contains("." + name));
    }

    [Fact]
    public void HoffixTestMonoLogsItsLifecycle()
    {
        var t = Host<HotFix_Project.HoffixTestMono>();
        Engine.Step();
        t.BaseMono.gameObject.SetActive(false);
        Assert.Equal(new[] { "Init", "Awake", "OnEnable", "Start", "OnDisable" },
            Engine.Log.Select(l => l.Split(' ')[1].TrimEnd('!')));
    }
}
