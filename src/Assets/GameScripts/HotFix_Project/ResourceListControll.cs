/*
 * Pages a list of files received by message across a fixed set of preview slots found under the
 * first extra-data target. A "perviewFiles" message supplies the list, resets to page 0 and
 * computes the page count. The previous and next buttons step currentPage and redraw through
 * ShowPage, which clears every slot before filling the ones the page needs. A "selectFile" message
 * clears the Selected flag of the previously selected preview, so only the latest one stays
 * marked.
 */
using MELTAVIA.KodFileSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class ResourceListControll : HFGenerateBase
    {


        public Text pageNumTxt;
        public Button pervPageBtn;
        public Button nextPageBtn;

        /// <summary>
        /// Number of pages, rounded up; it is 0 for an empty list, which the label still shows as
        /// "1/1" through Math.Max.
        /// </summary>
        int pageCount;
        int currentPage;
        KodListData perviewFilesData;
        public GameObject fildParent;
        KodFilePerview[] filesPerview;
        KodFilePerview lastSelectedPerview;
        public override void Init()
        {
            filesPerview = BaseMono.ExtralDatas[0].Target.GetComponentsInChildren<KodFilePerview>();
            com.ootii.Messages.MessageDispatcher.AddListener("perviewFiles", OnPerviewFiles);
            com.ootii.Messages.MessageDispatcher.AddListener("selectFile", OnSelectFile);
            pervPageBtn = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            pervPageBtn.onClick.AddListener(()=>OnButtonClicked(pervPageBtn));
            pageNumTxt = BaseMono.ExtralDatas[2].Target.GetComponent<Text>();
            nextPageBtn = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            nextPageBtn.onClick.AddListener(()=>OnButtonClicked(nextPageBtn));
            // Runs last because it writes to pageNumTxt and both buttons, which must already be
            // bound.
            ResetPerview();
        }

        void OnButtonClicked(Button btn)
        {
            // There is no clamp here; the page stays in range because ShowPage hides the next
            // button on the last page and the previous button on the first.
            currentPage += btn == nextPageBtn? 1:-1;
            ShowPage(currentPage);
        }

        void ShowPage(int pageIndex)
        {
            if (perviewFilesData == null)
                return;
            var allFiles = perviewFilesData.AllFiles;
            // Example with 25 files and 10 slots on page index 2: overFiles is 5 and startIndex is
            // 20, so 5 slots show files 20 to 24 and the rest stay reset.
            int overFiles = allFiles.Length - filesPerview.Length * pageIndex;
            int showFilesCount = overFiles < filesPerview.Length ? overFiles : filesPerview.Length;
            int startIndex = pageIndex * filesPerview.Length;
            ResetPerview();
            for (int i = 0; i < showFilesCount; i++)
            {
                filesPerview[i].Show(allFiles[i+ startIndex]);
            }
            pageNumTxt.text = (currentPage + 1).ToString() +"/"+System.Math.Max(pageCount, 1).ToString();
            // With fewer than two pages, both buttons stay hidden by ResetPerview.
            if (pageCount >= 2)
            {
                nextPageBtn.gameObject.SetActive(currentPage != pageCount - 1);
                pervPageBtn.gameObject.SetActive(currentPage != 0);
            }
        }

        void ResetPerview()
        {
            pageNumTxt.text = "";
            lastSelectedPerview = null;
            nextPageBtn.gameObject.SetActive(false);
            pervPageBtn.gameObject.SetActive(false);
            for (int i = 0; i < filesPerview.Length; i++)
            {
                filesPerview[i].Reset();
            }
            Resources.UnloadUnusedAssets();
        }

        void OnPerviewFiles(com.ootii.Messages.IMessage msg)
        {
            perviewFilesData = msg.Data as KodListData;
            if (perviewFilesData != null)
            {
                currentPage = 0;
                pageCount = perviewFilesData.AllFiles.Length / filesPerview.Length;

                // Rounds up for a partial last page: 25 files over 10 slots gives 2, then 3.
                pageCount = perviewFilesData.AllFiles.Length % filesPerview.Length == 0 ? pageCount : ++pageCount;
                ShowPage(currentPage);
            }
            else
            {
                // Message data that is not a KodListData clears the slots and leaves
                // perviewFilesData null, so ShowPage returns early until a new list arrives.
                ResetPerview();
            }
        }

        void OnSelectFile(com.ootii.Messages.IMessage msg)
        {
            var selectedPerview =msg.Sender as KodFilePerview;
            if (lastSelectedPerview != null)
            {
                lastSelectedPerview.Selected = false;
            }
            // ResetPerview also clears this, so a selection never carries over to another page.
            lastSelectedPerview = selectedPerview;
        }
    }
}
