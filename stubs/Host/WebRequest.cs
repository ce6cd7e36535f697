// Stand-in for the app's web helper MELTAVIA.Net.WebRequest: text, image and form requests through the engine's
// UnityWebRequest on a runner object. The first callback hears every answer, an error with Error set; the second,
// where given, hears errors too.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTAVIA.Net
{
    public partial class WebResponse
    {
        public string Error;
        public string txt;
        public byte[] data;
        public Texture2D img;
    }

    public partial class WebRequest
    {
        class Runner : MonoBehaviour { }
        static Runner runner;
        static Runner Host => runner ? runner : runner = new GameObject("WebRequest").AddComponent<Runner>();

        /// <summary>GET, or a form POST where form fields are given.</summary>
        public static void GetTxt(string url, Dictionary<string, object> form, Action<WebResponse> callback, Action<WebResponse> onError = null)
        {
            UnityWebRequest request;
            if (form == null || form.Count == 0) request = UnityWebRequest.Get(url);
            else
            {
                var f = new WWWForm();
                foreach (var kv in form) f.AddField(kv.Key, kv.Value?.ToString());
                request = UnityWebRequest.Post(url, f);
            }
            Host.StartCoroutine(Send(request, false, callback, onError));
        }

        public static void GetImg(string url, Action<WebResponse> callback, Action<WebResponse> onError = null) =>
            Host.StartCoroutine(Send(UnityWebRequest.Get(url), true, callback, onError));

        public static void Post(string url, WWWForm form, Action<WebResponse> callback, Action<WebResponse> onError) =>
            Host.StartCoroutine(Send(UnityWebRequest.Post(url, form), false, callback, onError));

        static IEnumerator Send(UnityWebRequest request, bool image, Action<WebResponse> callback, Action<WebResponse> onError)
        {
            yield return request.SendWebRequest();
            var res = new WebResponse { Error = request.error, data = request.downloadHandler.data, txt = request.downloadHandler.text };
            if (res.Error == null && image)
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(res.data)) res.img = tex; else res.Error = "not an image";
            }
            callback?.Invoke(res);
            if (res.Error != null) onError?.Invoke(res);
        }
    }
}
