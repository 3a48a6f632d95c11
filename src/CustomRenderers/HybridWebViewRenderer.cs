/*
 * Android renderer that connects a HybridWebView page to native code: when an element is attached
 * it sets a client holding the bridge script, registers a JSBridge as the "Xamarin" JavaScript
 * interface and loads the element's Uri, and on detach or disposal it cleans up the element.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Webkit;
using AlsaNix.Mvvm.UserControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(AlsaNix.Droid.CustomRenderers.HybridWebViewRenderer))]

namespace AlsaNix.Droid.CustomRenderers
{
	public class HybridWebViewRenderer : WebViewRenderer
	{
		/// <summary>
		/// Defines Native(action, data), which sends objects to Xamarin.call as JSON and other
		/// values as they are, then calls window.NativeFuncsReady if the page defined it.
		/// </summary>
		const string JavascriptFunction = "function Native(action, data){ Xamarin.call(action,  (typeof data == \"object\") ? JSON.stringify(data) : data);} if (typeof(window.NativeFuncsReady) !== 'undefined') {    window.NativeFuncsReady();  } ";
		Context _context;

		public HybridWebViewRenderer(Context context) : base(context)
		{
			_context = context;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null)
			{
				// The old element's "Xamarin" interface is removed before that element is cleaned
				// up.
				Control.RemoveJavascriptInterface("Xamarin");
				((HybridWebView)e.OldElement).Cleanup();
			}

			if (e.NewElement != null)
			{
				var hybridWebView = (HybridWebView)Element;

				// The script is passed as a "javascript:" URL together with the element's
				// HttpService.
				Control.SetWebViewClient(new JavascriptWebViewClient(this, $"javascript: {JavascriptFunction}", hybridWebView.HttpService));
				Control.AddJavascriptInterface(new JSBridge(this), "Xamarin");
				// A null Uri loads an empty string.
				Control.LoadUrl(hybridWebView.Uri ?? "");
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Element may already be null here, so Cleanup is skipped then.
			if (disposing)
			{
				((HybridWebView)Element)?.Cleanup();
			}

			base.Dispose(disposing);
		}
	}
}
