/*
 * Three message-driven controllers that work through the shared MessageDispatcher.
 * SpeakToRobotController keeps static state: a flag for other users and a list of avatar IDs that
 * have muted themselves. It updates the list from WS_C_CHANGEINFO broadcasts and stores it as room
 * extra data, reloads it after AgoraUserJoinChannel, and clears it when the user leaves or changes
 * channel. SwitchToThirdPersionController connects a UI button and room and scene events to
 * ThirdPersionController, and uses the enableswitch flag to block view switching while rooms
 * connect and scenes load. SwitchChannelController reads a cached three-field config file and
 * broadcasts it with the sender's position and scale; each receiver within range then connects to
 * the named channel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using com.ootii.Messages;
using HotFix_Project;
using LitJson;
using MELTAVIA.Caches;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class SpeakToRobotController
    {
        public const string StartSpeakToRobot = "StartSpeakToRobot";
        public const string StopSpeakToRobot = "StopSpeakToRobot";

        /// <summary>
        /// Peers match broadcasts on this string value, not on the constant's name, so the value
        /// must stay the same on every client.
        /// </summary>
        public const string SendSpeakInfoToServer = "SendSpeakRobotToServer"; // txt :(string)给机器人分身说话的用户avatar,(int)1/0 开始说话或停止说话

        /// <summary>
        /// Key for the room extra data that holds the JSON list of self-muted avatar IDs; it is
        /// used for the save, the request and the response filter.
        /// </summary>
        public const string SpeakRobotServerData = "SpeakRobotServerDataKey";

        /// <summary>
        /// Set only by the StartSpeakToRobot handler and reset by StopSpeakToRobot and ClearData.
        /// </summary>
        public static bool bMuteRemoteAccRobot = false;//静止其它人给机器人分身说话
        /// <summary>
        /// Filled only by the WS_C_CHANGEINFO handler, or replaced as a whole by the
        /// GET_ROOM_EXTRADATA_RESP handler.
        /// </summary>
        public static List<string> listMuteSelfAccRobot = new List<string>();//自己东道主静音列表

        /// <summary>
        /// Registers every handler for this class. The handlers are lambdas, so they cannot be
        /// removed by reference later.
        /// </summary>
        public static void Init()
        {
            // Payload is "actorId,muteothers,muteself". For example, "x,1,0" sets the flag and
            // sends nothing, while "x,0,1" clears the flag and broadcasts a self-mute. A payload
            // with fewer than three fields is ignored, and a field that is not a number parses as
            // 0.
            MessageDispatcher.AddListener(StartSpeakToRobot, (msg) =>
            {
                string param = (string) msg.Data;
                string[] pps = param.Split(',');
                if (pps.Length>=3)
                {
                    string _actorId = pps[0];
                    int muteothers = 0;
                    int.TryParse(pps[1], out muteothers);
                    int muteself = 0;
                    int.TryParse(pps[2], out muteself);

                    bMuteRemoteAccRobot = muteothers > 0;
                    
                    if (muteself > 0)
                    {
                        // The broadcast carries the local avatar ID. The list itself changes only
                        // when the WS_C_CHANGEINFO handler receives the broadcast.
                        SendToServerSpeakInfo(true);
                    }
                }
                
            });
            MessageDispatcher.AddListener(StopSpeakToRobot, (msg) =>
            {
                bMuteRemoteAccRobot = false;//打开分身说话
                // An unmute is broadcast only if the local avatar is currently in the shared list.
                if (listMuteSelfAccRobot.Contains(mStaticThings.I.mAvatarID))
                {
                    SendToServerSpeakInfo(false); //原先静音了其他人，停止后要打开
                }
            });
            MessageDispatcher.AddListener(WsMessageType.WS_C_CHANGEINFO.ToString(), (msg) =>
            {
                // Field b holds the avatar ID and field c holds "1" or "0", as built by
                // SendToServerSpeakInfo.
                WsCChangeInfo data = msg.Data as WsCChangeInfo;
                if (data.a == SendSpeakInfoToServer)
                {
                    string avatarid = data.b;
                    int muteType = 0;
                    int.TryParse(data.c, out muteType);
                    // Set to true only when the list really changes, so a repeated mute, or an
                    // unmute of an ID that is not in the list, does not trigger a save.
                    bool bSetData = false;
                    if (muteType > 0)
                    {
                        if (!listMuteSelfAccRobot.Contains(avatarid))
                        {
                            listMuteSelfAccRobot.Add(avatarid);
                            bSetData = true;
                        }
                    }
                    else
                    {
                        if (listMuteSelfAccRobot.Contains(avatarid))
                        {
                            listMuteSelfAccRobot.Remove(avatarid);
                            bSetData = true;
                        }
                    }

                    // Only the client whose avatar ID equals
                    // AgoraShareController.GetSaveDataUser() writes the list back to the room.
                    if (bSetData &&AgoraShareController.GetSaveDataUser() == mStaticThings.I.mAvatarID)
                    {
                        //通知服务器，本地数据发生变化，需要修正
                        SaveDataToServer();
                    }
                }
            });
            
            MessageDispatcher.AddListener(WsMessageType.GET_ROOM_EXTRADATA_RESP.ToString(), (msg) =>
            {
                Dictionary<string, string> rp = msg.Data as Dictionary<string, string>;
                // Accepts only a response that contains exactly this one key; a response with
                // extra keys is ignored.
                if (rp.ContainsKey(SpeakRobotServerData) && rp.Count == 1)
                {
                    // Replaces the list object with the deserialized one instead of merging into
                    // it.
                    listMuteSelfAccRobot = JsonMapper.ToObject<List<string>>( rp[SpeakRobotServerData]);
                }
            });
            MessageDispatcher.AddListener(VrDispMessageType.WS_LEAVECHANNGE.ToString(), (msg) =>
            {
                // Leaving the channel resets both the flag and the list. The list is fetched again
                // on the next AgoraUserJoinChannel.
                ClearData();
            });
            MessageDispatcher.AddListener(VrDispMessageType.ConnectToNewChanel.ToString(), (msg) =>
            {
                // The same ConnectToNewChanel message is sent by SwitchChannelController when a
                // channel switch is accepted.
                ClearData();
            });
            MessageDispatcher.AddListener("AgoraUserJoinChannel", (msg) =>
            {
                // The request sets only the key, and its answer arrives through the
                // GET_ROOM_EXTRADATA_RESP handler above.
                VRSaveRoomData rd = new VRSaveRoomData()
                {
                    key = SpeakRobotServerData
                };
                MessageDispatcher.SendMessageData(WsMessageType.GET_ROOM_EXTRADATA_REQ.ToString(), rd);
            });
        }

        public static void ClearData()
        {
            bMuteRemoteAccRobot = false;
            listMuteSelfAccRobot.Clear();
        }
        
        public static bool IsUserMuteSelf(string user)
        {
            return listMuteSelfAccRobot.Contains(user);
        }
        
        public static void SendToServerSpeakInfo(bool bmuteself)
        {
            WsCChangeInfo data = new WsCChangeInfo();
            data.a = SendSpeakInfoToServer;
            data.b = mStaticThings.I.mAvatarID;
            // A value of "1" makes receivers add the avatar ID and "0" makes them remove it,
            // because the handler parses c and tests whether it is greater than 0.
            data.c = bmuteself?"1":"0";
            
            MessageDispatcher.SendMessage("",WsMessageType.WS_C_CHANGE.ToString(),data);
        }

        public static void SaveDataToServer()
        {
            // Serializes the whole list as a JSON array, such as ["a","b"], and the
            // GET_ROOM_EXTRADATA_RESP handler deserializes it back into a List<string>.
            string jsondata = JsonMapper.ToJson(listMuteSelfAccRobot);
            Debug.Log("SpeakToRobotController muteself data = " + jsondata);

            VRSaveRoomData data = new VRSaveRoomData
            {
                sall = false,
                key = SpeakRobotServerData,
                value = jsondata,
                forever = false,
            };

            MessageDispatcher.SendMessage("", WsMessageType.SET_ROOM_EXTRADATA_REQ.ToString(), data);
        }

        public static void Update()
        {
            
        }
        
        
        
    }
    
    public class SwitchToThirdPersionController : HFGenerateBase
    {
        private const string ThirdPersionChangeCameraOffset = "ThirdPersionChangeCameraOffset";
        private const string RevertThirdPersionCameraOffset = "RevertThirdPersionCameraOffset";
        /// <summary>
        /// Default third-person camera offset, set in Start and restored by OnRevertCameraOffset.
        /// </summary>
        private Vector3 thirdpersionCameraOffset;
        private const string LockThirdPersionChangeModeReq = "LockThirdPersionChangeModeReq";

        private Transform first;
        private Transform third;
        Canvas Canvas_Pic;
        /// <summary>
        /// Set to false when a scene load starts or when a room connect changes the linked scene.
        /// Set back to true by SceneLoadEnd or OnRoomConnect. It gates both the button and
        /// CheckCanSwitchThirdPerson.
        /// </summary>
        bool enableswitch = true;
        Button switchButton;

        public override void Awake()
        {
            base.Awake();
            // The auto-switch checks in OnRoomConnect, SceneLoadEnd and OnAvatarLoaded all read
            // this value.
            mStaticThings.I.AutoSwitchtoThirdPerson = true;
        }
        public override void Start()
        {
            base.Start();
            UnityEngine.Debug.Log("OnSwitchViewMode Start = ");

            // The order of ExtralDatas is fixed: 0 is the button, 1 is the first-person object and
            // 2 is the third-person object.
            switchButton = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            first = BaseMono.ExtralDatas[1].Target;
            third = BaseMono.ExtralDatas[2].Target;
            
            Canvas_Pic = GameManager.Instance.bigScreenController.BigscreenCanvas;
            switchButton.onClick.AddListener(OnSwitchViewMode);
            thirdpersionCameraOffset = new Vector3(0, 0, -2.6f);
            ThirdPersionController.Instance.AddViewModeChangeHandle(OnThirdPersionChange);
            ThirdPersionController.Instance.CheckCanSwitchThirdPerson=CheckCanSwitchThirdPerson;
            // Applies mode 0 immediately, so the first-person object starts visible and the
            // third-person object starts hidden.
            OnThirdPersionChange(0);
        }

        public override void Update()
        {
            base.Update();

        }

        void OnThirdPersionChange(int mode)
        {
            // The main camera can change with the view mode, so the big-screen canvas is pointed
            // at the current camera on every change.
            Canvas_Pic.worldCamera = mStaticThings.I.GetCurrentMainCamera().GetComponent<Camera>();
            ThirdPersionController.Instance.SetThirdPersionConfig(thirdpersionCameraOffset, 10, 10, -10, 60, 1);
            // A mode of 2 or less shows the first-person object; a mode of 3 or more shows the
            // third-person object.
            this.first.gameObject.SetActive(mode <= 2);
            this.third.gameObject.SetActive(mode > 2);
        }

        /// <summary>
        /// Each AddListener here has a matching RemoveListener in OnDisable, and the two lists must
        /// stay paired.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(VrDispMessageType.ROOM_DISCONNECT.ToString(), RoomDisConnected);

            MessageDispatcher.AddListener(VrDispMessageType.PreLoadScene.ToString(), SceneLoadStart);
            MessageDispatcher.AddListener(VrDispMessageType.LevelLoaded.ToString(), SceneLoadEnd);

            MessageDispatcher.AddListener(ThirdPersionChangeCameraOffset, OnChangeCameraOffset);
            MessageDispatcher.AddListener(RevertThirdPersionCameraOffset, OnRevertCameraOffset);
            MessageDispatcher.AddListener(LockThirdPersionChangeModeReq, OnLockThirdPersionMode);
            MessageDispatcher.AddListener("ConnectWSRoomBySDK", OnConnectRoom);
            MessageDispatcher.AddListener("ConnectWSRoomByMenu", OnConnectRoom);
            MessageDispatcher.AddListener("ConnectWSRoomByCloudRender", OnConnectRoomCloudRender);
            
            MessageDispatcher.AddListener(VrDispMessageType.AvatarLoaded.ToString(), OnAvatarLoaded);
            
            MessageDispatcher.AddListener(VrDispMessageType.ROOM_LOGIN_SUCCESS.ToString(), OnRoomConnect);
            MessageDispatcher.AddListener(VrDispMessageType.WS_LEAVECHANNGE.ToString(), OnLeaveChannel);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(VrDispMessageType.ROOM_DISCONNECT.ToString(), RoomDisConnected);

            MessageDispatcher.RemoveListener(VrDispMessageType.PreLoadScene.ToString(), SceneLoadStart);
            MessageDispatcher.RemoveListener(VrDispMessageType.LevelLoaded.ToString(), SceneLoadEnd);

            MessageDispatcher.RemoveListener(ThirdPersionChangeCameraOffset, OnChangeCameraOffset);
            MessageDispatcher.RemoveListener(RevertThirdPersionCameraOffset, OnRevertCameraOffset);
            MessageDispatcher.RemoveListener(LockThirdPersionChangeModeReq, OnLockThirdPersionMode);
            MessageDispatcher.RemoveListener("ConnectWSRoomBySDK", OnConnectRoom);
            MessageDispatcher.RemoveListener("ConnectWSRoomByMenu", OnConnectRoom);
            MessageDispatcher.RemoveListener("ConnectWSRoomByCloudRender", OnConnectRoomCloudRender);

            MessageDispatcher.RemoveListener(VrDispMessageType.AvatarLoaded.ToString(), OnAvatarLoaded);
            
            MessageDispatcher.RemoveListener(VrDispMessageType.ROOM_LOGIN_SUCCESS.ToString(), OnRoomConnect);
            MessageDispatcher.RemoveListener(VrDispMessageType.WS_LEAVECHANNGE.ToString(), OnLeaveChannel);
        }

        /// <summary>
        /// When the linked scene differs from the current scene, the view is forced to first
        /// person. If the linked scene is also non-empty, switching is blocked and the avatar load
        /// is delayed. For example, a change from scene "A" to "B" waits 2000 ms, while matching
        /// scenes load at once with a delay of 0.
        /// </summary>
        void OnConnectRoom(IMessage msg)
        {
            ChangeThirdPersonButtonPos();
            UnityEngine.Debug.Log("linkscene = "+mStaticThings.I.nowRoomLinkScene.scene+" nowscene = "+mStaticThings.I.mScene.scene);
            
            int delaytime = 0;
            if (mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene)
            {
                if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    //如果此刻是第三人称要先切换到第一人称，以免还没切换自身角色到新场景。
                    delaytime = 2000; //等待2s 切换的一秒runtamimal 要stopsampling 再会加载切换角色
                    enableswitch = false;
                }
                
                ThirdPersionController.Instance.DoSwitchToFirstPersion();
            }
            //稍等切换
            GameManager.Instance.timerManager.doOnce(delaytime, () =>
            {
                GameManager.Instance.avatarManager.LoadSelfAvatarModel();
            });
        }

        /// <summary>
        /// Follows the same steps as OnConnectRoom but loads the self avatar without any delay.
        /// </summary>
        void OnConnectRoomCloudRender(IMessage msg)
        {
            ChangeThirdPersonButtonPos();
            
            if (mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene)
            {
                if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    enableswitch = false;
                }
                ThirdPersionController.Instance.DoSwitchToFirstPersion();
            }
            GameManager.Instance.avatarManager.LoadSelfAvatarModel();
        }

        void ChangeThirdPersonButtonPos()
        {
            // Only desktop clients, which are neither mobile nor cloud-render mobile, move the
            // button to the bottom-right anchor at (-50, 145) and show it.
            if(!mStaticThings.I.ismobile && !mStaticThings.I.isCloudRenderMobile)
            {
                switchButton.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
                switchButton.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
                switchButton.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-50, 145);
                switchButton.gameObject.SetActive(true);
            }
        }

        void OnRoomConnect(IMessage msg)
        {
            if (mStaticThings.I.AutoSwitchtoThirdPerson && !mStaticThings.I.isVRApp && mStaticThings.I.oldRoomServerUrl.Contains("127.0.0.1") && mStaticThings.I.nowRoomLinkScene.scene==mStaticThings.I.mScene.scene)
            {
                enableswitch = true; //登录房间成功，可以允许切换了
                MessageDispatcher.SendMessageData("SwitcPersionViewModeReq", 10);
            }
        }

        void LoadSelfAvatar()
        {
            GameManager.Instance.avatarManager.LoadSelfAvatarModel();
        }
        void OnLockThirdPersionMode(IMessage msg)
        {
            // msg.Data must be a boxed int, or the cast throws. Any positive value locks the mode
            // and 0 or less unlocks it.
            int thirdmode = (int) msg.Data;
            ThirdPersionController.Instance.LockThirdPersonMode = thirdmode>0;
        }

        void OnSwitchViewMode()
        {
                UnityEngine.Debug.Log("目标摄像机" + mStaticThings.I.GetCurrentMainCamera().name);
                // Toggles between the two views, but only while switching is enabled.
                if (enableswitch)
                {
                    bool curmode = ThirdPersionController.Instance.IsThirdPersionMode();
                    UnityEngine.Debug.Log("OnSwitchViewMode curmode = "+curmode);
                    ThirdPersionController.Instance.SwitchThirdPersionMode(!curmode);
                }
        }
        
        private void OnChangeCameraOffset(IMessage msg)
        {
            Vector3 vec = (Vector3) msg.Data;
            // Rotation about Y stays locked while a custom offset is active, and
            // OnRevertCameraOffset unlocks it together with the default offset.
            ThirdPersionController.Instance.SetLockCameraYRotate(true);
            ThirdPersionController.Instance.SetCameraOffset(vec);
        }

        private void OnRevertCameraOffset(IMessage msg)
        {
            ThirdPersionController.Instance.SetLockCameraYRotate(false);
            ThirdPersionController.Instance.SetCameraOffset(thirdpersionCameraOffset);
        }

        void RoomDisConnected(IMessage msg)
        {
            ThirdPersionController.Instance.DoSwitchToFirstPersion();
        }
        
        void OnLeaveChannel(IMessage msg)
        {
            ThirdPersionController.Instance.DoSwitchToFirstPersion();
        }

        void SceneLoadStart(IMessage msg)
        {
            // Switching is blocked and the view is forced to first person before the new scene
            // arrives. SceneLoadEnd enables switching again.
            enableswitch = false;
            GameManager.Instance.avatarManager.LoadSelfAvatarModel();
            ThirdPersionController.Instance.DoSwitchToFirstPersion();
        }

        bool CheckCanSwitchThirdPerson()
        {
            // Assigned to ThirdPersionController.CheckCanSwitchThirdPerson in Start. It also
            // requires a self avatar driver to exist.
            return enableswitch && ThirdPersionController.Instance.GetSelfAvatarDriver()!=null;
        }

        void SceneLoadEnd(IMessage msg)
        {
            enableswitch = true;
            LoadSelfAvatar();
            
            //不能切换太快，否则场景角色加载不好
            if (mStaticThings.I.AutoSwitchtoThirdPerson && !mStaticThings.I.isVRApp)
            {
                // The third argument delays the request by twice Playwaittime. Unlike
                // OnRoomConnect, there is no server or scene check here.
                MessageDispatcher.SendMessageData("SwitcPersionViewModeReq", 10,mStaticThings.I.Playwaittime*2);
            }
        }

        void OnAvatarLoaded(IMessage msg)
        {
            // Auto-switches only when the loaded avatar's driver belongs to the local avatar ID.
            if (mStaticThings.I.AutoSwitchtoThirdPerson && !mStaticThings.I.isVRApp && enableswitch)
            {
                Transform tran = msg.Data as Transform;
                if (tran != null)
                {
                    var avatardriver = tran.GetComponent<CustomAvatarDriver>();
                    if (avatardriver != null && avatardriver.GetAvatarId() == mStaticThings.I.mAvatarID)
                    {
                        MessageDispatcher.SendMessageData("SwitcPersionViewModeReq", 10);
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }

    /// <summary>
    /// This is not an HFGenerateBase, so its owner must call OnEnable and OnDisable to register and
    /// remove the listeners.
    /// </summary>
    public class SwitchChannelController
    {
        public const string SwitchChannelByKodFile = "SwitchChannelByKodFile";

        public void OnEnable()
        {
            MessageDispatcher.AddListener(HotFixMessageKey.OpenKodChannelFile.ToString(), OnOpenKodChannelFile);
            MessageDispatcher.AddListener(WsMessageType.RecieveChangeObj.ToString(), RecieveChangeObj);
        }

        public void OnDisable()
        {
            MessageDispatcher.RemoveListener(HotFixMessageKey.OpenKodChannelFile.ToString(), OnOpenKodChannelFile);
            MessageDispatcher.RemoveListener(WsMessageType.RecieveChangeObj.ToString(), RecieveChangeObj);
        }

        private void OnOpenKodChannelFile(IMessage msg)
        {
            WsMediaFile newfile = msg.Data as WsMediaFile;
            string filemd5;
            // A fileMd5 that is not exactly 32 characters is replaced by the MD5 of "name_mtime".
            // For example, name "c.txt" with mtime "123" hashes "c.txt_123" to form the cache key.
            if (newfile.fileMd5.Length != 32)
            {
                //通过MD5加密 算出新MD5
                filemd5 = VRUtils.GetMD5(newfile.name + "_" + newfile.mtime);
            }
            else
            {
                filemd5 = newfile.fileMd5;
            }

            LocalFileCache.GetLocalPath(newfile.url, newfile.name, filemd5, local =>
            {
                if (local.Error != null)
                {
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("VRController","VROrderController_0"),newfile.name)+local.Error);
                    return;
                }

                // An update only refreshes the cached file and does not apply the channel config.
                if (newfile.isupdate)
                {
                    return;
                }
                mStaticThings.I.StartCoroutine(IE_GetChannelConfig("File://"+local.localpath));
                
            } ,
            downloadData =>
            {
            });
        }

        IEnumerator IE_GetChannelConfig(string url)
        {
            UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogError("SwitchChannelController GetChannelConfig error");
                yield break;
            }
            string channeldata = request.downloadHandler.text;
            
            DealSwitchChannel(channeldata);
        }

        void DealSwitchChannel(string channeldata)
        {
            // Expects exactly "roomid,voiceid,range", and RecieveChangeObj reads the fields by
            // these positions. Any other field count is only logged.
            string [] ps = channeldata.Split(',');
            if (ps.Length == 3)
            {
                Vector3 Pos = mStaticThings.I.MainVRROOT.position;
                // InvariantCulture keeps '.' as the decimal mark, so a comma-decimal locale cannot
                // add extra commas to "x,y,z,scale".
                string myposscale = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Pos.x, Pos.y, Pos.z, mStaticThings.I.MainVRROOT.lossyScale.x);
            
                WsChangeInfo data = new WsChangeInfo()
                {
                    a=SwitchChannelByKodFile,
                    b= mStaticThings.I.mAvatarID,
                    c= channeldata,
                    d= myposscale
                };
                MessageDispatcher.SendMessage(this, WsMessageType.SendChangeObj.ToString(), data);
            }
            else
            {
                Debug.LogError("SwitchChannelController config data = " + channeldata);
            }
        }
        
        void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo cd = msg.Data as WsChangeInfo;
            if (cd.a == SwitchChannelByKodFile)
            {
                string avatarid = cd.b;
                string data = cd.c;
                string avatarposscale = cd.d;
                string[] pps = data.Split(',');
                float switchrange = 10000;
                float.TryParse(pps[2], NumberStyles.Float, CultureInfo.InvariantCulture, out switchrange);

                string myname = mStaticThings.I.mAvatarID;
                bool can_change = true;
                // The sender always switches. Other clients switch only if they are within range
                // times the sender's scale. For example, a range of 5 with a scale of 2 gives 10,
                // so a client 12 units away stays in its current channel.
                if (myname != avatarid)
                {
                    string[] avpp = avatarposscale.Split(',');
                    float targetX=0, targetY=0, targetZ=0, targetScale=1;
                    float.TryParse(avpp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out targetX);
                    float.TryParse(avpp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out targetY);
                    float.TryParse(avpp[2], NumberStyles.Float, CultureInfo.InvariantCulture, out targetZ);
                    float.TryParse(avpp[3], NumberStyles.Float, CultureInfo.InvariantCulture, out targetScale);
                    float realwidth = switchrange * targetScale;
                    if (Vector3.Distance(new Vector3(targetX, targetY, targetZ), mStaticThings.I.MainVRROOT.position) > realwidth)
                    {
                        can_change = false;
                    }
                }

                if (can_change)
                {
                    VRRootChanelRoom croom = new VRRootChanelRoom()
                    {
                        roomid = pps[0],
                        voiceid = pps[1]
                    };
                    // This also triggers SpeakToRobotController.ClearData through its
                    // ConnectToNewChanel listener.
                    MessageDispatcher.SendMessage(this,  VrDispMessageType.ConnectToNewChanel.ToString(), croom);
                }
            }
        }
    }
}
