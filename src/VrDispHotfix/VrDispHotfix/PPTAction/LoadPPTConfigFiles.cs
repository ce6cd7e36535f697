/*
 * Downloads a slide-deck JSON config, hands it to ParsePPTConfigFile to fill the shared
 * PPTStepActionData, then preloads, one at a time in step order, the files of steps flagged
 * isneedpreload. Each preload is a message round trip: DownLoadFile sends the step's sign on
 * KODFILECHECKSIGN_TOUPDATE, OnCheckFileCache either moves on or asks for caching via
 * KODFILECACHE, and GetCacheFile handles the result and moves on. downloadindex is the shared
 * cursor; replies are acted on only when their sign matches the step it points at, and -1 ends the
 * chain. Awake separately announces each http URL in the component's extra data on KODPPTMEDIA.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using com.ootii.Messages;

namespace Dll_Project
{
    public class LoadPPTConfigFiles : HFGenerateBase
    {
        public enum FileLoadState
        {
            None,
            Loading,
            Loaded,
        }
        /// <summary>
        /// Sign of the deck being loaded: the file's MD5 when it has 32 characters, otherwise name
        /// and mtime joined by an underscore.
        /// </summary>
        string md5value = "";
        /// <summary>
        /// Position in stepactions of the file currently being preloaded; -1 means no preload is
        /// running.
        /// </summary>
        int downloadindex = -1;
        /// <summary>
        /// Files whose caching failed after the chain had moved past them, keyed by sign, so their
        /// later cache replies can still be retried.
        /// </summary>
        Dictionary<string, PPTStepContain> cachefaildfile = new Dictionary<string, PPTStepContain>();

        public override void Init()
        {
        }
        public override void OnEnable()
        {
            MessageDispatcher.AddListener(VrDispMessageType.PPTLoadFile.ToString(), KODGetOnePPT3D);
            MessageDispatcher.AddListener("PPTLoadConfigFileMsg", LoadConfigFileMsg);
            MessageDispatcher.AddListener(VrDispMessageType.CheckFileCache.ToString(), OnCheckFileCache);
            MessageDispatcher.AddListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);
        }

        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.PPTLoadFile.ToString(), KODGetOnePPT3D);
            MessageDispatcher.RemoveListener("PPTLoadConfigFileMsg", LoadConfigFileMsg);
            MessageDispatcher.RemoveListener(VrDispMessageType.CheckFileCache.ToString(), OnCheckFileCache);
            MessageDispatcher.RemoveListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);
        }


        public override void Awake()
        {
            // Only entries whose OtherData starts with "http" are sent; each of those needs at
            // least one Info entry, whose OtherData is used as the file's MD5.
            for (int i = 0; i < BaseMono.ExtralDatas.Length; i++)
            {
                if (!string.IsNullOrEmpty(BaseMono.ExtralDatas[i].OtherData) && BaseMono.ExtralDatas[i].OtherData.StartsWith("http"))
                {
                    WsMediaFile file = new WsMediaFile();
                    file.url = BaseMono.ExtralDatas[i].OtherData;
                    file.fileMd5 = BaseMono.ExtralDatas[i].Info[0].OtherData;
                    MessageDispatcher.SendMessage(this, VrDispMessageType.KODPPTMEDIA.ToString(), file, 0);
                }
            }
        }

        /// <summary>
        /// Same load path as LoadConfigFileMsg, with a SavePPTConfigData call once the load has
        /// been started.
        /// </summary>
        void KODGetOnePPT3D(IMessage msg)
        {
            WsMediaFile file = msg.Data as WsMediaFile;

            SuperPPTController.Ins.ClearData();

            OnGetOnePPT3DFile(file);

            SuperPPTController.Ins.SavePPTConfigData();
        }

        void LoadConfigFileMsg(IMessage msg)
        {
            WsMediaFile file = msg.Data as WsMediaFile;
            SuperPPTController.Ins.ClearData();
            OnGetOnePPT3DFile(file);
        }
        //发送一个文件下载请求 ， 然后下载对应的文件
        void OnGetOnePPT3DFile(WsMediaFile newfile)
        {
            // Resetting the cursor and the failure map first makes cache replies from a previous
            // deck fall through both branches of GetCacheFile and be ignored by OnCheckFileCache.
            downloadindex = -1;
            cachefaildfile.Clear();
            // Example: fileMd5 "abc" (3 characters), name "deck", mtime "42" gives "deck_42"; a
            // 32-character MD5 is used as is.
            md5value = newfile.fileMd5.Length!=32? newfile.name+"_"+newfile.mtime : newfile.fileMd5;
            MyDebuger.Ins.Log("Load 3DPPT filename : "+newfile.name, 1);
            PPTStepActionData.Ins.PPTConfigFileUrl = newfile.url;
            PPTStepActionData.Ins.PPTConfigFileSign = md5value;
            BaseMono.StartCoroutine(LoadPPTConfigFile(newfile.url));
        }


        IEnumerator LoadPPTConfigFile(string mPath)
        {

            // Non-http paths end the coroutine with no request, no log and no preload.
            if (!mPath.StartsWith("http"))
                yield break;

            UnityWebRequest uwr = UnityWebRequest.Get(mPath);
            yield return uwr.SendWebRequest();

            // On a failed request nothing is parsed and the preload chain is not started.
            if (!string.IsNullOrEmpty(uwr.error))
            {
                MyDebuger.Ins.LogError("LoadPPTConfigFile Error path = " + mPath + " code = " + uwr.error);
            }
            else
            {
                ParsePPTConfigFile parser = new ParsePPTConfigFile();
                parser.ParseConfigFile(uwr.downloadHandler.text);

                MyDebuger.Ins.Log("LoadPPTConfig Load Over path " + mPath);
                // Listeners get LoadPPTConfigFileOver only after parsing, so they see the new step
                // data; preloading then starts from step 0.
                MessageDispatcher.SendMessage("LoadPPTConfigFileOver", 0);

                DownLoadFile(0);
            }
            // Dispose runs after both the error and the success branch.
            uwr.Dispose();
        }

        /// <summary>
        /// Returns null for an out-of-range index, including -1, which lets every caller pass
        /// downloadindex without checking it.
        /// </summary>
        PPTStepContain GetFileAttr(int index)
        {
            PPTStepContain res = null;
            if (index < PPTStepActionData.Ins.stepactions.Count && index >= 0)
            {
                PPTStepAction action = PPTStepActionData.Ins.stepactions[index];
                res = PPTStepActionData.Ins.GetStepContain(action.fileid);
            }
            return res;
        }
        void DownLoadFile(int index)
        {
            // A -1 result (no preload step left) makes GetFileAttr return null, so nothing is sent
            // and the chain stops with downloadindex at -1.
            downloadindex = FindDownLoadFileIndex(index);
            PPTStepContain contain = GetFileAttr(downloadindex);
            if (contain != null)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.KODFILECHECKSIGN_TOUPDATE.ToString(), contain.md5sign, 0);
            }
        }
        void DownLoadNextFile()
        {
            // The guard keeps a finished chain finished: without it the increment would turn -1
            // into 0 and restart from the first step.
            if (downloadindex >= 0) DownLoadFile(++downloadindex);
        }

        /// <summary>
        /// Example with preload flags [no, yes, no, yes]: index 0 returns 1, index 2 returns 3,
        /// index 4 returns -1. Steps whose fileid has no container are skipped.
        /// </summary>
        int FindDownLoadFileIndex(int index)
        {
            int res = -1;
            if (index >= 0)
            {
                for (int i = index; i < PPTStepActionData.Ins.stepactions.Count; i++)
                {
                    PPTStepContain contain = GetFileAttr(i);
                    if (contain != null && contain.isneedpreload)
                    {
                        res = i;
                        break;
                    }
                }
            }
            return res;
        }
        void OnCheckFileCache(IMessage msg)
        {
            // The cache service puts the sign in the sender and a bool telling whether the file is
            // already cached in the data.
            string sign = msg.Sender.ToString();
            bool isOnCache = (bool)msg.Data;
            Debug.Log("OnCheckFileCache sign = " + sign);
            PPTStepContain contain = GetFileAttr(downloadindex);
            if (contain != null && sign == contain.md5sign)
            {
                if (isOnCache)
                {
                    // Already cached: go straight to the next preload step.
                    DownLoadNextFile();
                }
                else
                {
                    DealLoadCacheFile(contain.fileurl, contain.md5sign);
                }
            }
        }

        void DealLoadCacheFile(string url, string md5)
        {
            LocalCacheFile file = new LocalCacheFile()
            {
                path = url,
                isURLSign = false,
                sign = md5,
                hasPrefix = false,
                isKOD = false,
            };
            // The request goes out with a 0.01 s delay; its answer arrives in GetCacheFile.
            MessageDispatcher.SendMessage(this, VrDispMessageType.KODFILECACHE.ToString(), file, 0.01f);
        }

        void GetCacheFile(IMessage msg)
        {
            LocalCacheFile file = msg.Data as LocalCacheFile;
            PPTStepContain contain = GetFileAttr(downloadindex);
            if (contain != null && file.sign == contain.md5sign)
            {

                // An empty path means caching failed: the step is recorded in cachefaildfile and
                // requested again, but the chain still advances so one failing file does not hold
                // up the rest.
                if (string.IsNullOrEmpty(file.path))
                {
                    Debug.Log("缓存失败 file url = " + contain.fileurl);
                    cachefaildfile[file.sign] = contain;
                    DealLoadCacheFile(contain.fileurl, contain.md5sign);
                }
                else
                {
                    MyDebuger.Ins.Log("缓存文件完成 " + file.path.Substring(file.path.LastIndexOf('/')), 1);
                }
                DownLoadNextFile();
            }
            else
            {
                // Replies for a failed file usually arrive after the cursor has moved on, so they
                // land here; each empty path triggers another request, and a non-empty one removes
                // the entry.
                if (cachefaildfile.TryGetValue(file.sign, out contain))
                {
                    if (string.IsNullOrEmpty(file.path))
                    {
                        Debug.Log("缓存失败 2  file url = " + contain.fileurl);
                        DealLoadCacheFile(contain.fileurl, contain.md5sign);
                    }
                    else
                    {
                        Debug.Log("缓存成功 2  file url = " + contain.fileurl);
                        cachefaildfile.Remove(file.sign);
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();
        }
    }
}
