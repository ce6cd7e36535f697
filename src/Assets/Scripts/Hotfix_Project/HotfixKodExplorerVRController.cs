/*
 * Logs the KodExplorerVRController into a Kod file server and turns files picked there into media
 * messages for the room. KODLogin always broadcasts the login request, but only when nowfilekind
 * is "1" does it store the urls and credentials, initialise KodFileService and post to
 * loginSubmit. A reply with a true code stores the token and subscribes selectFile and updateFile;
 * a false code or a reply that fails to parse logs out, unsubscribes, resets KodFileService and
 * shows a red notice. Both listeners go through SelectOrUpdateOneFile, which builds a WsMediaFile
 * and sends WS_SHOW_ONE_MEDIAFILE.
 */
using MELTAVIA;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using com.ootii.Messages;
using System;
using UnityEngine.Networking;
using LitJson;
using MELTAVIA.KodFileSystem;
using MELTAVIA.Net;

public class HotfixKodExplorerVRController
{
    static KodExplorerVRController SelfObj;
    /// <summary>
    /// Credentials live in the controller's private fields; SelectOrUpdateOneFile later reads
    /// _username to build personal file paths.
    /// </summary>
    static string _username { get => (string)ILReflectionTool.GetPrivateField(SelfObj, "_username") ; set => ILReflectionTool.SetPrivateField(SelfObj, "_username", value); }
    static string _pass { get => (string)ILReflectionTool.GetPrivateField(SelfObj, "_pass") ; set => ILReflectionTool.SetPrivateField(SelfObj, "_pass", value); }

    public static void KODLogin(object self , string fileserver, string fileurl, string username, string pass)
    {

        SelfObj = self as KodExplorerVRController;
        KodCloudVRLoginParames loginParames = new KodCloudVRLoginParames
        {
            filekind = GameManager.Instance.userLoginController.nowfilekind,
            fileserver = fileserver,
            fileurl = fileurl,
            username = username,
            pass = pass
        };
        // Sent for every file kind, before the kind check below.
        MessageDispatcher.SendMessage(SelfObj, KodCloudVRLoginEvents.REQUEST.ToString(), loginParames, 0);
        if (GameManager.Instance.userLoginController.nowfilekind == "1")
        {
            mStaticThings.I.ThisKODfileUrl = fileurl;
            mStaticThings.I.ThisKODfileServer = fileserver;
            _username = username;
            _pass = pass;
            KodFileService.Init(fileserver, _username, _pass);
            // The request carries isAjax, getToken, name and password parameters; the reply is
            // handled in the first callback.
            WebRequest.GetTxt(fileserver + "?user/loginSubmit",
                new Dictionary<string, object>
                {
                    {"isAjax", 1},
                    {"getToken", 1},
                    {"name", _username},
                    {"password", _pass}
                }, res =>
                {
                    selfKodResponse response = null;
                    // Cleared before the reply is inspected. When res.Error is set, the callback
                    // ends here with the flag false and no notice shown.
                    KodExplorerVRController.I.isKODonline = false;
                    if (res.Error == null)
                    {
                        try
                        {
                            // A parse exception, or a null response whose code is then read, falls
                            // into the catch block below.
                            response = JsonMapper.ToObject<selfKodResponse>(res.txt);
                            if (response.code)
                            {
                                KodFileService.token = response.data;
                                // Removing before adding leaves exactly one subscription per
                                // event, even after repeated successful logins.
                                MessageDispatcher.RemoveListener("selectFile", KODSelectfile, true);
                                MessageDispatcher.RemoveListener("updateFile", KODUpdatefile, true);
                                MessageDispatcher.AddListener("selectFile", KODSelectfile, true);
                                MessageDispatcher.AddListener("updateFile", KODUpdatefile, true);
                                Debug.Log("HotFix login kod success");
                                GameManager.Instance.infoController.InfoLog(
                                    LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_1") +
                                    LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_2"),
                                    InfoColor.Green
                                );
                                KodExplorerVRController.I.isKODonline = true;
                            }
                            else
                            {
                                Debug.Log("HotFix login kod faild");
                                KodExplorerVRController.I.KODLogout();
                                MessageDispatcher.RemoveListener("selectFile", KODSelectfile, true);
                                MessageDispatcher.RemoveListener("updateFile", KODUpdatefile, true);
                                KodFileService.Init("", "", "");
                                GameManager.Instance.infoController.InfoLog(
                                    LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_1") +
                                    LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_3"),
                                    InfoColor.Red
                                );
                            }
                        }
                        catch
                        {
                            KodExplorerVRController.I.KODLogout();
                            MessageDispatcher.RemoveListener("selectFile", KODSelectfile, true);
                            MessageDispatcher.RemoveListener("updateFile", KODUpdatefile, true);
                            KodFileService.Init("", "", "");
                            Debug.Log("HotFix login kod error");
                            GameManager.Instance.infoController.InfoLog(
                                LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_1") +
                                LanguageDataBase.GetLanguageString("VRController", "KodExplorerVRController_3"),
                                InfoColor.Red
                            );
                        }
                    }

                }, res =>
                {
                    // The second callback ignores its argument and does nothing.
                    return; 
                });
        }
    }

