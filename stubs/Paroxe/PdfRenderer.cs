// Stand-in for Paroxe PDF Renderer (Paroxe.PdfRenderer): a document reads its real page count and page sizes with
// PdfPig; a rendered page is a blank texture of the page's size in points (nothing is drawn).
using System;
using System.Linq;
using UnityEngine;
using UglyToad.PdfPig;

namespace Paroxe.PdfRenderer
{
    public partial class PDFDocument : IDisposable
    {
        readonly Vector2[] pages;
        PDFRenderer renderer;

        public PDFDocument(string filePath)
        {
            try
            {
                using (var doc = PdfDocument.Open(filePath))
                    pages = Enumerable.Range(1, doc.NumberOfPages).Select(i => doc.GetPage(i)).Select(p => new Vector2((float)p.Width, (float)p.Height)).ToArray();
            }
            catch (Exception e) { Debug.LogWarning("PDFDocument " + filePath + ": " + e.Message); }
        }

        public bool IsValid => pages != null;
        public int GetPageCount() => pages?.Length ?? 0;
        public PDFPage GetPage(int pageIndex) => new PDFPage(pages[pageIndex]);
        public PDFRenderer Renderer => renderer ??= new PDFRenderer();
        public void Dispose() { }
    }

    public partial class PDFPage : IDisposable
    {
        internal readonly Vector2 size;
        internal PDFPage(Vector2 size) { this.size = size; }
        public void Dispose() { }
    }

    public partial class PDFRenderer : IDisposable
    {
        public Texture2D RenderPageToTexture(PDFPage page) =>
            new Texture2D(Mathf.RoundToInt(page.size.x), Mathf.RoundToInt(page.size.y), TextureFormat.RGBA32, false);
        public void Dispose() { }
    }
}
