/*
 * WebView client for the hybrid renderer. After each page load it runs a fixed script, and it
 * fetches pages whose URL contains either of two path fragments through RestService instead of the
 * WebView's own loader. A failed fetch is replaced with a small page that only holds a link to
 * reload the same URL.
 */
using System.IO;
using System.Text;

using Android.Webkit;

using AlsaNix.Services.Comms;

using Xamarin.Forms.Platform.Android;

namespace AlsaNix.Droid.CustomRenderers
{
    public class JavascriptWebViewClient : FormsWebViewClient
    {
        string _javascript;
        RestService _httpService;

        public JavascriptWebViewClient(HybridWebViewRenderer renderer, string javascript, RestService httpService) : base(renderer)
        {
            this._javascript = javascript;
            this._httpService = httpService;
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // Runs after every finished page load, so the script is injected again on each
            // navigation.
            view.EvaluateJavascript(_javascript, null);
        }

        public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            string orig = request.Url.ToString();

            if (orig.Contains("Payment/Realex.aspx") || orig.Contains("AppSignIn"))
            {
                // The request is blocked on synchronously, since this method must return a
                // response directly; WebView calls it on a thread other than the UI thread.
                var response = _httpService.GetRawAsync<Stream>(request.Url.ToString()).Result;
                // The returned tuple carries a status and, in Item2, the response body stream.
                if (response.Result == ResultStatus.Ok)
                {
                    
                    return new WebResourceResponse("text/html", "utf-8", response.Item2);
                }
                else
                {
                    // Could not get web page so provide a refresh link
                    string msg = "<a href=\"" + request.Url.ToString() + "\">REFRESH</a>";
                    var stream = new MemoryStream(Encoding.ASCII.GetBytes(msg));
                    return new WebResourceResponse("text/html", "utf-8", stream);
                }
            }
            // Every other URL is loaded by the WebView as usual.
            return base.ShouldInterceptRequest(view, request);
        }

    }
}
