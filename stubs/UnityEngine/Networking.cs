// Stand-in for UnityEngine.Networking: UnityWebRequest doing real HTTP through System.Net.Http.
// The frame driver lets a request in flight finish before the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields, sent url-encoded, or as multipart where a file is added.</summary>
    public partial class WWWForm
    {
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();
        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => fields.Add((fieldName, i.ToString()));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream") =>
            files.Add((fieldName, contents, fileName, mimeType));
        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var multi = new MultipartFormDataContent();
            foreach (var f in fields) multi.Add(new StringContent(f.value), f.name);
            foreach (var f in files) { var c = new ByteArrayContent(f.data); c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime); multi.Add(c, f.name, f.file); }
            return multi;
        }
    }
}

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        /// <summary>
        /// Every request gets a buffer here, even one made with the plain constructors, while in
        /// Unity only factories such as Get set one and new UnityWebRequest(url) has none.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri) { method = "POST", form = form };
        internal WWWForm form;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation(this);
            var task = Send();
            Engine.pending.Add(() => task.IsCompleted);
            op.task = task;
            return op;
        }

        async Task Send()
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = Uri.UnescapeDataString(url.Substring(7));
                if (System.IO.File.Exists(path)) { downloadHandler?.Receive(System.IO.File.ReadAllBytes(path)); result = Result.Success; responseCode = 200; }
                else { result = Result.ConnectionError; error = "Cannot open file " + path; }
                isDone = true;
                return;
            }
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
            if (form != null) msg.Content = form.Content();
            Prepare(msg);
            // A timeout of 0 falls back to 30 seconds here, while in Unity 0 means the request
            // never times out.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30));
            try
            {
                using var resp = await client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                var data = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                downloadHandler?.Receive(data);
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; }
            catch (Exception) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            isDone = true;
        }

        /// <summary>
        /// The body is empty here, while Unity's Dispose frees the native request and, by default,
        /// its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone { get => task != null && task.IsCompleted; protected internal set { } }
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; protected set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] bytes) { data = bytes; }
    }
    public partial class DownloadHandlerBuffer : DownloadHandler { }

    public partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string name;
        public DownloadHandlerAssetBundle(string name) { this.name = name; }
        public AssetBundle assetBundle { get; private set; }
        /// <summary>
        /// The bytes are kept as they are and not parsed, while Unity's handler loads an asset
        /// bundle from them.
        /// </summary>
        internal override void Receive(byte[] bytes) { base.Receive(bytes); assetBundle = new AssetBundle { name = name, bytes = bytes }; }
    }

    public static partial class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(System.IO.Path.GetFileName(new Uri(uri).AbsolutePath)) };
    }
}
