// Stand-in for Vuplex 3D WebView (Vuplex.WebView): the global settings and a canvas web view whose page keeps
// its scroll position (nothing is rendered).
using UnityEngine;

namespace Vuplex.WebView
{
    public static partial class Web
    {
        static Web() { Engine.AddResetHook(() => { UserAgentMobile = false; IgnoreCertificateErrors = true; }); }
        public static bool UserAgentMobile { get; private set; }
        public static bool IgnoreCertificateErrors { get; private set; } = true;
        public static void SetUserAgent(bool mobile) => UserAgentMobile = mobile;
        public static void SetIgnoreCertificateErrors(bool ignore) => IgnoreCertificateErrors = ignore;
    }

    public partial interface IWebView
    {
        Vector2 ScrollPosition { get; }
        void Scroll(Vector2 scrollDelta);
    }

    public partial class CanvasWebViewPrefab : MonoBehaviour
    {
        sealed class View : IWebView
        {
            public Vector2 ScrollPosition { get; private set; }
            public void Scroll(Vector2 scrollDelta) => ScrollPosition += scrollDelta;
        }
        public IWebView WebView { get; } = new View();
    }
}
