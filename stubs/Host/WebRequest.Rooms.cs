// Stand-in for the app's web helper MELTAVIA.Net.WebRequest, cancellable text requests (with progress and timeout
// arguments): Cancel stops the request and its callback hears the error "cancel".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELTAVIA.Net
{
    public partial class WebRequest
    {
        public static WebRequest GetTxt(string url, Dictionary<string, object> form, Action<WebResponse> callback, Action<WebResponse> onError, Action<WebResponse> progress, int timeout = 0)
        {
            var handle = new WebRequest();
            bool done = false;
            Action<WebResponse> once = r => { if (done) return; done = true; callback?.Invoke(r); };
            GetTxt(url, form, once, onError);
            handle.cancel = () => once(new WebResponse { Error = "cancel" });
            return handle;
        }
    }
}
