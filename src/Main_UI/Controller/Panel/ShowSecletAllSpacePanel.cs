/*
 * Displays a list of spaces for the saved group, the history list, the favourites list or the
 * public rooms. GetGroup and the Get*SpaceList methods request data, and their callbacks hand the
 * reply to CreatList. CreatList picks a compact grid or a horizontal scroll view by item count,
 * and builds the items through mStaticDataFunc.CreatRoomList. Once building completes it hides the
 * mask and the channel panel's loading view. SpaceState records which list is shown, so Refresh
 * can request it again. In VR, paging buttons are shown or hidden from the scroll position.
 */
using LitJson;
using MELTAVIA.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class ShowSecletAllSpacePanel : HFGenerateBase
    {
        public ChannelPanel getRoomSelectController;
        public ScrollRect OrganizationSpaceTransform;
        public ScrollRect OrganizationSpaceTransformLess;

        public Text PageName;
        public Button DownBut;
        public Button UpBut;
        public GameObject MySpacePanel;
        public Text GroupName;
        /// <summary>
        /// Decides what Refresh re-requests and whether CreatList shows a group name.
        /// </summary>
        public SelectSpaceState SpaceState;
        /// <summary>
        /// Last non-null list passed to CreatList; Update reads its item count to decide whether VR
        /// paging buttons appear.
        /// </summary>
        JsonData Spaceinfo;
        public GameObject SpaceNullTip;
        public GameObject SpaceMask;
        /// <summary>
        /// The public entry points check this and call Init themselves, so they work even before
        /// the framework has run Init.
        /// </summary>
        private bool isinit = false;
        public override void Init()
        {
            if (isinit)
            {
                return;
            }
            isinit = true;
            OrganizationSpaceTransform = BaseMono.ExtralDatas[0].Target.GetComponent<ScrollRect>();
            PageName = BaseMono.ExtralDatas[1].Target.GetComponent<Text>();
            DownBut = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            UpBut = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            MySpacePanel = BaseMono.ExtralDatas[4].Target.gameObject;
            SpaceNullTip = BaseMono.ExtralDatas[5].Target.gameObject;
            // The compact grid used when items fit in two rows; OrganizationSpaceTransform is the
            // scrolling view for longer lists.
            OrganizationSpaceTransformLess= BaseMono.ExtralDatas[6].Target.GetComponent<ScrollRect>();
            GroupName= BaseMono.ExtralDatas[7].Target.GetComponent<Text>();
            SpaceMask= BaseMono.ExtralDatas[8].Target.gameObject;
        }
        public override void Awake()
        {

        }
        public override void Start()
        {
            if (mStaticThings.I.isVRApp)
            {
                DownBut.gameObject.SetActive(true);
                UpBut.gameObject.SetActive(true);
            }
            else {
                DownBut.gameObject.SetActive(false);
                UpBut.gameObject.SetActive(false);
            }
            // Up starts hidden, because CreatList resets the scroll position to the start.
            UpBut.gameObject.SetActive(false);

            // Each click pages by 4.8, then shows Up only past 0.05 and Down only below 0.95, so
            // neither button appears at the end it can't move toward.
            DownBut.onClick.AddListener(delegate ()
            {
                mStaticDataFunc.ChangeScrollRect(OrganizationSpaceTransform, false, 4.8f, ScrollDir.horizontalScrollbar);
                UpBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value > 0.05f);
                DownBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value < 0.95f);
            }
            );
            UpBut.onClick.AddListener(delegate ()
            {
                mStaticDataFunc.ChangeScrollRect(OrganizationSpaceTransform, true, 4.8f, ScrollDir.horizontalScrollbar);
                DownBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value < 0.95f);
                UpBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value > 0.05f);
            }
            );
        }
        public override void Update()
        {
            // Checked every 20 frames, and only in VR. Paging buttons appear only when the list
            // has more than 10 entries.
            if (Time.frameCount % 20 == 0 && mStaticThings.I.isVRApp)
            {
                if (Spaceinfo != null && Spaceinfo["data"] != null && Spaceinfo["data"].Count > 10)
                {
                    DownBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value < 0.95f);
                    UpBut.gameObject.SetActive(OrganizationSpaceTransform.horizontalScrollbar.value > 0.05f);
                }
                else
                {
                    DownBut.gameObject.SetActive(false); ;
                    UpBut.gameObject.SetActive(false);
                }
            }
        }
        public override void OnEnable()
        {

        }
        public override void OnDisable()
        {
            BaseMono.StopAllCoroutines();
        }
        public override void OnDestroy()
        {

        }

        /// <summary>
        /// Shows the loading mask and resolves the saved group index. When none is stored, 0 is
        /// written so the key exists for other panels.
        /// </summary>
        public void GetGroup()
        {
            if (!isinit)
            {
                Init();
                isinit = true;
            }
            SpaceMask.SetActive(true);
            PageName.text = LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUISpaceShowPanel_2");

            if (PlayerPrefs.HasKey("SaveGroup" + mStaticThings.I.mAvatarID))
            {
                mStaticData.groupIndex = PlayerPrefs.GetInt("SaveGroup" + mStaticThings.I.mAvatarID);
                
            }
            else {
                mStaticData.groupIndex = 0;
                PlayerPrefs.SetInt("SaveGroup" + mStaticThings.I.mAvatarID, 0);
            }
            // Returns before any request when the group entry or its vr_group_id is missing.
            if (mStaticData.groupData[mStaticData.groupIndex] == null || mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"] == null)
            {
                return;
            }
            IE_GetGroupRooms(mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"].ToString(),mStaticData.groupData[mStaticData.groupIndex]["vr_group_name"].ToString(), false);

        }

        /// <summary>
        /// A request error shows a red notice and stops. An "ok" reply whose first item has a
        /// vr_rooms_id switches to the organization state and builds the list. Any other reply
        /// builds the empty state with the group name.
        /// </summary>
        void IE_GetGroupRooms(string groupid,string GroupNmae, bool single)
        {
            mStaticDataFunc.GetGroupSpaceCount(groupid, delegate (WebResponse res)
            {

                if (res.Error != null)
                {
                    Debug.LogWarning("Room Server get /apiversion/getgrouprooms error");
                    GameManager.Instance.infoController.InfoLog( LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_15"), InfoColor.red,5f);

                    return;
                }
                JsonData resFomat = JsonMapper.ToObject(res.txt);

                if (mStaticDataFunc.CheckJsonData(resFomat["info"]) == "ok")
                {
                    SpaceNullTip.SetActive(resFomat["data"].Count == 0);

                    if (resFomat["data"].Count > 0 && resFomat["data"][0]["vr_rooms_id"] != null)
                    {
                        SpaceState = SelectSpaceState.organization;

                        CreatList(resFomat, GroupNmae);

                    }
                    else
                    {
                        CreatList(null, GroupNmae);
                    }

                }
                else {
                    CreatList(null, GroupNmae);
                    Debug.LogWarning("NoPass On /apiversion/getrooms");
                }

            }, 8000);
        }
        /// <summary>
        /// SpaceState is set before the request, so the callback's CreatList sees the history
        /// state. The panel is shown immediately, and the list fills in when the reply arrives.
        /// </summary>
        public void GetHistorySpaceList()
        {
            SpaceState = SelectSpaceState.history;
            mStaticDataFunc.GetMySpace(myRoominfoEventKind.historylist, delegate (JsonData msg)
            {
                CreatList(msg);
            });


            ShowOrHideSecletAllSpacePanel(true, LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUISpaceShowPanel_0"));
        }

        public void GetCollectSpaceList()
        {
            SpaceState = SelectSpaceState.Collect;
            mStaticDataFunc.GetMySpace(myRoominfoEventKind.collectionlist, delegate (JsonData msg) { CreatList(msg); });
            ShowOrHideSecletAllSpacePanel(true, LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUISpaceShowPanel_1"));
        }

        public void GetPublicSpaceList()
        {
            SpaceState = SelectSpaceState.publicSpaces;
            mStaticDataFunc.GetMySpace(myRoominfoEventKind.getpublicrooms, delegate (JsonData msg) { CreatList(msg); });
            ShowOrHideSecletAllSpacePanel(true, LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_0"));
        }



        /// <summary>
        /// Showing this panel hides MySpacePanel and the other way round. When showing, a one-off
        /// timer of 500 clears the mask and the loading panel even if the list has not yet arrived.
        /// </summary>
        public void ShowOrHideSecletAllSpacePanel(bool IsShow, string Pagename)
        {
            if (!isinit)
            {
                Init();
                isinit = true;
            }
            PageName.text = Pagename;
            MySpacePanel.SetActive(!IsShow);
            BaseMono.gameObject.SetActive(IsShow);
            if (IsShow)
            {

                GameManager.Instance.timerManager.doOnce(500, () =>
                 {
                     SpaceMask.SetActive(false);
                     getRoomSelectController.SetLoadingPanelEnabled(false);
                 });
            }

        }

        public void CreatList(JsonData msg, string _GroupNmae = null)
        {
            if (!isinit)
            {
                Init();
                isinit = true;
            }
            // A null message gives the empty state. The compact grid is shown with the null tip
            // and every existing item hidden, and the group name's height is set to 60.
            if (msg == null)
            {
                if (!ExtralUtils.IsNullOrEmpty(_GroupNmae))
                {
                    GroupName.text=_GroupNmae;
                }

                OrganizationSpaceTransformLess.gameObject.SetActive(true);
                OrganizationSpaceTransform.gameObject.SetActive(false);

                SpaceNullTip.SetActive(true);
                (GroupName.transform as RectTransform).sizeDelta = new Vector2(0, 60);
                for (int i = 0; i < OrganizationSpaceTransformLess.content.transform.childCount; i++)
                {
                    OrganizationSpaceTransformLess.content.transform.GetChild(i).gameObject.SetActive(false);
                }
                return;

            }
            // Each new list starts scrolled to the beginning.
            OrganizationSpaceTransform.horizontalScrollbar.value = 0;

            // In the organization state, a passed group name wins, and otherwise the first item's
            // vr_group_name is used. Other states clear the name.
            if (SpaceState == SelectSpaceState.organization)
            {
                if (!ExtralUtils.IsNullOrEmpty(_GroupNmae))
                {
                    GroupName.text = _GroupNmae;
                }
                else if (msg["data"][0]["vr_group_name"] != null)
                {
                    GroupName.text = msg["data"][0]["vr_group_name"].ToString();
                }

            }
            else
            {
                GroupName.text = "";
                (GroupName.transform as RectTransform).sizeDelta = new Vector2(0, 60);
            }
            Spaceinfo = msg;

            var trans = OrganizationSpaceTransformLess.content;

            // Columns equal the grid width divided by one cell width plus horizontal spacing. For
            // example, 1000 / (180 + 20) gives 5, so more than 10 items use the scroll view. This
            // needs the grid content to have at least one child and a GridLayoutGroup.
            int columnCount = (int)(trans.rect.width / (trans.GetChild(0).GetComponent<RectTransform>().rect.width + trans.GetComponent<GridLayoutGroup>().spacing.x));
            if (msg["data"].Count > columnCount * 2)
            {
                OrganizationSpaceTransformLess.gameObject.SetActive(false);
                OrganizationSpaceTransform.gameObject.SetActive(true);
                mStaticDataFunc.CreatRoomList(msg, OrganizationSpaceTransform.content, delegate
                {
                    SpaceMask.SetActive(false);
                    getRoomSelectController.SetLoadingPanelEnabled(false);
                });
                SpaceNullTip.SetActive(msg["data"].Count == 0);
            }
            else
            {

                OrganizationSpaceTransformLess.gameObject.SetActive(true);
                OrganizationSpaceTransform.gameObject.SetActive(false);
                mStaticDataFunc.CreatRoomList(msg, OrganizationSpaceTransformLess.content, delegate
                {
                    SpaceMask.SetActive(false);
                    getRoomSelectController.SetLoadingPanelEnabled(false);
                });
                SpaceNullTip.SetActive(msg["data"].Count == 0);
            }





        }

        /// <summary>
        /// Does nothing while hidden. Only history, favourites and public lists are re-requested;
        /// the organization state falls to the default branch and returns.
        /// </summary>
        public void Refresh()
        {
            if (!BaseMono.gameObject.activeInHierarchy)
            {
                return;
            }
            switch (SpaceState)
            {

                case SelectSpaceState.history:
                    GetHistorySpaceList();
                    break;
                case SelectSpaceState.Collect:
                    GetCollectSpaceList();
                    break;
                case SelectSpaceState.publicSpaces:
                    GetPublicSpaceList();
                    break;
                default:
                    return;

            }
        }

        /// <summary>
        /// Waits the given seconds on the coroutine clock, then invokes the callback once.
        /// </summary>
        IEnumerator PanelShowDelay(float DelayTime, Action CallBack)
        {
            yield return new WaitForSeconds(DelayTime);
            CallBack();
        }





    }
}
