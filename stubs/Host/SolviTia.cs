// Stand-in for the SolviTia SDK calls of the test scaffold: SDK messages on the ootii dispatcher, an image read
// from a local file, and a countdown on simulated time.
using System;
using System.Collections.Generic;
using System.IO;
using com.ootii.Messages;
using UnityEngine;

namespace SolviTia
{
    public static partial class SDKMessage
    {
        public static void AddListener(string key, MessageHandler handler) => MessageDispatcher.AddListener(key, handler);
        public static void RemoveListener(string key, MessageHandler handler) => MessageDispatcher.RemoveListener(key, handler);
    }

    public partial class SDKWebResponse
    {
        public Texture2D img;
        public string error;
    }

    public static partial class SDKWebRequest
    {
        static readonly List<(float end, float next, Action done, Action<float> tick)> countdowns = new List<(float, float, Action, Action<float>)>();
        static SDKWebRequest()
        {
            Engine.AddFrameHook(Tick);
            Engine.AddResetHook(countdowns.Clear);
        }

        public static void GetImg(string path, Action<SDKWebResponse> callback)
        {
            var res = new SDKWebResponse();
            if (!File.Exists(path)) res.error = "file not found: " + path;
            else
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(path))) res.img = tex; else res.error = "not an image: " + path;
            }
            callback(res);
        }

        /// <summary>Counts down a span of seconds: the tick hears the seconds left once a second, then done is called.</summary>
        public static void TimeDelayUnit(float seconds, Action done, Action<float> tick) =>
            countdowns.Add((Time.time + seconds, Time.time + 1, done, tick));

        static void Tick()
        {
            for (int i = 0; i < countdowns.Count; i++)
            {
                var c = countdowns[i];
                if (Time.time >= c.end) { countdowns.RemoveAt(i--); c.done?.Invoke(); }
                else if (Time.time >= c.next) { countdowns[i] = (c.end, c.next + 1, c.done, c.tick); c.tick?.Invoke((float)Math.Round(c.end - Time.time)); }
            }
        }
    }
}
