/*
 * Drives one room entry in a list of rooms. It maps the room's JSON onto a UI_RoomInfo, loads the
 * icon through a local file cache, wires the icon and quick-entry buttons, and asks the room's
 * server how many people are inside. Init must run first to bind the child widgets; a caller then
 * sets roominfo and calls initStart, after which Update calls Setnum on a timer until ResetItem
 * stops it. The full, outline and local badges, the lock icon and the grey tint are all switched
 * by the results of these web requests. The isLoadState flag is shared by initStart and Setnum, so
 * a timer tick that arrives while a count request is pending is skipped.
 */
using DG.Tweening;
using FrameWork;
using LitJson;
using MELTAVIA;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>
    /// initStart can run more than once on the same item, so each setup step removes earlier
    /// listeners before adding its own.
    /// </summary>
    public class RoomButtonItem : HFGenerateBase
    {

        /// <summary>
        /// Seconds left until the next Setnum poll. Each poll and ResetItem set it back to 4, and
        /// initStart sets it to 1.5 so the first poll comes sooner.
        /// </summary>
        private float Refresh = 4;

        public string nowtoken;
        /// <summary>
        /// Raw room JSON that the caller sets before initStart. It is re-serialised and mapped onto
        /// roomInfo; if it is null, initStart keeps whatever roomInfo the item already had.
        /// </summary>
        public JsonData roominfo;
        public RawImage roomicon;
        public Button roomiconBut;
        public Text roomname;
        public Text numbertxt;
        public GameObject Omit;
        public string maxnumber;
        public Button FastEntry;
        public Transform StateParent;
        public GameObject Lock;
        public Texture DefaultTexture;
        public GameObject full;
        public GameObject outLine;
        public GameObject local;
        public GameObject CheckPasswordPanel;
        public PassWordCheck CheckPasswordScripts;
        /// <summary>
        /// Last seen width of the room-name rect, so Update re-evaluates the ellipsis only when
        /// that width changes.
        /// </summary>
        float oldSpaceNamewidth;
        /// <summary>
        /// Room id of the last failed count in Setnum. The first failure after the id changes is
        /// only recorded here, and later failures for the same id grey the item out.
        /// </summary>
        string Oldroomid;
        /// <summary>
        /// Typed copy of roominfo that every handler reads. ChangeLockState and Setnum use it
        /// without a null check, so they assume initStart has filled it.
        /// </summary>
        public UI_RoomInfo roomInfo;

        /// <summary>
        /// Set by initStart and cleared by ResetItem; Update counts Refresh down only while it is
        /// true.
        /// </summary>
        bool IsRefresh;
        /// <summary>
        /// Binds widgets by their slot in BaseMono.ExtralDatas. Slot 0 supplies both the icon
        /// RawImage and its Button, slot 4 is the parent whose children named full, outline and
        /// local are the state badges, and slot 7 hosts the PassWordCheck used for locked rooms.
        /// The prefab's slot order must match these indices. The name width is captured here so the
        /// first ellipsis check in Update waits until layout changes it.
        /// </summary>
        public override void Init()
        {
            roomicon = BaseMono.ExtralDatas[0].Target.GetComponent<RawImage>();
            roomiconBut = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            roomname = BaseMono.ExtralDatas[1].Target.GetComponent<Text>();
            numbertxt = BaseMono.ExtralDatas[2].Target.GetComponent<Text>();
            FastEntry = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            StateParent = BaseMono.ExtralDatas[4].Target;
            full = StateParent.Find("full").gameObject;
            outLine = StateParent.Find("outline").gameObject;
            local = StateParent.Find("local").gameObject;
            Lock = BaseMono.ExtralDatas[5].Target.gameObject;
            Omit = BaseMono.ExtralDatas[6].Target.gameObject;
            CheckPasswordPanel = BaseMono.ExtralDatas[7].Target.gameObject;
            CheckPasswordScripts = CheckPasswordPanel.GetILComponent<PassWordCheck>();
            DefaultTexture = BaseMono.ExtralDataObjs[0].Target as Texture;
            oldSpaceNamewidth = this.roomname.rectTransform.rect.width;
            base.Init();
        }
        /// <summary>
        /// Pending count request started by initStart; ResetItem cancels it.
        /// </summary>
        MELTAVIA.Net.WebRequest initStartrequest;
        /// <summary>
        /// Pending icon-cache request; only OnDestroy cancels it.
        /// </summary>
        MELTAVIA.Net.WebRequest GetLocalWebRequest;

        /// <summary>
        /// True while a count request from initStart or Setnum is pending. A Setnum tick that finds
        /// it set only clears it, so with the 4-second timer the skipped poll runs one tick later.
        /// </summary>
        bool isLoadState = false;
        public override void Update()
        {
            if (IsRefresh)
            {
                Refresh -= Time.deltaTime;
                if (Refresh < 0)
                {
                    Refresh = 4;
                    Setnum();
                }
            }
            // Runs every 50th frame. Omit shows when the name is at least as wide as its parent,
            // so a 240-wide name in a 240-wide parent counts as overflowing.
            if (Time.frameCount % 50 == 0)
            {
                if (oldSpaceNamewidth != this.roomname.rectTransform.rect.width)
                {
                    oldSpaceNamewidth = this.roomname.rectTransform.rect.width;
                    if (this.roomname.rectTransform.rect.width >= (this.roomname.rectTransform.parent as RectTransform).rect.width)
                    {
                        Omit.SetActive(true);
                    }
                    else
                    {
                        Omit.SetActive(false);
                    }
                }
            }
        }
        /// <summary>
        /// Reattaches only the icon click after refreshing the lock state, and it needs roomInfo
        /// already set because ChangeLockState reads it. The click stores this item in
        /// mStaticData.RoomButtonItem and then posts roomItemClickInitScenesPanel with itself as
        /// the parameter, so message handlers can read it either way.
        /// </summary>
        public void InitAddButClick()
        {
            ChangeLockState();
            // Clearing first keeps repeated calls from stacking several click handlers.
            roomiconBut.onClick.RemoveAllListeners();
            roomiconBut.onClick.AddListener(() =>
            {
                mStaticData.RoomButtonItem = this;
                FrameWork.OneParamMsg.AutoAllocate((int)HotfixMsgID.roomItemClickInitScenesPanel, this);
            });
        }
        /// <summary>
        /// Sets the item up from roominfo. Both buttons stay disabled until the count comes back;
        /// meanwhile the icon loads, click handlers are attached, and then either the local badge
        /// is shown or the room's server is asked for its headcount. EndInitStart runs after a
        /// loaded icon is assigned, or 0.5 s after the default icon is shown while the item is
        /// active. itemKind is mixed into the cache key, so the same room in different lists gets
        /// separate cache entries.
        /// </summary>
        public void initStart(Action EndInitStart = null, string itemKind = "")
        {
            isLoadState = true;
            Refresh = 1.5f;
            roomiconBut.enabled = false;
            FastEntry.enabled = false;
            FastEntry.onClick.RemoveAllListeners();
            roomiconBut.onClick.RemoveAllListeners();
            IsRefresh = true;
            if (roominfo != null)
            {
                // A mapping failure, such as a JSON value whose type does not fit a UI_RoomInfo
                // property, logs the raw JSON and leaves roomInfo null, which ends the setup just
                // below.
                try
                {
                    roomInfo = JsonMapper.ToObject<UI_RoomInfo>(roominfo.ToJson());
                }
                catch
                {
                    Debug.LogError(roominfo.ToJson());
                    roomInfo = null;
                }
            }
            if (roomInfo == null)
            {
                GameManager.Instance.infoController.InfoLog("roominfo is null", InfoColor.red);
                return;
            }
            BaseMono.name = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_name);
            string socketioserver = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_socketioserver);
            string firstroom = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_firstroom);
            roomname.text = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_name);
            string url = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_icon);
            ChangeLockState();
            // Icons on the accelerated storage host are fetched from a different host instead.
            if (url.Contains("accelerate.aliyuncs") && url.Contains("assetbucket"))
            {
                url = url.Replace("assetbucket.oss-accelerate.aliyuncs.com", "oss.media.example");
            }
            // Appends an image_process query asking the image host for a resized, centre-cropped
            // icon: 128×128 on mobile and 256×256 elsewhere.
            if (mStaticThings.I.ismobile)
            {
                url += "?image_process=resize,s_128/crop,mid,w_128,h_128";
            }
            else
            {
                url += "?image_process=resize,s_256/crop,mid,w_256,h_256";
            }
            // Only http(s) URLs go through the cache; any other value gets the default icon
            // straight away.
            if (url.StartsWith("http"))
            {
                // The cache key is the MD5 of URL + room name + itemKind, so a changed icon URL or
                // a different list kind produces a new cache file.
                string cachePath = VRUtils.GetMD5(url + mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_name) + itemKind);
                GetLocalWebRequest = LocalFileCache.GetLocalPath(url, mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_name) + itemKind, cachePath, (MELTAVIA.Net.WebResponse res) =>
                {
                    if (res.Error == null)
                    {
                        MELTAVIA.Net.WebRequest.GetImg("File://" + res.localpath, (MELTAVIA.Net.WebResponse res2) =>
                        {
                            if (res2.Error == null && roomicon != null)
                            {
                                // Only textures under 262144 pixels are used, which is 512×512. A
                                // 512×512 icon is therefore rejected, while 511×512 (261632) or
                                // 256×256 passes. A rejected texture is destroyed at once, asset
                                // included, so it does not stay in memory.
                                if (res2.img.width * res2.img.height < 262144)
                                {
                                    mStaticDataFunc.AutofitSize(res2.img, roomicon, new Vector2(206, 200));
                                    // The previous texture is destroyed to free it, except
                                    // DefaultTexture, which must survive so later fallbacks can
                                    // still show it.
                                    if (roomicon.texture != null && roomicon.texture != DefaultTexture)
                                    {
                                        GameObject.Destroy(roomicon.texture);
                                    }
                                    roomicon.texture = res2.img;
                                    if (EndInitStart != null)
                                    {
                                        EndInitStart.Invoke();
                                    }
                                }
                                else
                                {
                                    Debug.LogError(roomInfo.vr_rooms_name + "空间图 ，尺寸过大 不支持 占用内存过高");
                                    GameObject.DestroyImmediate(res2.img, true);
                                }
                            }
                            else if (roomicon != null)
                            {
                                ShowDefaultIcon(EndInitStart);
                            }
                        }, null);
                    }
                    else if (roomicon != null)
                    {
                        ShowDefaultIcon(EndInitStart);
                    }
                });
            }
            else
            {
                ShowDefaultIcon(EndInitStart);
            }
            // The icon click is attached before the local/remote split, so both kinds of room can
            // open the scenes panel.
            roomiconBut.onClick.AddListener(() =>
            {
                mStaticData.RoomButtonItem = this;

                FrameWork.OneParamMsg.AutoAllocate((int)HotfixMsgID.roomItemClickInitScenesPanel, this);
            });
            if (socketioserver.Contains("127.0.0.1"))
            {
                numbertxt.transform.parent.gameObject.SetActive(false);
                roomiconBut.enabled = true;
                FastEntry.enabled = true;
                roomicon.color = Color.white;
                roomname.color = Color.white;
                full.SetActive(false);
                outLine.SetActive(false);
                local.SetActive(true);
                // Quick entry on a local room connects with an empty user list. Both branches
                // first record the room in history through SetMySpace and fetch its details; the
                // platform check then decides between connecting and showing an info message.
                FastEntry.onClick.AddListener(() =>
                {

                    // The lock is read at click time, so it reflects the latest ChangeLockState
                    // result. A locked room connects only from the callback handed to the password
                    // panel.
                    if (Lock.activeInHierarchy)
                    {
                        mStaticDataFunc.SetMySpace(myRoominfoEventKind.addhistory, mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id));
                        mStaticData.RoomButtonItem = this;
                        mStaticDataFunc.GetSpaceDetailInfo(roomInfo, () =>
                        {
                            if (mStaticDataFunc.CheckCurrentPlatformOrFitScene())
                            {
                                CheckPasswordPanel.SetActive(true);
                                CheckPasswordScripts.StartInit(roomInfo.vr_rooms_actionapi, () =>
                                {
                                    mStaticData.channelPanel.MenuConnectWSRoom(new List<string>(), roomInfo, null);
                                });
                            }
                            else
                            {
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("PlatformAdaptor", "PlatformAdaptorInfo_0"), InfoColor.blue);
                            }
                        });
                        return;
                    }
                    mStaticDataFunc.SetMySpace(myRoominfoEventKind.addhistory, mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id));
                    mStaticData.RoomButtonItem = this;
                    mStaticDataFunc.GetSpaceDetailInfo(roomInfo, () =>
                    {
                        if (mStaticDataFunc.CheckCurrentPlatformOrFitScene())
                        {
                            mStaticData.channelPanel.MenuConnectWSRoom(new List<string>(), roomInfo, null);
                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("PlatformAdaptor", "PlatformAdaptorInfo_0"), InfoColor.blue);
                        }
                    });
                });
                return;
            }
            // For remote rooms, this count request both ends the loading state and decides whether
            // the item can be used.
            initStartrequest = mStaticDataFunc.GetSpaceAvatarscount(socketioserver, firstroom, (MELTAVIA.Net.WebResponse res) =>
            {
                isLoadState = false;
                if (res.Error == null)
                {
                    int nowInNumber = 0;
                    // A body that is not an integer counts as 0 people.
                    int.TryParse(res.txt, out nowInNumber);
                    roomiconBut.enabled = true;
                    FastEntry.enabled = true;
                    // The quick-entry listener is added, and both buttons are enabled, only when
                    // this count succeeds. After a failure the icon button stays disabled and
                    // quick entry has no listener.
                    FastEntry.onClick.AddListener(() =>
                    {
                        if (Lock.activeInHierarchy)
                        {
                            mStaticDataFunc.SetMySpace(myRoominfoEventKind.addhistory, mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id));
                            mStaticData.RoomButtonItem = this;
                            mStaticDataFunc.GetSpaceDetailInfo(roomInfo, () =>
                            {
                                if (mStaticDataFunc.CheckCurrentPlatformOrFitScene())
                                {
                                    CheckPasswordPanel.SetActive(true);
                                    CheckPasswordScripts.StartInit(roomInfo.vr_rooms_actionapi, () =>
                                    {
                                        // Before connecting, the current occupants are fetched,
                                        // and the id of each entry in the response's alist array
                                        // is passed on. If this request fails, nothing happens.
                                        mStaticDataFunc.GetSpaceAvatars(socketioserver, firstroom, (MELTAVIA.Net.WebResponse ress) =>
                                        {
                                            if (ress.Error == null)
                                            {
                                                JsonData jroomsdatas = JsonMapper.ToObject(ress.txt);
                                                List<string> linkedUserIdList = new List<string>();
                                                foreach (JsonData datas in jroomsdatas["alist"])
                                                {
                                                    linkedUserIdList.Add(mStaticDataFunc.CheckJsonData(datas["id"]));
                                                }
                                                mStaticData.channelPanel.MenuConnectWSRoom(linkedUserIdList, roomInfo, null);
                                            }
                                        });
                                    });
                                }
                                else
                                {
                                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("PlatformAdaptor", "PlatformAdaptorInfo_0"), InfoColor.blue);
                                }
                            });
                            return;
                        }
                        mStaticDataFunc.SetMySpace(myRoominfoEventKind.addhistory, mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id));
                        mStaticData.RoomButtonItem = this;
                        mStaticDataFunc.GetSpaceDetailInfo(roomInfo, () =>
                        {
                            if (mStaticDataFunc.CheckCurrentPlatformOrFitScene())
                            {
                                mStaticDataFunc.GetSpaceAvatars(socketioserver, firstroom, (MELTAVIA.Net.WebResponse ress) =>
                                {

                                    if (ress.Error == null)
                                    {
                                        JsonData jroomsdatas = JsonMapper.ToObject(ress.txt);
                                        List<string> linkedUserIdList = new List<string>();
                                        foreach (JsonData datas in jroomsdatas["alist"])
                                        {
                                            linkedUserIdList.Add(mStaticDataFunc.CheckJsonData(datas["id"]));
                                        }
                                        mStaticData.channelPanel.MenuConnectWSRoom(linkedUserIdList, roomInfo, null);
                                    }
                                });
                            }
                            else
                            {
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("PlatformAdaptor", "PlatformAdaptorInfo_0"), InfoColor.blue);
                            }
                        });
                    });
                    numbertxt.transform.parent.gameObject.SetActive(true);
                    numbertxt.text = nowInNumber + "";
                    // The full badge appears from three below capacity: with vr_rooms_max 20 it
                    // shows at 18 people, since 18 > 17.
                    full.SetActive(nowInNumber > (int.Parse(mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_max)) - 3));
                    roomicon.color = Color.white;
                    roomname.color = Color.white;
                    outLine.SetActive(false);
                    local.SetActive(false);
                }
                else
                {
                    // A failed count marks the room offline with a grey tint, the outline badge
                    // and both buttons disabled.
                    numbertxt.transform.parent.gameObject.SetActive(false);
                    roomicon.color = Color.grey;
                    roomname.color = Color.grey;
                    roomiconBut.enabled = false;
                    FastEntry.enabled = false;
                    local.SetActive(false);
                    outLine.SetActive(true);
                }
            });
        }

        /// <summary>
        /// Pending count request started by Setnum; ResetItem cancels it.
        /// </summary>
        MELTAVIA.Net.WebRequest getnumrequest;


        /// <summary>
        /// Periodic poll from Update that repeats the status part of initStart without touching the
        /// icon or the listeners. It refreshes the lock, then asks a remote room's server for the
        /// headcount again. Listeners attached by initStart stay in place; this method only
        /// enables, disables and recolours.
        /// </summary>
        private void Setnum()
        {
            if (isLoadState)
            {
                isLoadState = false;
                return;
            }
            isLoadState = true;
            // When the item is hidden, the tick returns with isLoadState left set, so the next
            // tick only clears it.
            if (!BaseMono.gameObject.activeInHierarchy)
            {
                return;
            }
            string socketioserver = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_socketioserver);
            string firstroom = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_firstroom);

            ChangeLockState();
            // Same local-room display as in initStart. isLoadState stays set here too, so on local
            // rooms every other tick is skipped.
            if (socketioserver.Contains("127.0.0.1"))
            {
                numbertxt.transform.parent.gameObject.SetActive(false);
                roomiconBut.enabled = true;
                FastEntry.enabled = true;
                roomicon.color = Color.white;
                roomname.color = Color.white;
                full.SetActive(false);
                outLine.SetActive(false);
                local.SetActive(true);
                return;
            }
            getnumrequest = mStaticDataFunc.GetSpaceAvatarscount(socketioserver, firstroom, (MELTAVIA.Net.WebResponse res) =>
            {
                isLoadState = false;
                if (res.Error == null)
                {
                    int nowInNumber = 0;
                    int.TryParse(res.txt, out nowInNumber);
                    roomiconBut.enabled = true;
                    FastEntry.enabled = true;
                    roomicon.color = Color.white;
                    roomname.color = Color.white;
                    numbertxt.transform.parent.gameObject.SetActive(true);
                    numbertxt.text = nowInNumber + "";
                    full.SetActive(nowInNumber > (int.Parse(mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_max)) - 3));
                    outLine.SetActive(false);
                    local.SetActive(false);
                }
                else
                {
                    // One failure is tolerated per room. The first failure after the room id
                    // changes only records the id and keeps the current look, and a later failure
                    // for the same id greys the item out.
                    if (mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id) != Oldroomid)
                    {
                        Oldroomid = mStaticDataFunc.CheckJsonData(roomInfo.vr_rooms_id);
                        return;
                    }
                    roomiconBut.enabled = false;
                    FastEntry.enabled = false;
                    numbertxt.transform.parent.gameObject.SetActive(false);
                    roomicon.color = Color.grey;
                    roomname.color = Color.grey;
                    outLine.SetActive(true);
                    local.SetActive(false);
                }
            });

            // The ellipsis check also runs on every poll, not only when the width changes.
            if (this.roomname.rectTransform.rect.width >= (this.roomname.rectTransform.parent as RectTransform).rect.width)
            {
                Omit.SetActive(true);
            }
            else
            {
                Omit.SetActive(false);
            }
        }

        /// <summary>
        /// Only the icon-cache request is cancelled here; the count requests are cancelled by
        /// ResetItem.
        /// </summary>
        public override void OnDestroy()
        {
            if (GetLocalWebRequest != null)
            {
                GetLocalWebRequest.Cancel();
            }
        }
        /// <summary>
        /// Stops the DelayHideMaskPanel coroutine, so an EndInitStart still waiting out its 0.5 s
        /// is dropped when the item is disabled.
        /// </summary>
        public override void OnDisable()
        {
            BaseMono.StopAllCoroutines();
        }
        /// <summary>
        /// Stops polling and cancels both pending count requests, leaving the item grey until
        /// initStart runs again. Refresh goes back to 4 so the next timer starts from the full
        /// interval.
        /// </summary>
        public void ResetItem()
        {
            IsRefresh = false;
            if (initStartrequest != null)
            {
                initStartrequest.Cancel();
            }
            Refresh = 4;
            roomicon.color = Color.grey;
            roomname.color = Color.grey;
            if (getnumrequest != null)
            {
                getnumrequest.Cancel();
            }
        }
        /// <summary>Shows the default icon in place of the room's own, and ends the set-up.</summary>
        void ShowDefaultIcon(Action EndInitStart)
        {
            mStaticDataFunc.AutofitSize(DefaultTexture, roomicon, new Vector2(206, 200));
            if (roomicon.texture != null && roomicon.texture != DefaultTexture)
            {
                GameObject.Destroy(roomicon.texture);
            }
            roomicon.texture = DefaultTexture;
            // The coroutine starts only while the item is active, because Unity cannot start one
            // on an inactive object; otherwise EndInitStart is not called.
            if (EndInitStart != null && BaseMono.gameObject.activeInHierarchy)
            {
                BaseMono.StartCoroutine(DelayHideMaskPanel(EndInitStart));
            }
        }

        /// <summary>
        /// Waits 0.5 s and then calls EndInitStart, which must not be null; ShowDefaultIcon checks
        /// this before starting it.
        /// </summary>
        public IEnumerator DelayHideMaskPanel(Action EndInitStart)
        {
            yield return new WaitForSeconds(0.5f);
            EndInitStart.Invoke();
        }
        /// <summary>
        /// Shows Lock only when the room's action API contains the configured middle-platform
        /// address and that platform answers with data equal to the string "True"; any other API
        /// hides it. A null response or body leaves Lock as it was. The answer arrives
        /// asynchronously, so Lock may change after this method returns.
        /// </summary>
        public void ChangeLockState()
        {
            if (!ExtralUtils.IsNullOrEmpty(roomInfo.vr_rooms_actionapi))
            {
                if (roomInfo.vr_rooms_actionapi.Contains(mStaticThings.I.spaceMiddlePlatform))
                {
                    mStaticDataFunc.GetSpaceLockState(roomInfo.vr_rooms_actionapi, (MELTAVIA.Net.WebResponse res) =>
                    {
                        if (res != null)
                        {
                            if (res.txt != null)
                            {
                                string PasswordStr = mStaticDataFunc.CheckJsonData(JsonMapper.ToObject(res.txt)["data"]);
                                if (!ExtralUtils.IsNullOrEmpty(PasswordStr) && PasswordStr == "True")
                                {
                                    Lock.gameObject.SetActive(true);
                                }
                                else
                                {
                                    Lock.gameObject.SetActive(false);
                                }
                            }
                        }
                    });
                }
                else
                {
                    Lock.gameObject.SetActive(false);
                }
            }
            else
            { 
                Lock.gameObject.SetActive(false);
            }

        }


    }

    /// <summary>
    /// Typed room record that LitJson fills from the roominfo JSON. Properties are matched to JSON
    /// keys by name, so renaming one stops it from being filled.
    /// </summary>
    public class UI_RoomInfo
    {
        public string vr_group_id { get; set; }
        public string vr_group_name { get; set; }
        public string vr_group_intro { get; set; }
        public string vr_group_icon { get; set; }
        public int vr_group_filekind { get; set; }
        public string vr_group_fileserver { get; set; }
        public string vr_group_fileurl { get; set; }
        public string vr_group_fileweb { get; set; }
        public string vr_group_fileadmin { get; set; }
        public string vr_group_filepass { get; set; }
        public string vr_user_id { get; set; }
        public string vr_group_linkroomid { get; set; }
        public int user_max_num { get; set; }
        public string initial_admin { get; set; }
        public string initial_password { get; set; }
        public string create_time { get; set; }
        public string update_time { get; set; }
        public string app_id { get; set; }
        public string vr_group_alias { get; set; }
        public int group_rooms_id { get; set; }
        public string vr_rooms_id { get; set; }
        public double group_rooms_sort { get; set; }
        public int group_rooms_enabled { get; set; }
        public string vr_rooms_name { get; set; }
        public string vr_rooms_socketioserver { get; set; }
        public string vr_rooms_firstroom { get; set; }
        public string vr_rooms_pass { get; set; }
        public string vr_rooms_title { get; set; }
        public string vr_rooms_settings { get; set; }
        public int vr_rooms_mediaen { get; set; }
        public int vr_rooms_vtype { get; set; }
        public int vr_rooms_ven { get; set; }
        public int vr_rooms_firstteam { get; set; }
        public int vr_rooms_en3d { get; set; }
        public int vr_rooms_vrange { get; set; }
        public int vr_rooms_maxhdis { get; set; }
        public int vr_rooms_adis { get; set; }
        public string vr_rooms_gmeappid { get; set; }
        public string vr_rooms_gmeappkey { get; set; }
        public string vr_rooms_gmeroomid { get; set; }
        public int vr_rooms_gmetxtenabled { get; set; }
        public string vr_rooms_voiceapi { get; set; }
        public string vr_rooms_actionapi { get; set; }
        public string vr_rooms_tbpapi { get; set; }
        public int vr_rooms_exenable { get; set; }
        public int vr_rooms_chenable { get; set; }
        public string vr_rooms_icon { get; set; }
        /// <summary>
        /// Capacity used for the full badge, which shows once the headcount passes this value minus
        /// 3.
        /// </summary>
        public int vr_rooms_max { get; set; }
        public int vr_rooms_aemax { get; set; }
        public string vr_rooms_admincmd { get; set; }
        public string vr_rooms_token { get; set; }
        public string vr_scenes_id { get; set; }
        public string vr_rooms_config { get; set; }
        public int vr_rooms_share { get; set; }
        public int vr_group_max { get; set; }
        public int vr_rooms_vip { get; set; }
        public int vr_rooms_bind { get; set; }
        public int copy_no { get; set; }
        public string loading_scenes_id { get; set; }
    }
}
