/*
 * Object exposed to page JavaScript through a JavascriptInterface. Its "call" method passes a
 * function name and a data string to the HybridWebView element of the renderer that created it.
 */
using Android.Webkit;
using System;

using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AlsaNix.Mvvm.UserControls;

namespace AlsaNix.Droid.CustomRenderers
{
    public class JSBridge : Java.Lang.Object
    {
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            // The reference is weak, so the bridge held by the WebView does not keep the renderer
            // alive.
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("call")]
        public void Call(string function, string data)
        {
            HybridWebViewRenderer hybridRenderer;

            // If the renderer has already been collected, the call is dropped without any error
            // reaching JavaScript.
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                
                ((HybridWebView)hybridRenderer.Element).InvokeAction(function, data);
            }
        }

    }
}
