// Plays the app's part: starts the server stand-in, points the app's settings at it, hosts every hot-fix
// behaviour class of the build (or those named on the command line) on its own GameObject under one UI root,
// runs frames for a few simulated seconds and prints the log.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        AppServer.Current.PointAppHere();
        var root = new GameObject("UIRoot").transform;
        var types = typeof(Main_UI.LoginPanel).Assembly.GetTypes()
            .Where(t => typeof(HFGenerateBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
            .Where(t => args.Length == 0 || args.Contains(t.Name))
            .OrderBy(t => t.FullName);
        foreach (var type in types)
        {
            var go = new GameObject(type.Name);
            go.transform.SetParent(root, false);
            GeneralScriptBehaviour.Host(go, type);
            Debug.Log("Hosted " + type.FullName);
        }
        Engine.Run(3f);
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:F2} s simulated), {Engine.Log.Count} log lines.");
    }
}
