/*
 * Runs HTTP requests whose responses are read as a stream on background threads, then replays the
 * results on Unity's main thread through the message bus. StreamWebRequest takes
 * StartStreamWebRequest (url, method, body) directly. StartChatStreamRequest wraps one chat line
 * into a JSON body and re-sends it as StartStreamWebRequest. Each request becomes a
 * StreamWebRequestItem whose async callbacks only enqueue actions, which Update drains. Every
 * decoded chunk is published as SteamWebRequestStreamData and the full text as
 * StreamWebRequestResult, both addressed to the request URL. The SN classes are plain data shapes
 * with no logic here.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


namespace HotFix_Project
{
    public class StreamWebRequest : HFGenerateBase
    {
        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Listeners are registered on enable and removed on disable, so requests are accepted
            // only while the component is enabled.
            com.ootii.Messages.MessageDispatcher.AddListener(StartStreamWebRequest, OnSteamWebRequest);
            com.ootii.Messages.MessageDispatcher.AddListener(StartChatStreamRequest, OnChatStreamRequest);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            com.ootii.Messages.MessageDispatcher.RemoveListener(StartStreamWebRequest, OnSteamWebRequest);
            com.ootii.Messages.MessageDispatcher.RemoveListener(StartChatStreamRequest, OnChatStreamRequest);
        }


        private void OnSteamWebRequest(com.ootii.Messages.IMessage msg)
        {
            // msg.Data must be a StreamRequestParam; both callbacks defer their work through
            // mainThreadActions instead of touching Unity from the network thread.
            var p = msg.Data as StreamRequestParam;
            // 回调在线程池线程上，放入队列由Update在主线程处理
            StreamWebRequestItem item = new StreamWebRequestItem(p.url,p.type,p.body, (end) => mainThreadActions.Enqueue(() => OnStreamEnd(end)), (url, data) => mainThreadActions.Enqueue(() => OnStreamRead(url, data)));
            // A duplicate URL is only logged; both requests run, and their messages share the same
            // URL target.
            if (runningRequests.Exists(r => r.URL == p.url))
            {
                Debug.LogError("OnSteamWebRequest exist url = " + p.url);
            }
            runningRequests.Add(item);
            item.Start();
        }

        private void OnStreamRead(string url,string data)
        {
            Debug.Log("StreamWebRequest stream data: " + data);
            com.ootii.Messages.MessageDispatcher.SendMessage(url,SteamWebRequestStreamData, data);
        }

        /// <summary>
        /// The Contains check means an item not in the list produces no result; otherwise the item
        /// is removed before its text is published.
        /// </summary>
        private void OnStreamEnd(StreamWebRequestItem item)
        {
            if (runningRequests.Contains(item))
            {
                StringBuilder sb = item.GetData();
                runningRequests.Remove(item);
                com.ootii.Messages.MessageDispatcher.SendMessage(item.URL,StreamWebRequestResult, sb.ToString());
                Debug.Log("StreamWebRequest Result: " + sb.ToString());
            }
        }

        public class StreamRequestParam
        {
            public string url;
            public string type;
            public string body;
        }
        public const string StartStreamWebRequest = "StartStreamWebRequest"; //开始SteamWeb请求
        public const string StreamWebRequestResult = "StreamWebRequestResult"; //SteamWeb返回结果(回复结束才发送结果)
        public const string SteamWebRequestStreamData = "SteamWebRequestStreamData";// SteamWeb返回单个数据

        private List<StreamWebRequestItem> runningRequests = new List<StreamWebRequestItem>();
        /// <summary>
        /// A concurrent queue because network callbacks on pool threads enqueue while Update
        /// dequeues on the main thread.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<Action> mainThreadActions = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        #region ChatStream request
        public const string StartChatStreamRequest = "StartChatStreamRequest";// 开始chat请求
        private string chatStreamUrl = mStaticThings.I.chatserver + "/space/00000000-0000-0000-0000-000000000000/ai/chat/stream";
        public class StreamMessageItem
        {
            public string role;
            public string content;
        }
        public class StreamConfig
        {
            public int max_tokens;
            public int n;
        }
        public class StreamParamBody
        {
            public List<StreamMessageItem> messages;
            public StreamConfig config;
        }
        /// <summary>
        /// Each call sends a single user message with no earlier turns, capped at max_tokens 200
        /// and n 1.
        /// </summary>
        private void OnChatStreamRequest(com.ootii.Messages.IMessage msg)
        {
            string chat = (string)msg.Data;
            List<StreamMessageItem> messagesList = new List<StreamMessageItem>();
            messagesList.Add(new StreamMessageItem() { content = chat, role = "user" });
            StreamConfig config = new StreamConfig() { max_tokens = 200, n = 1 };
            string body = JsonMapper.ToJson( new StreamParamBody() { messages = messagesList, config = config }) ;
            Debug.Log(body);
            StreamRequestParam p = new StreamRequestParam() { url = chatStreamUrl, type = "POST", body = body };
            com.ootii.Messages.MessageDispatcher.SendMessageData(StartStreamWebRequest, p);
        }
        #endregion

        public override void Update()
        {
            base.Update();
            Action action;
            // Drains everything queued so far each frame in FIFO order, so a request's chunks are
            // published before its final result.
            while (mainThreadActions.TryDequeue(out action))
            {
                action();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Wraps one HttpWebRequest whose response is read in 1024-byte chunks. A stateful UTF-8
    /// decoder is kept across reads, and every chunk is also appended to requestData.
    /// </summary>
    public class StreamWebRequestItem
    {
        public string URL = "http://yourUrl.com/streaming_data";
        public string requestBody = "";
        public string requestType = "GET";
        System.Net.HttpWebRequest request;
        public StringBuilder requestData = new StringBuilder();
        public byte[] BufferRead = new byte[BUFFER_SIZE];
        private System.IO.Stream stream;
        private System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
        private const int BUFFER_SIZE = 1024;
        Action<StreamWebRequestItem> onEndCallBack;
        Action<string,string> onStreamRead;//url,data
        public StreamWebRequestItem(string url, string type,string body, Action<StreamWebRequestItem> callback, Action<string,string> readcallback)
        {
            URL = url;
            requestType = type;
            requestBody = body;
            onEndCallBack = callback;
            onStreamRead = readcallback;
        }
        /// <summary>
        /// The request body is written synchronously on the calling thread; only the response is
        /// awaited asynchronously. Both timeouts are 30 s. A body is sent only for POST
        /// (case-insensitive) with non-empty text. A write failure calls OnError, which fires the
        /// end callback before Start returns.
        /// </summary>
        public void Start()
        {
            request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URL);
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            request.Method = requestType;
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            request.Headers.Add("Accept-Language", "en-US,en;q=0.5");
            request.Headers.Add("apikey", "<API_KEY>");
            request.Headers.Add("apitoken", "<API_TOKEN>");

            request.Headers.Add("version", "2");
            request.ContentType = "application/json; charset=utf-8";
            if (requestType.ToUpper()== "POST" && requestBody.Length>0)
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(requestBody);
                request.ContentLength = data.Length;
                try
                {
                    System.IO.Stream reqStream = request.GetRequestStream();
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Flush();
                    reqStream.Close();
                }
                catch (Exception e)
                {
                    OnError(e);
                    return;
                }
            }
            request.AllowAutoRedirect = true;
            request.BeginGetResponse(OnResponseReceived, null);
        }

        /// <summary>
        /// Runs on a pool thread; failure to get the response ends the item through OnError with
        /// whatever data exists, here none.
        /// </summary>
        private void OnResponseReceived(IAsyncResult result)
        {
            try
            {
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.EndGetResponse(result);
                stream = response.GetResponseStream();
                stream.BeginRead(BufferRead, 0, BUFFER_SIZE, OnStreamRead, null);
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Each pass ends the read, decodes, notifies, appends and then starts the next read; a
        /// zero-byte read marks the end. Because the decoder keeps state, a 3-byte character split
        /// 2+1 across reads yields 0 chars from the first read and the whole character from the
        /// next. GetMaxCharCount(1024) gives 1025, enough room for any decode.
        /// </summary>
        private void OnStreamRead(IAsyncResult result)
        {
            int bytesRead;
            try
            {
                bytesRead = stream.EndRead(result);
            }
            catch (Exception e)
            {
                OnError(e);
                return;
            }
            if (bytesRead > 0)
            {
                char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(bytesRead)];
                int charCount = decoder.GetChars(BufferRead, 0, bytesRead, chars, 0);
                string data = new string(chars, 0, charCount);
                if (onStreamRead!=null)
                {
                    onStreamRead(URL, data);
                }
                requestData.Append(data);
                stream.BeginRead(BufferRead, 0, BUFFER_SIZE, OnStreamRead, null);
            }
            else
            {
                // 流结束
                OnEnd();
            }
        }

        // 请求失败（错误状态、超时、连接失败）也结束，返回已收到的数据
        private void OnError(Exception e)
        {
            Debug.LogError("StreamWebRequest error url = " + URL + " : " + e.Message);
            OnEnd();
        }

        /// <summary>
        /// The end callback receives this item, and StreamWebRequest uses the same reference to
        /// find it in runningRequests.
        /// </summary>
        public void OnEnd()
        {
            if (onEndCallBack!=null)
            {
                onEndCallBack(this);
            }
        }
        public StringBuilder GetData()
        {
            return requestData;
        }
    }

    /// <summary>
    /// Response wrapper shape with status, info and a data payload of scene and user; nothing in
    /// this code reads it.
    /// </summary>
    public class SNAllData
    {
        public int status;
        public string info;
        public SNData data;
    }

    public class SNData
    {
        public SNScene scene;
        public SNUser user;
    }

    public class SNScene
    {
        public string url; //场景地址
        public int encryption; //是否加密模式
        public string iconwait; //等待界面，加载进度条
        public string key; //加载进度条索引
        public string md5;
    }

    public class SNUser
    {
        public int gender;
        public string password;
        public string voiceid;
        public string avatarid;
        public string nickname;
        public string username;
        public string teachercode;
        public string roomid;
    }
}