    private static void KODUpdatefile(IMessage msg)
    {
        SelectOrUpdateOneFile(msg.Data as KodFileBase,true);
    }
    private static void KODSelectfile(IMessage msg)
    {
        SelectOrUpdateOneFile(msg.Data as KodFileBase);
        Debug.Log("HotFix Select File");
    }

    private static void SelectOrUpdateOneFile(KodFileBase file,bool isupdate = false)
    {
        // Folders produce no message; only files continue.
        if (file.isFolder == true)
        {
            return;
        }
        // The cast to KodFile is needed for ext, so a file that is not a KodFile fails here.
        string fileext = (file as KodFile).ext;
        string newurl="";
        // The server's own download path is used only when UseKODRealURL is set and the extension
        // is neither scene-bundle kind; otherwise a storage path is built from the Kod path.
        if (KodExplorerVRController.I.UseKODRealURL && !VRUtils.IsSceneBundle(fileext) && !VRUtils.IsXSceneBundle(fileext))
        {
            newurl = file.downloadPath;
        }
        else
        {
            // Group example: "{groupPath}:1/docs/a.pdf" drops its prefix and becomes
            // "/data/Group/public/home/docs/a.pdf".
            if (file.path.StartsWith("{groupPath}:1/"))
                newurl = "/data/Group/public/home/" +
                     file.path.Substring("{groupPath}:1/".Length, file.path.Length - "{groupPath}:1/".Length);
            else       //个人文件
            {
                // Personal example: user u with path "/docs/a.pdf" gives
                // "/data/User/u/home/docs/a.pdf".
                newurl = "/data/User/" + _username + "/home" +
                         file.path;
            }
        }

        string filemd5 = file.fileMd5;
        // Only a 32-character value, the length of a hex MD5, is passed on; null or any other
        // length is sent as an empty string.
        if (filemd5 != null && filemd5.Length == 32)
            filemd5 = file.fileMd5;
        else
            filemd5 = "";

        WsMediaFile wsmedialfile = new WsMediaFile()
        {
            roomurl = mStaticThings.I.nowRoomServerUrl,
            preurl = mStaticThings.I.ThisKODfileUrl,
            url = newurl,
            name = file.name,
            size = file.size.ToString(),
            ext = fileext,
            mtime = file.mtime.ToString(),
            isupdate = isupdate,
            fileMd5 = filemd5,
        };
        // isupdate is true only when the call came from the updateFile listener, so receivers can
        // tell a changed file from a newly selected one.
        MessageDispatcher.SendMessage(SelfObj, VrDispMessageType.WS_SHOW_ONE_MEDIAFILE.ToString(), wsmedialfile, 0);
    }
   
}
