// Stand-in for UnityEngine.Networking: UnityWebRequest doing real HTTP through System.Net.Http.
// The frame driver lets a request in flight finish before the next frame.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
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
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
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

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone { get => task != null && task.IsCompleted; protected internal set { } }
    }

    public class DownloadHandler
    {
        public byte[] data { get; protected set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] bytes) { data = bytes; }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string name;
        public DownloadHandlerAssetBundle(string name) { this.name = name; }
        public AssetBundle assetBundle { get; private set; }
        internal override void Receive(byte[] bytes) { base.Receive(bytes); assetBundle = new AssetBundle { name = name, bytes = bytes }; }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(System.IO.Path.GetFileName(new Uri(uri).AbsolutePath)) };
    }
}
