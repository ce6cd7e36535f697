/*
 * Keeps one PDFDocument per requesting GameObject name and answers dispatcher requests with
 * rendered page textures or page counts. Each result is sent back with the requesting object as
 * the sender. PDF_Init opens the document from the path in msg.Data and renders page 0 at once.
 * The other requests look up the same entry by name, so PDF_Init must come first. On destroy,
 * every cached renderer and document is disposed.
 */
using System.Collections.Generic;
using com.ootii.Messages;
using HotFix_Project;
using Paroxe.PdfRenderer;
using UnityEngine;

namespace HotFix_Project
{
    class VRSDKPDFPlayerController : HFGenerateBase
    {
        //保存PDF 文件放到内存里，切换页码的时候直接读取
        private Dictionary<string, PDFDocument> allPDFDocumen = new Dictionary<string, PDFDocument>();


        public override void Start()
        {
            MessageDispatcher.AddListener(PDFPlugingOrder.PDF_Init.ToString(), InitPDFRendererPlayer);
            
            MessageDispatcher.AddListener(PDFPlugingOrder.PDF_GetTexture.ToString(), OnGetPDFTexture);
            MessageDispatcher.AddListener(PDFPlugingOrder.PDF_GetPageCount.ToString(), OnGetPDFPageCount);            
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener(PDFPlugingOrder.PDF_Init.ToString(), InitPDFRendererPlayer);
            MessageDispatcher.RemoveListener(PDFPlugingOrder.PDF_GetTexture.ToString(), OnGetPDFTexture);
            MessageDispatcher.RemoveListener(PDFPlugingOrder.PDF_GetPageCount.ToString(), OnGetPDFPageCount);
            ClearPDFCache();
        }

        void InitPDFRendererPlayer(IMessage msg)
        {
            GameObject target = msg.Sender as GameObject;
            PDFDocument pdfmodel = new PDFDocument(msg.Data.ToString());
            // Entries are keyed by GameObject name, so a second object with the same name replaces
            // the first object's document.
            allPDFDocumen[target.name] = pdfmodel;
            OnGetPDFTexture(target, 0);
        }

        void OnGetPDFPageCount(IMessage msg)
        {
            GameObject pdfObj = msg.Sender as GameObject;
            string name = pdfObj.name;
            int pagecount = 0;
            // A name that has no PDF_Init entry throws KeyNotFoundException from the indexer.
            PDFDocument PDFDocumen = allPDFDocumen[name];
            if (PDFDocumen != null && PDFDocumen.IsValid)
            {
                pagecount = PDFDocumen.GetPageCount();
            }
            MessageDispatcher.SendMessage(pdfObj, PDFPlugingOrder.PDF_GetPageCountResult.ToString(), pagecount);
        }

        void OnGetPDFTexture(IMessage msg)
        {
            GameObject pdfObj = msg.Sender as GameObject;
            string name = pdfObj.name;
            PDFDocument PDFDocumen = allPDFDocumen[name];
            int pdfpage = int.Parse(msg.Data.ToString());
            OnGetPDFTexture(pdfObj, pdfpage);
        }

        public void OnGetPDFTexture(GameObject pdfObj, int pdfpage)
        {
            Texture2D pdfTexture = null;
            PDFPage page = null;
            PDFRenderer pdfRenderer = null;
            string name = pdfObj.name;
            PDFDocument PDFDocumen = allPDFDocumen[name];
            if (PDFDocumen != null && PDFDocumen.IsValid)
            {
                int pagecount = PDFDocumen.GetPageCount();
                // Clamps the page into range. With 10 pages, page 15 becomes 9 and page -2 becomes
                // 0.
                pdfpage = Mathf.Clamp(pdfpage, 0, pagecount - 1);
                Resources.UnloadUnusedAssets();
                pdfRenderer = PDFDocumen.Renderer;
                page = PDFDocumen.GetPage(pdfpage % pagecount);
                pdfTexture = pdfRenderer.RenderPageToTexture(page);
                pdfTexture.filterMode = FilterMode.Bilinear;
                pdfTexture.anisoLevel = 8;
            }
            // Sends a null texture when the document is missing or invalid.
            MessageDispatcher.SendMessage(pdfObj, PDFPlugingOrder.PDF_GetTextureResult.ToString(), pdfTexture);
            pdfTexture = null;
        }

        void ClearPDFCache()
        {
            if (allPDFDocumen.Count > 0)
            {
                foreach (var item in allPDFDocumen)
                {
                    // The renderer is disposed before the document that owns it.
                    item.Value.Renderer.Dispose();
                    item.Value.Dispose();
                }
            }
            allPDFDocumen.Clear();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
}
