// Stand-in for UnityWebRequest's raw uploads and request headers (UploadHandlerRaw, SetRequestHeader): they go
// into the real HTTP request.
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UploadHandler uploadHandler { get; set; }
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        partial void Prepare(HttpRequestMessage msg);
        partial void Prepare(HttpRequestMessage msg)
        {
            if (uploadHandler != null) msg.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var h in headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
        }
    }

    public partial class UploadHandler { public byte[] data { get; protected set; } }
    public partial class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
}
