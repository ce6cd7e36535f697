// Stand-in for the app's side of the cloud drive, photos and voice: the KOD explorer controller (it passes a picked
// file on to the room's media dispatch) and the PDF controller (each hands its patched method over to the hot-fix
// patch class, as the app's injected method does), the photo camera and orders, the message data classes, the voice
// and chat hosts (settings), and WAV decoding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.ootii.Messages;
using UnityEngine;

public partial class mStaticThings
{
    public Camera Photocamera = new GameObject("Photocamera").AddComponent<Camera>();
    public bool ismobile, isAdmin, sadmin, IsSelfJoinScene;
    /// <summary>The platform letter of scene bundles ("w" Windows, "a" Android).</summary>
    public string ThisKODfileUrl = "", ThisKODfileServer = "", nowRoomServerUrl = "", now_groupid = "", now_ScenePrefix = "w";
    /// <summary>Hosts of the voice service and the chat service; runs point them at the server stand-in.</summary>
    public string voiceserver = "http://voice.example", chatserver = "http://chatservice.example";

    MonoBehaviour runner;
    public Coroutine StartCoroutine(IEnumerator routine) =>
        (runner ? runner : runner = new GameObject("mStaticThings").AddComponent<MonoBehaviour>()).StartCoroutine(routine);
}

public partial class GameManager
{
    public OrderController orderController = new OrderController();
    public PcScreenCameraControler pcScreenCameraControler = new PcScreenCameraControler();
}

public partial class UserLoginController { public string nowfilekind = "1"; }

/// <summary>The orders sent to the room; kept in the order they were committed.</summary>
public partial class OrderController
{
    public readonly List<(VROrderName order, bool all, bool save)> committed = new List<(VROrderName, bool, bool)>();
    public void CommitWsEnumOrder(VROrderName order, bool all, bool save = false) => committed.Add((order, all, save));
}

public partial class PcScreenCameraControler { public Camera RendertextureCamera = new GameObject("RendertextureCamera").AddComponent<Camera>(); }

public partial class KodExplorerVRController
{
    public bool isKODonline, UseKODRealURL;
    string _username = "", _pass = "";
    public int relogins;
    /// <summary>The explorer passes the file the hot-fix picked on to the room's media dispatch.</summary>
    public KodExplorerVRController() => MessageDispatcher.AddListener(VrDispMessageType.WS_SHOW_ONE_MEDIAFILE.ToString(),
        m => MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_BCAST_OPEN_SELECTED.ToString(), m.Data, 0));
    /// <summary>Patched by the hot-fix: the app hands over to HotfixKodExplorerVRController.KODLogin.</summary>
    public void KODLogin(string fileserver, string fileurl, string username, string pass) =>
        HotfixPatch.Run("HotfixKodExplorerVRController", "KODLogin", this, fileserver, fileurl, username, pass);
    public void ReLogin() { relogins++; KODLogin(mStaticThings.I.ThisKODfileServer, mStaticThings.I.ThisKODfileUrl, _username, _pass); }
}

public partial class VRSDKPDFKODController
{
    /// <summary>The PDFs the app's own method opened.</summary>
    public readonly List<object> opened = new List<object>();
    /// <summary>Patched by the hot-fix: the app hands over to HotfixCode_VRSDKPDFKODController.KODGetOnePDF.</summary>
    public void KODGetOnePDF(IMessage msg)
    {
        if (!HotfixPatch.Run("HotfixCode_VRSDKPDFKODController", "KODGetOnePDF", this, msg)) opened.Add(msg.Data);
    }
}

public enum KodCloudVRLoginEvents { REQUEST, TakePhoto }
public partial class KodCloudVRLoginParames { public string filekind, fileserver, fileurl, username, pass; }
public partial class KodCloudVRFileParames { public byte[] bytes; public string filename, ext; }

public partial class WsMediaFile
{
    public string url = "", fileMd5 = "", name = "", ext = "", mtime = "", size = "", roomurl = "", preurl = "";
    public bool isupdate;
}

public enum VoiceDispMessageType { ReJoinRoom, VRConnectRoomVoice, VoiceResult }
public partial class AudioRecodingResult { public string result; }

/// <summary>Reads a 16-bit PCM WAV file: its rate, sample count and left channel as floats.</summary>
public partial class WAV
{
    public float[] LeftChannel;
    public int ChannelCount, SampleCount, Frequency;
    public WAV(byte[] wav)
    {
        ChannelCount = BitConverter.ToInt16(wav, 22);
        Frequency = BitConverter.ToInt32(wav, 24);
        int pos = 12;
        while (!(wav[pos] == 'd' && wav[pos + 1] == 'a' && wav[pos + 2] == 't' && wav[pos + 3] == 'a')) pos += 8 + BitConverter.ToInt32(wav, pos + 4);
        int size = BitConverter.ToInt32(wav, pos + 4);
        pos += 8;
        SampleCount = size / 2 / ChannelCount;
        LeftChannel = new float[SampleCount];
        for (int i = 0; i < SampleCount; i++) LeftChannel[i] = BitConverter.ToInt16(wav, pos + i * 2 * ChannelCount) / 32768f;
    }
}
