/*
 * Relays video and web-page controls from nine buttons to other participants. Playback buttons do
 * not drive the local player, except Pause; each sends a WsChangeInfo order tagged with the local
 * avatar id on the WsScript message. Pause, Back and Forward encode the position as a fraction of
 * the video, read from the shared VideoPlayer. Scroll buttons move the canvas web view by 800 on
 * one axis and, when Syn is set, broadcast the same scroll as a CanvasWebviewActionFrame.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Vuplex.WebView;
using com.ootii.Messages;
using UnityEngine.Video;


namespace Main_UI
{
public class VideoPlayControl : HFGenerateBase
{
    VideoPlayer univideoPlayer;

    public bool Syn;


    public bool isinit;

    public CanvasWebViewPrefab WebCanvasPrefab;


    public override void Init()
    {
        // Extra data 0 to 8 map to scroll up, down, left, right, back, stop, pause, play and
        // forward, in that order.
        BaseMono.ExtralDatas[0].Target.GetComponent<Button>().onClick.AddListener(() => { Scrollup(); });
        BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.AddListener(() => { Scrolldown(); });
        BaseMono.ExtralDatas[2].Target.GetComponent<Button>().onClick.AddListener(() => { Scrollleft(); });
        BaseMono.ExtralDatas[3].Target.GetComponent<Button>().onClick.AddListener(() => { Scrollright(); });
        BaseMono.ExtralDatas[4].Target.GetComponent<Button>().onClick.AddListener(() => { WsBack1(); });
        BaseMono.ExtralDatas[5].Target.GetComponent<Button>().onClick.AddListener(() => { WsStop(); });
        BaseMono.ExtralDatas[6].Target.GetComponent<Button>().onClick.AddListener(() => { WsPause(); });
        BaseMono.ExtralDatas[7].Target.GetComponent<Button>().onClick.AddListener(() => { WsPlay(); });
        BaseMono.ExtralDatas[8].Target.GetComponent<Button>().onClick.AddListener(() => { WsForward1(); });
        // Binds to the VideoPlayer at this path under the GameManager object; its frame and
        // frameCount give the positions sent below.
        univideoPlayer = GameManager.Instance.gameObject.transform.Find("VRTools/VideoControl/BigScreennativeVideoPlayer").GetComponent<VideoPlayer>();

    }


   public override void Awake()
   {
   }

   public override void Start()
   {
   }

   public override void OnEnable()
   {
       Debug.Log("HoffixTestMono OnEnable!");
      
   }

   public override void OnDisable()
   {

   }

   public override void Update()
   {
  
       
   }




    #region 播放控制


    public void WsPlay()
    {
        SendWsOrder("wsvideoPlay");
    }
    public void WsStop()
    {
        SendWsOrder("wsvideoStop");
    }
    public void WsPause()
    {
        univideoPlayer.Pause();
        
        // b carries progress as a fraction: frame 300 of 1200 is sent as 0.25.
        WsChangeInfo wsmessage = new WsChangeInfo { id = mStaticThings.I.mAvatarID, a = "wsvideoPauseFrame", b=(univideoPlayer.frame/(float)univideoPlayer.frameCount).ToString() };
        MessageDispatcher.SendMessage(this, WsMessageType.WsScript.ToString(), wsmessage, 0);
    }
    void SendWsOrder(string order)
    {
        WsChangeInfo wsmessage = new WsChangeInfo { id = mStaticThings.I.mAvatarID, a =order };
        MessageDispatcher.SendMessage(this, WsMessageType.WsScript.ToString(), wsmessage, 0);
    }

    public void WsBack1()
    {
        // Steps one hundredth of the video back, clamped to 0..1: frame 500 of 1000 gives 0.49,
        // while frame 5 gives -0.005, which is clamped to 0.
        SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount - 0.01f, 0.0f, 1.0f));
    }
    public void WsForward1()
    {
        SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount + 0.01f, 0.0f, 1.0f));
    }


    void SendWsFrame(float frame)
    {
        WsChangeInfo wsmessage = new WsChangeInfo { id = mStaticThings.I.mAvatarID, a = "wsvideoPlayFrame",b=frame.ToString() };
        MessageDispatcher.SendMessage(this, WsMessageType.WsScript.ToString(), wsmessage, 0);
    }
    #endregion


    #region 网页播放


    public void Scrollup()
    {
        // Scrollup passes -800 and Scrolldown +800, so negative Y means up here, as negative X
        // means left.
        ScrollUpdown(-800);
    }
    public void Scrolldown()
    {
        ScrollUpdown(800);
    }
    public void Scrollleft()
    {
        ScrollLeftright(-800);
    }
    public void Scrollright()
    {
        ScrollLeftright(800);
    }
    #region CanvasWebView
    public void ScrollUpdown(float distance)
    {
        Scroll(new Vector2(0, distance));
    }
    public void ScrollLeftright(float distance)
    {
        Scroll(new Vector2(distance, 0));
    }
    public void Scroll(Vector2 svector)
    {
        // Nothing happens, locally or over the network, while isinit is false.
        if (isinit)
        {

            WebCanvasPrefab.WebView.Scroll(svector);
            // The local scroll is applied first; Syn only decides whether the same vector is also
            // sent to others.
            if (Syn)
            {
                CanvasWebviewActionFrame cwafc = new CanvasWebviewActionFrame { id = mStaticThings.I.mAvatarID, type = CanvasWebviewActionType.Scroll, v2 = svector };
                MessageDispatcher.SendMessage(this, WsMessageType.Sdkobj_CanvasWebview.ToString(), cwafc, 0);
            }
        }
    }
    #endregion
    #endregion
}
}
