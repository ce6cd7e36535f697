/*
 * Lets the user browse a remote Kod file tree. Two root buttons and a back button pick a path, and
 * List stores it as the current path, shows it in the label and requests its contents. Results are
 * broadcast as a "perviewFiles" message for other views to render. Picking a folder elsewhere
 * arrives as a "selectFile" message and is listed the same way, so currentPath holds the last path
 * requested, not the last one that loaded.
 */
using FrameWork;
using com.ootii.Messages;
using MELTAVIA.KodFileSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Main_UI
{
    public class LoadFileControll : HFGenerateBase
    {
        public Button myAssetBtn;
        public Button publicAssetBtn;
        public Button backUpBtn;
        public Text pathText;
        private string currentPath;
        private Button lastSelectedAssetBtn;

        public override void Init()
        {
            // ExtralDatas slots 0, 1 and 2 must hold the back, my-asset and public-asset buttons,
            // and slot 3 the path label. Init must run before any click or List call, since both
            // use these fields.
            backUpBtn = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            myAssetBtn = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            publicAssetBtn = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            BaseMono.ExtralDatas[0].Target.GetComponent<Button>().onClick.AddListener(() => { OnButtonClickHandler(backUpBtn); });
            BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.AddListener(() => { OnButtonClickHandler(myAssetBtn); });
            BaseMono.ExtralDatas[2].Target.GetComponent<Button>().onClick.AddListener(() => { OnButtonClickHandler(publicAssetBtn); });
            pathText = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
            MessageDispatcher.AddListener("selectFile", OnSelectFile);
        }


        private void OnButtonClickHandler(Button btn)
        {
            if (btn == backUpBtn)
            {
                currentPath = GetParentPath(currentPath);
                List(currentPath);
            }
            else
            {
                // 重置选中状态
                if (lastSelectedAssetBtn != null)
                {
                    SetAssetBtnSelectable(lastSelectedAssetBtn, false);
                }
                // The previous root button gets its disabled sprite and the clicked one its
                // highlighted sprite, so only one root button looks selected. On the first click
                // there is no previous button to reset.
                SetAssetBtnSelectable(lastSelectedAssetBtn = btn, true);

                string path = (btn == myAssetBtn ? "/" : "{groupPath}:1/");
                List(path);
            }
        }
        //重新调用List
        public void Refresh()
        {
            List(currentPath);
        }
        // 选择了文件或文件夹
        private void OnSelectFile(IMessage msg)
        {
            KodFileBase file = msg.Data as KodFileBase;
            // Only folders are opened; selecting a plain file leaves currentPath unchanged and
            // sends no request.
            if (file.isFolder)
            {
                List(file.path);
            }
        }

        // 获取某文件夹下所有文件和文件夹
        private void List(string path)
        {
            // currentPath and the label are updated before the request, so they show the new path
            // even if the request fails.
            currentPath = path;
            pathText.text = path;
            KodFileService.List(path, (KodListData res, string error) =>
            {

                if (error == null)
                {
                    // 获得文件列表结果
                    MessageDispatcher.SendMessage(this, "", "perviewFiles", res, 0);
                }
                else
                {
                    // 获得文件列表结果失败
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("KodFileSystem","KodExplorer"), path, error), InfoColor.red, 6f);
                    // On failure the error is shown for six seconds and a new login is started; no
                    // "perviewFiles" message is sent.
                    KodExplorerVRController.I.ReLogin();
                }
            });
        }



        // 得到上级文件夹
        private string GetParentPath(string path)
        {
            string parentPath = "";
            // Example: "/a/b/" splits into "", "a", "b", "" (four parts); removing the
            // second-to-last part "b" and joining gives "/a/". "/" splits into two parts and null
            // becomes one part, so both return "", like any path with fewer than three parts.
            List<string> pathList = new List<string>((path ?? "").Split('/'));
            if (pathList.Count >= 3)
            {
                // 从列表中挑出上级目录
                pathList.RemoveAt(pathList.Count - 2);
                parentPath = string.Join("/", pathList) ?? "";
            }
            return parentPath;
        }

        private void SetAssetBtnSelectable(Button button, bool selectable)
        {
            // Uses the button's own SpriteState entries as the selected and unselected looks, so
            // both sprites must be set on each root button.
            button.GetComponent<Image>().sprite = selectable ? button.spriteState.highlightedSprite : button.spriteState.disabledSprite;
        }
    }
}
