// Stand-in for the cloud-drive SDK MELTAVIA.KodFileSystem: the service that lists a KOD folder over HTTP
// ({gateway}?explorer/pathList), the file types it answers with, and the preview slot that shows one file.
using System;
using System.Collections.Generic;
using LitJson;
using MELTAVIA.Net;
using UnityEngine;

namespace MELTAVIA.KodFileSystem
{
    public partial class KodFileBase
    {
        public string name, path, downloadPath, fileMd5 = "";
        public long size, mtime;
        public bool isFolder;
    }

    public partial class KodFile : KodFileBase { public string ext = ""; }
    public partial class KodFolder : KodFileBase { public KodFolder() { isFolder = true; } }

    public partial class KodListData { public KodFileBase[] AllFiles = new KodFileBase[0]; }

    public static partial class KodFileService
    {
        public static string gateway = "", user = "", pass = "", token = "";
        static KodFileService() { Engine.AddResetHook(() => Init("", "", "")); }

        public static void Init(string server, string username, string password) { gateway = server; user = username; pass = password; token = ""; }

        /// <summary>Lists a folder: folders first, then files; the callback hears the listing or an error text.</summary>
        public static void List(string path, Action<KodListData, string> callback)
        {
            WebRequest.GetTxt(gateway + "?explorer/pathList&accessToken=" + Uri.EscapeDataString(token) + "&path=" + Uri.EscapeDataString(path), null, res =>
            {
                if (res.Error != null) { callback(null, res.Error); return; }
                JsonData json;
                try { json = JsonMapper.ToObject(res.txt); } catch (Exception e) { callback(null, e.Message); return; }
                if (json["code"] == null || !(bool)json["code"]) { callback(null, json["data"]?.ToString() ?? "error"); return; }
                var files = new List<KodFileBase>();
                foreach (JsonData f in json["data"]["folderList"]) files.Add(Read(new KodFolder(), f));
                foreach (JsonData f in json["data"]["fileList"]) files.Add(Read(new KodFile { ext = f["ext"].ToString() }, f));
                callback(new KodListData { AllFiles = files.ToArray() }, null);
            });
        }

        static KodFileBase Read(KodFileBase file, JsonData f)
        {
            file.name = f["name"].ToString();
            file.path = f["path"].ToString();
            file.size = f["size"] == null ? 0 : (long)f["size"];
            file.mtime = f["mtime"] == null ? 0 : (long)f["mtime"];
            file.fileMd5 = f["hashMd5"]?.ToString() ?? "";
            file.downloadPath = gateway + "?explorer/fileOut&accessToken=" + token + "&path=" + file.path;
            return file;
        }
    }

    /// <summary>A preview slot of the file grid: shows one file, can be selected.</summary>
    public partial class KodFilePerview : MonoBehaviour
    {
        public KodFileBase file { get; private set; }
        public bool Selected { get; set; }
        public void Show(KodFileBase f) => file = f;
        public void Reset() { file = null; Selected = false; }
    }
}
