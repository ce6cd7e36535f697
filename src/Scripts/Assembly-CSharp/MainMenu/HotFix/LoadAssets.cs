/*
 * Drives the admin scene list and the local-cache side of scene loading. Start takes its UI
 * references from the host component's extra-data slots and registers dispatcher listeners and the
 * three clear buttons. OnEnable registers the LoadAsset message ids, so HandleMsg can route them
 * to download, cancel, load and update calls on the scene asset manager. GetRemoteScenes fetches
 * the server's scene list, PharseJsonList splits it into pages kept in shared GameDataManager
 * state, and GotoPage fills existing child buttons with one page. Cache requests arriving by
 * message become url, file name and sign triples downloaded through LocalFileCache, and
 * KODGetOneScene downloads one scene file and loads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine.UI;

namespace Main_UI
{
	/// <summary>
	/// 加载游戏资源 
	/// </summary>
	public class LoadAssets : HFGenerateBaseMsg
	{

		public UnderMenuPanel underMenuPanel;

		/// <summary>
		/// Zero-based index of the page GotoPage last showed; GetRemoteScenes reopens this page
		/// after each fetch, and LoadNewLocalPathScene resets it to 0.
		/// </summary>
		private int nowpage = 0;

		public Transform ScenePanelRoot;
		public GameObject SceneBtPrefab;
		public Transform ScenePageButtonRoot;
		public Button ClearSceneButton;
		public Button ClearBrushButton;
		public Button ClearObjectButton;
		public GameObject ScenePageButtonPrefab;
		public Transform pageGrid;
		/// <summary>
		/// Outer list is pages, inner list is the JSON entries on that page; rebuilt from scratch
		/// by PharseJsonList on every fetch.
		/// </summary>
		private List<List<JsonData>> ScenePages
		{
			get
			{
				return GameDataManager.LoadAssetsData.ScenePages;
			}
		}
		public string isloadingscene
		{
			get
			{
				return GameDataManager.LoadAssetsData.isloadingscene;
			}
			set
			{
				GameDataManager.LoadAssetsData.isloadingscene = value;
			}
		}
		/// <summary>
		/// File name KODGetOneScene is currently downloading, empty when none; a second request for
		/// the same name is refused until completion, failure or CancelDownloadScene clears it.
		/// </summary>
		private string downloadingkodscenename = "";
		public float pagecountnum
		{
			get
			{
				return GameDataManager.LoadAssetsData.pagecountnum;
			}
		}
		public bool LoadFromeSDK
		{
			get
			{
				return GameDataManager.LoadAssetsData.LoadFromeSDK;
			}
			set
			{
				GameDataManager.LoadAssetsData.LoadFromeSDK = value;
			}
		}

		/// <summary>
		/// Holds the most recent LocalFileCache request started here, so OnDestroy can cancel it;
		/// each new download replaces the reference.
		/// </summary>
		public WebRequest GetLocalWebRequest;

		public List<WsRemoteScene> nowRemoteScenes
		{
			get
			{
				return GameDataManager.LoadAssetsData.nowRemoteScenes;
			}
		}
		public string downloadingname
		{
			get
			{
				return GameDataManager.LoadAssetsData.downloadingname;
			}
			set
			{
				GameDataManager.LoadAssetsData.downloadingname = value;
			}
		}

		public override void Init()
		{

		}
		public override void Awake()
		{

		}
		public override void Start()
		{
			// Slot order is fixed: ExtralDatas 0 is the scene panel, 1 the page button root, 2 to
			// 4 the clear buttons, 5 the page grid; ExtralDataObjs 0 and 1 are the prefabs.
			// Reordering the host's slots breaks every lookup here.
			ScenePanelRoot = BaseMono.ExtralDatas[0].Target;
			ScenePageButtonRoot = BaseMono.ExtralDatas[1].Target;
			ClearSceneButton = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
			ClearBrushButton = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
			ClearObjectButton = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
			SceneBtPrefab = BaseMono.ExtralDataObjs[0].Target as GameObject;
			ScenePageButtonPrefab = BaseMono.ExtralDataObjs[1].Target as GameObject;
			pageGrid = BaseMono.ExtralDatas[5].Target;


			///加载场景
			MessageDispatcher.AddListener(VrDispMessageType.KODGetOneScene.ToString(), KODGetOneScene);
			///加载远程
			MessageDispatcher.AddListener(VrDispMessageType.DownloadURLIDScene.ToString(), DownloadURLIDScene);
			//更新会缓存
			MessageDispatcher.AddListener(VrDispMessageType.SendCacheFile.ToString(), SendCacheFile);
			//检查缓存场景
			MessageDispatcher.AddListener(VrDispMessageType.SendCheckScene.ToString(), SendCheckScene);
			//检查缓存文件
			MessageDispatcher.AddListener(VrDispMessageType.SendCheckFile.ToString(), SendCheckFile);
			//设置场景文件
			MessageDispatcher.AddListener(VrDispMessageType.LoadLocalPathScene.ToString(), LoadLocalPathScene);
			//切换场景，清空当前场景列表
			MessageDispatcher.AddListener(VrDispMessageType.LoadNewLocalPathScene.ToString(), (message) =>
		  {
			  // Starting the next list from the first page after a scene switch.
			  nowpage = 0;
		  });

			ClearSceneButton.onClick.AddListener(ClearSceneClick);
			ClearBrushButton.onClick.AddListener(ClearBrushClick);
			ClearObjectButton.onClick.AddListener(ClearObjectClick);
		}

		/// <summary>
		/// Registers every value of MsgEnum_LoadAsset with the host handler, which is what lets
		/// HandleMsg receive them.
		/// </summary>
		public override void OnEnable()
		{
			((MsgHandler)BaseMono).InitMsg(Tools.EnumToList(typeof(MsgEnum_LoadAsset)));
		}

		public override void HandleMsg(int msgId, object data)
		{
			// Payloads are cast with "as", so a message carrying the wrong wrapper or data type
			// passes null on to the called method.
			switch ((MsgEnum_LoadAsset)msgId)
			{
				case MsgEnum_LoadAsset.DownlaodKod数据包:
					GameManager.Instance.sceneAssetManager.DownloadFromUrlIDSceneInfo((data as OneParamMsg).data1 as URLIDSceneInfo);
					break;
				case MsgEnum_LoadAsset.LoadRemoteScenes:
					GetRemoteScenes();
					break;
				case MsgEnum_LoadAsset.CancelDownloadScene:
					// Clearing the name first lets the same file be requested again after a
					// cancel.
					downloadingkodscenename = "";
					GameManager.Instance.sceneAssetManager.StopDownloadScene();
					break;
				case MsgEnum_LoadAsset.DownloadorRefreshScene:
					GameManager.Instance.sceneAssetManager.DownloadOrRefreshScene((data as OneParamMsg).data1 as WsRemoteScene);
					break;
				case MsgEnum_LoadAsset.LoadWsLocalScene:
					LoadWsLocalScene((data as OneParamMsg).data1 as WsRemoteScene);
					break;
				case MsgEnum_LoadAsset.UpdateAllScene:
					UpdateAllScene((data as OneParamMsg).data1 as WsRemoteScene);
					break;
				case MsgEnum_LoadAsset.Recieve_LoadRemoteScene:
					RecieveLoadRemoteScene((data as OneParamMsg).data1 as WsSceneInfo);
					break;
				case MsgEnum_LoadAsset.Recieve_DowenloadorLoad:
					var paramMsg = data as FiveParamMsg;
					// Argument order is scene, force flag, media file, crypt string, kind; data2
					// and data5 are unboxed, so they must hold a bool and an int or the cast
					// throws.
					GameManager.Instance.sceneAssetManager.LoadLoacalScene(paramMsg.data1 as WsRemoteScene, (bool)paramMsg.data2, paramMsg.data3 as WsMediaFile, paramMsg.data4 as string, (int)paramMsg.data5);
					break;
			}
		}
		public override void OnDestroy()
		{
			base.OnDestroy();
			// Cancels only the last download started here, if one was started.
			if (GetLocalWebRequest != null)
			{
				GetLocalWebRequest.Cancel();
			}

		}

		private void ClearSceneClick()
		{
			GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.ClearScene, true, true);
		}
		private void ClearBrushClick()
		{
			GameManager.Instance.SelfDrawLineController.AdminSetClearDrawings();
		}
		private void ClearObjectClick()
		{
			GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.ClearObject, true, true);
		}
		/// <summary>
		/// 检查本地缓存文件 sign
		/// </summary>
		/// <param name="msg"></param>
		private void SendCheckScene(IMessage msg)
		{
			// Replies to the sign, used as sender, with CheckScene_Recieve; true only when the
			// cache table has the scene and its local file exists with a length above zero.
			string sign = msg.Data.ToString();

			WsRemoteScene remotescene = LocalCacheDB.GetRemoteScene(sign);

			bool back = false;

			if (remotescene != null && System.IO.File.Exists(remotescene.localpath) && new System.IO.FileInfo(remotescene.localpath).Length > 0)
			{
				back = true;
			}

			MessageDispatcher.SendMessage(sign, VrDispMessageType.CheckScene_Recieve.ToString(), back, .0f);
		}

		private void SendCheckFile(IMessage msg)
		{
			string sign = msg.Data.ToString();

			// The reply is sent from the callback, so it may arrive after this method returns.
			LocalFileCache.CheckLocalPath(sign, (existed) => {
				MessageDispatcher.SendMessage(sign, VrDispMessageType.CheckFile_Recieve.ToString(), existed, .0f);
			});
		}

		/// <summary>
		/// 消息回传 url archive
		/// </summary>
		/// <param name="msg"></param>
		private void SendCacheFile(IMessage msg)
		{
			// Example: path "a/b/xfile.bin?t=1" gives path "a/b/", fn "xfile.bin" and url
			// "xfile.bin?t=1"; without "?" the query part is simply absent.
			LocalCacheFile lcfile = msg.Data as LocalCacheFile;

			string url = "";
			string path = "";
			string fn = "";

			if (lcfile.path != null)
			{
				if (lcfile.path.Contains("?"))
				{
					//url带参数 获取完整文件名
					string filename = lcfile.path.Substring(0, lcfile.path.IndexOf('?'));
					path = filename.Substring(0, filename.LastIndexOf('/') + 1);
					filename = filename.Substring(filename.LastIndexOf('/') + 1);
					url = filename + lcfile.path.Substring(lcfile.path.IndexOf('?'));
					fn = filename;
				}
				else
				{
					path = lcfile.path.Substring(0, lcfile.path.LastIndexOf('/') + 1);
					fn = lcfile.path.Substring(lcfile.path.LastIndexOf('/') + 1);
					url = fn;
				}

				// The KOD base URL only reaches the result through the prefixed branch below,
				// since the other branch uses the original path.
				if (lcfile.isKOD)
				{
					path = mStaticThings.I.ThisKODfileUrl + path;
				}
			}

			//非独占文件 需要加前缀 独占文件不需要加前缀
			if (lcfile.hasPrefix)
			{
				// The first character of the name is swapped for the current scene prefix: with
				// prefix "w" the example becomes url "a/b/wfile.bin?t=1" and fn "wfile.bin".
				url = path + mStaticThings.I.now_ScenePrefix + url.Substring(1, url.Length - 1);
				fn = mStaticThings.I.now_ScenePrefix + fn.Substring(1, fn.Length - 1);
			}
			else
			{
				url = lcfile.path;
			}

			// Here lcfile.sign is a URL whose response text is the real sign, fetched by
			// geturlsign.
			if (lcfile.isURLSign)
			{
				GUIManager.Instance.StartCoroutine(geturlsign(url, fn, lcfile.sign));
			}
			else
			{
				GetURLToLocalCache(url, fn, lcfile.sign);
			}
		}
		/// <summary>
		/// On a request error the file name stands in as the sign; on success the fetched text is
		/// the sign and the URL is passed on so the cache record is keyed by the URL.
		/// </summary>
		private IEnumerator geturlsign(string downloadurl, string downloadname, string urlsign)
		{
			var request = UnityEngine.Networking.UnityWebRequest.Get(urlsign);
			yield return request.SendWebRequest();
			if (request.error != null)
			{
				Debug.LogWarning("Room Server get sign error");
				GetURLToLocalCache(downloadurl, downloadname, downloadname);
				yield break;
			}
			string sign = request.downloadHandler.text;
			GetURLToLocalCache(downloadurl, downloadname, sign, urlsign);
			request.Dispose();
		}
		/// <summary>
		/// Keyed by sign; GetURLToLocalCache and KODGetOneScene skip any download whose sign is
		/// already present.
		/// </summary>
		public static Dictionary<string, string> CachedFileDic
		{
			get
			{
				return VRLoadAssetsData.CachedFileDic;
			}
		}

		/// <summary>
		/// 下载缓存
		/// </summary>
		private void GetURLToLocalCache(string url, string filename, string sign, string urlsign = "")
		{
			// A null sign starts no download at all.
			if (sign == null)
			{
				return;
			}

			if (CachedFileDic.ContainsKey(sign) == true)
			{
				//URL已经缓存
				return;
			}

			GetLocalWebRequest = LocalFileCache.GetLocalPath(
				url,
			filename,
			sign,
			(lres) =>
			{
				// The announced record points at the downloaded local file and has hasPrefix and
				// isURLSign false, so it is not rewritten or re-signed if handled again.
				LocalCacheFile lcache = new LocalCacheFile { path = lres.localpath, sign = urlsign == "" ? sign : urlsign, isURLSign = false, hasPrefix = false };
				MessageDispatcher.SendMessage(this, VrDispMessageType.AddNewCacheFile.ToString(), lcache, .0f);
			},
			(p) =>
			{
			},
			forcedownload: true,
			recordMD5: false,
			drop: false,
			true
			);
		}
		/// <summary>
		/// 加载所有网络场景
		/// </summary>
		public void GetRemoteScenes(bool force = false)
		{
			// Only admin or sadmin users get the list; others return before the panel is touched.
			if(!mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
            {
				return;
            }

			// Existing buttons are hidden before the request, so the panel stays empty if the
			// request fails or the reply is not "ok".
			ClearRemoteSceneButtons();

			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getscenes";
			Debug.Log(VRSetVersionController.nowVersion);
			WebRequest.GetTxt(url, new Dictionary<string, object> {
					{"groupid",mStaticThings.I.now_groupid},
					{"apikey",mStaticThings.apikey},
					{"apitoken",mStaticThings.apitoken },
					{"version", VRSetVersionController.nowVersion }
			},
			(res) =>
			{
				if (res.Error == null)
				{
					JsonData response_json = LitJson.JsonMapper.ToObject(res.txt);

					if (response_json["info"].ToString() == "ok")
					{
						PharseJsonList(response_json["data"]);
						GotoPage(nowpage);
					}
					else
					{
						Debug.LogWarning("NoPass On /apiversion/getscenes");
					}

				}
			},
			(p) =>
			{
			}
			);
		}

		/// <summary>
		/// 清除场景列表
		/// </summary>
		public void ClearRemoteSceneButtons()
		{
			// Buttons are hidden, not destroyed, because GotoPage reuses the same children by
			// index.
			int childCount = ScenePanelRoot.childCount;
			if (childCount == 0)
			{
				return;
			}
			for (int i = 0; i < childCount; i++)
			{
				ScenePanelRoot.GetChild(i).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 实例化按钮
		/// </summary>
		/// <param name="resjson"></param>
		private void PharseJsonList(JsonData resjson)
		{
			int pagenow = 1;
			int nowindex = 0;
			ScenePages.Clear();
			if (resjson.Count > 0)
			{
				// Example: 23 entries with pagecountnum 10 give CeilToInt(2.3) = 3 pages.
				int pagecount = Mathf.CeilToInt(resjson.Count * 1.0f / pagecountnum);
				Debug.Log(pagecount + "  " + resjson.Count + "  " + pagecountnum);
				pageGrid.GetComponent<PageGrid>().maxPageIndex = pagecount;
				// With fewer than 6 pages all page buttons are hidden and one is shown per page;
				// otherwise the first six are shown and maxPageIndex carries the full count.
				if (pagecount < 6)
				{
					for (int i = 0; i < pageGrid.childCount; i++)
					{
						pageGrid.GetChild(i).gameObject.SetActive(false);
					}
					for (int i = 0; i < pagecount; i++)
					{
						pageGrid.GetChild(i).gameObject.SetActive(true);
						pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPage;
					}
					pageGrid.GetComponent<PageGrid>().action = GotoPage;
				}
				else
				{
					for (int i = 0; i < 6; i++)
					{
						pageGrid.GetChild(i).gameObject.SetActive(true);
						pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPage;
					}
					pageGrid.GetComponent<PageGrid>().action = GotoPage;
				}


				// Page lists are created up front because the loop below indexes them directly.
				for (int i = 0; i < pagecount; i++)
				{
					ScenePages.Add(new List<JsonData>());
				}

				if (PlayerPrefs.HasKey("UserStartAid" + mStaticThings.I.mAvatarID))
				{
					string savedstartsceneid = PlayerPrefs.GetString("UserStartAid" + mStaticThings.I.mAvatarID);
				}
				// Entries with a null vr_scenes_id are skipped without counting, yet pagecount
				// used the full count, so the last pages can end up short or empty.
				foreach (JsonData jsondata in resjson)
				{
					if (jsondata["vr_scenes_id"] != null)
					{

						nowindex += 1;

						// Example with pagecountnum 10: entries 1 to 10 go to page 0; entry 11
						// exceeds 10, so pagenow becomes 2 and it goes to page 1.
						if (nowindex > (pagenow * pagecountnum))
						{
							pagenow += 1;
						}
						ScenePages[pagenow - 1].Add(jsondata);

					}
				}
			}
		}
		/// <summary>
		/// 跳转到指定页
		/// </summary>
		private void GotoPage(int setpage = 0)
		{
			// Hides every slot and clears nowRemoteScenes first, so an out-of-range page leaves an
			// empty panel. Entry i uses panel child i, so the panel needs at least pagecountnum
			// children.
			Resources.UnloadUnusedAssets();

			nowpage = setpage;
			int childCount = ScenePanelRoot.childCount;
			for (int i = 0; i < childCount; i++)
			{
				ScenePanelRoot.GetChild(i).gameObject.SetActive(false);
			}

			nowRemoteScenes.Clear();

			if (setpage < 0 || setpage >= ScenePages.Count)
			{
				return;
			}

			for (int i = 0; i < ScenePages[setpage].Count; i++)
			{
				JsonData jsondata = ScenePages[setpage][i];
				//检查场景资源文件
				MessageDispatcher.SendMessage(this, VrDispMessageType.SoloLocalFilesCheck.ToString(), jsondata, .0f);

				// Entries whose group_scene_enabled is not "1" still send the file check above but
				// leave their slot hidden.
				int state = jsondata["group_scene_enabled"].ToString() == "1" ? 0 : 1;
				bool banedscene = jsondata["vr_scenes_id"] == null;
				if (state == 0 && !banedscene)
				{
					string id = jsondata["vr_scenes_id"].ToString();
					string name = jsondata["vr_scenes_name"].ToString();
					string rawPath = jsondata["vr_scenes_path"].ToString();
					string path;
					if (rawPath.Contains("@"))
					{
						var paths = rawPath.Split('@');
						path = (paths[0] + mStaticThings.I.now_ServerURL) + paths[1];
					}
					else
					{
						path = rawPath;
					}
					string version = jsondata["vr_scenes_version"].ToString();
					string intro = jsondata["vr_scenes_intro"].ToString();
					string rawIcon = jsondata["vr_scenes_icon"] == null ? "" : jsondata["vr_scenes_icon"].ToString();
					string icon;
					if (rawIcon.Contains("@"))
					{
						var paths = rawIcon.Split('@');
						icon = (paths[0] + mStaticThings.I.now_ServerURL) + paths[1];
					}
					else
					{
						icon = rawIcon;
					}
					string bundle = jsondata["vr_scenes_bundle"] == null ? "" : jsondata["vr_scenes_bundle"].ToString();

					//如果不是开挂接口或者 包名为空 则按照普通场景处理
					if (!rawPath.StartsWith("http") || bundle.Length == 0)
					{
						//URL接入平板端
						string jsonstring = jsondata["vr_scenes_urls"].ToString();
						string urlVersion = "";
						string type = "";

						if (mStaticThings.I.now_ScenePrefix == "a")
						{
							type = "android";
						}
						else if (mStaticThings.I.now_ScenePrefix == "w")
						{
							type = "windows";
						}
						else if (mStaticThings.I.now_ScenePrefix == "i")
						{
							type = "ios";
						}
						else if (mStaticThings.I.now_ScenePrefix == "m")
						{
							type = "macos";
						}
						else if (mStaticThings.I.now_ScenePrefix == "b")
						{
							type = "android_typeb";
						}

						// Any exception while parsing or reading keys drops this entry silently,
						// leaving its slot hidden.
						try
						{
							JsonData jsonarr = JsonMapper.ToObject(jsonstring);
							foreach (JsonData j in jsonarr)
							{
								if (j["type"].ToString() == type)
								{
									urlVersion = j["version"].ToString();
									string url = j["fileUrl"].ToString();
								}
							}
							WsRemoteScene remotescene = new WsRemoteScene() { id = id, name = name, path = path, version = urlVersion, intro = intro, icon = icon, bundle = bundle, localpath = null };
							// Plain scenes always get the enter buttons, never download or update.
							AddOneSceneButton(remotescene, false, false, ScenePanelRoot.GetChild(i).gameObject);
							nowRemoteScenes.Add(remotescene);
						}
						catch
						{
						}
					}
					else
					{
						// The cached record decides the button: none gives download, a different
						// version or a missing file gives update, otherwise the cached record is
						// reused.
						WsRemoteScene localscene = LocalCacheDB.GetRemoteScene(id);
						WsRemoteScene remotescene = new WsRemoteScene() { id = id, name = name, path = path, version = version, intro = intro, icon = icon, bundle = bundle, localpath = null };

						//没有下载
						if (localscene == null)
						{
							AddOneSceneButton(remotescene, true, false, ScenePanelRoot.GetChild(i).gameObject);
							nowRemoteScenes.Add(remotescene);
						}
						else if (localscene.version != version || System.IO.File.Exists(localscene.localpath) == false)
						{
							//需要更新
							AddOneSceneButton(remotescene, false, true, ScenePanelRoot.GetChild(i).gameObject);
							nowRemoteScenes.Add(remotescene);
						}
						else
						{
							//已经下载，需要更新图标
							localscene.icon = remotescene.icon;
							// Text fields come from the server, while the cached localpath is
							// kept.
							localscene.intro = remotescene.intro;
							localscene.name = remotescene.name;
							AddOneSceneButton(localscene, false, false, ScenePanelRoot.GetChild(i).gameObject);
							nowRemoteScenes.Add(localscene);
						}
					}
				}
			}

		}

		/// <summary>
		/// 增加一个按钮
		/// </summary>
		/// <param name="rscene"></param>
		/// <param name="isdownload"></param>
		private void AddOneSceneButton(WsRemoteScene rscene, bool isdownload, bool isupdate,GameObject newrsceneBt)
		{
			//创建一个场景按钮
			newrsceneBt.SetActive(true);

			VRRemoteSceneButtonMark rsbmark = newrsceneBt.GetComponent<VRRemoteSceneButtonMark>();
			// Download or update hides the enter and update-all buttons; otherwise the reverse.
			rsbmark.BT_Download.gameObject.SetActive(isdownload);

			rsbmark.BT_Update.gameObject.SetActive(isupdate);

			if (isdownload | isupdate)
			{
				rsbmark.BT_In.gameObject.SetActive(false);
				rsbmark.BT_UpdateAll.gameObject.SetActive(false);
			}
			else
			{
				rsbmark.BT_In.gameObject.SetActive(true);
				rsbmark.BT_UpdateAll.gameObject.SetActive(true);
			}

			rsbmark.SceneName.text = rscene.name;
			rsbmark.Process_Scroll.gameObject.SetActive(false);

			//全局资源更换
			if (rscene.icon.Contains("accelerate.aliyuncs") && rscene.icon.Contains("scenebucket"))
			{
				rscene.icon = rscene.icon.Replace("scenebucket.oss-accelerate.aliyuncs.com", "cdn.assets.example");
			}

			if (mStaticThings.I.ismobile)
			{
				// The resize query is appended to the same object stored in nowRemoteScenes, so
				// that list sees the changed icon.
				rscene.icon += "?image_process=resize,fw_192,fh_108";
			}
			else
			{
				rscene.icon += "?image_process=resize,fw_192,fh_108";
			}
			rsbmark.rscene = rscene;
			//异步下载icon
			rsbmark.Init();

		}

		/// <summary>
		/// 清除所有网络场景缓存，并且刷新全部
		/// </summary>
		public void ClearAllSceneCaches()
		{
			// Removes each table row even if deleting its file failed, then reloads the list so
			// every bundled scene shows a download button.
			List<WsRemoteScene> rscs = LocalCacheDB.GetTable<WsRemoteScene>();
			foreach (WsRemoteScene rsc in rscs)
			{
				if (System.IO.File.Exists(rsc.localpath))
				{
					try
					{
						System.IO.File.Delete(rsc.localpath);
					}
					catch
					{
					}
				}
				LocalCacheDB.Delete(rsc);
			}

			GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_0"), InfoColor.Alert);
			GetRemoteScenes();
		}



		private void DownloadURLIDScene(IMessage msg)
		{

			// Marks an SDK-driven load and clears the room's linked scene before starting the
			// download by server and id.
			LoadFromeSDK = true;
			mStaticThings.I.nowRoomLinkScene.id = "";
			mStaticThings.I.nowRoomLinkScene.scene = "";
			mStaticThings.I.nowRoomLinkScene.name = "";

			URLIDSceneInfo basinf = msg.Data as URLIDSceneInfo;

			mStaticThings.I.IsSelfJoinScene = true;
			GameManager.Instance.sceneAssetManager.DownloadFromUrlIDScene(basinf.server, basinf.id, basinf.isnowserver, basinf.update);
		}



		/// <summary>
		///  RecieveLoadRemoteScene延迟一下，挡住重复请求
		/// </summary>
		/// <param name="mscene"></param>
		public void RecieveLoadRemoteScene(WsSceneInfo mscene)
		{
			// With the Recommended network state and the load lock set, the request is ignored.
			if (VRPublishSettingController.I.PublishNetworkState == NetworkState.Recommended && HotFix_Project.DllMain.LoadsceneLocked)
            {
				return;
            }
			LoadFromeSDK = false;
			GameManager.Instance.sceneAssetManager.DownloadFromUrlIDScene("", mscene.scene, true, mscene.isupdate);
		}
		public void UpdateAllScene(WsRemoteScene rscene)
		{
			// Broadcasts the switch with isupdate true, then downloads from the current server
			// forcing an update.
			WsSceneInfo mscene = new WsSceneInfo { id = mStaticThings.I.mAvatarID, scene = rscene.id, version = rscene.version, name = rscene.name, isremote = true, isupdate = true, iskod = false };
			MessageDispatcher.SendMessage(this, WsMessageType.COM303_SwitchScene.ToString(), mscene, 0);
			GameManager.Instance.sceneAssetManager.DownloadFromUrlIDScene("", mscene.scene, true, true);
		}

		/// <summary>
		/// 点击场景
		/// </summary>
		/// <param name="localscene"></param>
		public void LoadWsLocalScene(WsRemoteScene localscene)
		{
			// Refused while another scene is loading, or while the linked-scene check is on and
			// the room has a linked scene.
			string nowloadingscene = GameManager.Instance.sceneAssetManager.GetCurrentLoadingSceneID();
			if (!string.IsNullOrEmpty(nowloadingscene))
			{
				Debug.LogError("LoadWsLocalScene nowloadingscene " + nowloadingscene);
				return;
			}

			if (GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst && mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
			{
				GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_16")), InfoColor.LightPink, 6);
				return;
			}

			WsSceneInfo mscene = new WsSceneInfo { id = mStaticThings.I.mAvatarID, scene = localscene.id, version = localscene.version, name = localscene.name, isremote = true, isupdate = false, icon = localscene.icon, iskod = false };
			MessageDispatcher.SendMessage(this, WsMessageType.COM303_SwitchScene.ToString(), mscene, 0);
			GameManager.Instance.sceneAssetManager.DownloadFromUrlIDScene("", localscene.id, true, false);
		}

        private void LoadLocalPathScene(IMessage msg)
        {
			WsSceneInfo ws = msg.Data as WsSceneInfo;
			// ws.scene fills both path and localpath, and ws.name fills name, intro and bundle; a
			// null cryptAPI becomes an empty string.
			WsRemoteScene localscene = new WsRemoteScene { id = ws.id,  name = ws.name, path = ws.scene, version = ws.version, intro = ws.name, icon = ws.icon, bundle = ws.name, localpath = ws.scene };
			LoadFromeSDK = true;
			mStaticThings.I.nowRoomLinkScene.id = "";
			mStaticThings.I.nowRoomLinkScene.scene = "";
			mStaticThings.I.nowRoomLinkScene.name = "";
			mStaticThings.I.IsSelfJoinScene = true;
			GameManager.Instance.sceneAssetManager.LoadLoacalScene(localscene, forceload: true, ws.kod, ws.cryptAPI==null?"":ws.cryptAPI, ws.ckind);

			// msg.Sender is unboxed as a bool; only when it is true and this avatar's sort number
			// is 0 is COM301 broadcast.
			if ((bool)msg.Sender && mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID )== 0)
            {
				MessageDispatcher.SendMessage(this, WsMessageType.COM301_LoadNewScene.ToString(), ws.kod, 0);
			}
		}

        private void KODGetOneScene(IMessage msg)
		{
			WsMediaFile newScenefile = msg.Data as WsMediaFile;
			string path = newScenefile.url.Substring(0, newScenefile.url.LastIndexOf('/') + 1);
			string originalName = newScenefile.name;

			string filename, fileurl;

			if (originalName.StartsWith(mStaticThings.I.now_ScenePrefix))
			{
				//本地文件名已经包含前缀 直接加载
				fileurl = newScenefile.url;
				filename = originalName;
			}
			else if (VRUtils.IsKodScene(originalName))
			{
				//需要把独占前缀抹除
				filename = mStaticThings.I.now_ScenePrefix + originalName.Substring(1, originalName.Length - 1);
				fileurl = path + filename;
			}
			else
			{
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_12"), InfoColor.Alert);
				return;
			}

			if (downloadingkodscenename == filename)
			{
				GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_13"), filename), InfoColor.Alert);
				return;
			}
			downloadingkodscenename = filename;

			// A 32-character fileMd5 is the sign; otherwise it is the MD5 of the file name, "_"
			// and mtime.
			string sign = newScenefile.fileMd5.Length == 32 ? newScenefile.fileMd5 : VRUtils.GetMD5(filename + "_" + newScenefile.mtime);
			string cpt = "";
			//xple 包支持加密 此sign传给底层用哈希对比
			int ckind = 0;
			if (VRUtils.IsXSceneBundle(newScenefile.ext) && newScenefile.name.Contains("@"))
			{
				int.TryParse(newScenefile.name.Split('@')[1], out ckind);
				cpt = newScenefile.name.Split('@')[2].Replace("." + newScenefile.ext, "");
			}

			if (CachedFileDic.ContainsKey(sign))
			{
				//已经下载 直接返回
				return;
			}
			GetLocalWebRequest = LocalFileCache.GetLocalPath(
				fileurl,
			filename,
			sign,
			(res) =>
			{
				// Success loads the scene unless it is an update, which only shows a notice; the
				// version is mtime and size joined by "-".
				if (res.Error == null)
				{
					//下载的是mp4或者场景包 聊天区不提示收到文件
					if (!newScenefile.isupdate)
					{
						WsRemoteScene ws = new WsRemoteScene { id = filename, name = filename, path = fileurl, version = (newScenefile.mtime.ToString() + "-" + newScenefile.size), intro = filename, icon = filename, bundle = filename, localpath = res.localpath };
						GameManager.Instance.sceneAssetManager.LoadLoacalScene(ws, true, newScenefile,cpt,ckind);
					}
					else
					{
						//场景更新提示
						GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_14"), filename), InfoColor.Alert);
					}

					downloadingkodscenename = "";

				}
				else
				{
					// Cleared on failure too, so a retry is allowed; a "cancel" error shows no
					// message.
					downloadingkodscenename = "";
					//非取消提示报错
					if (res.Error != "cancel")
					{
						GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_15"), filename), InfoColor.LightPink, 6);
					}

				}
			},
			(res) =>
			{
			},
			forcedownload: true,
			recordMD5: true,
			drop: true,
			false
			);
		}

	}
}
