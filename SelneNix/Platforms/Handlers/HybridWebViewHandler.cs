/*
 * Hosts a page in an Android WebView for a MAUI hybrid control and links page script with .NET in
 * both directions. The handler builds and configures the WebView, loads the control's HTML or URL
 * source, and reloads it when the source changes. Scripts the control asks to run are posted to a
 * captured synchronization context. On each page start a helper function is injected that passes
 * strings to the jsBridge object, which forwards them to the control. Some URLs are handed to
 * other apps or dropped, and device permissions go only to the loaded URL's origin.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.Views;
using Android.Webkit;
using PrirerenStd.Configuration;
using SelneNix.Controls.HybridWebViews;
using Java.Interop;
using Java.Lang;
using Microsoft.Maui.Handlers;
using WebView = Android.Webkit.WebView;

namespace SelneNix.Platforms.Handlers;

public class HybridWebViewHandler : ViewHandler<IHybridWebView, WebView>
{
    public static readonly PropertyMapper<IHybridWebView, HybridWebViewHandler> HybridWebViewMapper = new PropertyMapper<IHybridWebView, HybridWebViewHandler>(ViewHandler.ViewMapper);

    /// <summary>
    /// Captures the constructing thread's context for script requests; the field is static, so the
    /// most recently constructed handler sets it for every instance.
    /// </summary>
    public HybridWebViewHandler() : base(HybridWebViewMapper)
    {
        _sync = SynchronizationContext.Current;
    }

    private void VirtualView_SourceChanged(WebViewSource source)
    {
        LoadSource(source, PlatformView);
    }

    protected override WebView CreatePlatformView()
    {
        // Falls back to the current context only when none was captured; an existing value is not
        // replaced here.
        if (_sync is null)
        {
            _sync = SynchronizationContext.Current;
        }

        var webView = new WebView(Context);

        _jsBridgeHandler = new JsBridge(this);
        webView.Settings.JavaScriptEnabled             = true;
        webView.Settings.LoadWithOverviewMode          = true;
        webView.Settings.UseWideViewPort               = true;
        webView.Settings.BuiltInZoomControls           = false;
        webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
        webView.Settings.AllowFileAccess               = true;
        webView.Settings.AllowContentAccess            = true;
        webView.Settings.DomStorageEnabled             = true;
        webView.Settings.SetSupportZoom(false);
        webView.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
        // The lambda reads the control's source at each permission request, so a new URL moves the
        // trusted origin; HTML sources give null and every request is denied.
        webView.SetWebChromeClient(new PrirerenWebChromeClient(() => (VirtualView.Source as UrlWebViewSource)?.Url));
        // The injected text defines BlazorToNativeFunction, which page script calls to send a
        // string to .NET through the bridge.
        webView.SetWebViewClient(new JavascriptWebViewClient($"javascript: {_javascriptFunction}"));
        webView.AddJavascriptInterface(_jsBridgeHandler, "jsBridge");

        return webView;
    }

    protected override void ConnectHandler(WebView platformView)
    {
        base.ConnectHandler(platformView);

        // A source assigned before connection is loaded here, since it would otherwise wait for a
        // change event.
        if (VirtualView.Source is not null)
        {
            LoadSource(VirtualView.Source, PlatformView);
        }

        VirtualView.SourceChanged += VirtualView_SourceChanged;
        VirtualView.RequestEvaluateJavaScript += VirtualView_RequestEvaluateJavaScript;
    }

    private void VirtualView_RequestEvaluateJavaScript(Microsoft.Maui.EvaluateJavaScriptAsyncRequest e)
    {
        // Runs the script on the captured context instead of the raising thread; with no context
        // the request is dropped, and the script's result is never read.
        _sync?.Post(_ => PlatformView.EvaluateJavascript(e.Script, null), null);
    }

    protected override void DisconnectHandler(WebView platformView)
    {
        base.DisconnectHandler(platformView);

        VirtualView.SourceChanged -= VirtualView_SourceChanged;
        VirtualView.RequestEvaluateJavaScript -= VirtualView_RequestEvaluateJavaScript;
        VirtualView.Cleanup();

        _jsBridgeHandler?.Dispose();
        _jsBridgeHandler = null;
    }

    private static void LoadSource(WebViewSource? source, WebView control)
    {
        // Exceptions while starting a load are swallowed, so a failed load never reaches the
        // caller; sources other than HTML or URL do nothing.
        try
        {
            if (source is HtmlWebViewSource html)
            {
                control.LoadDataWithBaseURL(html.BaseUrl, html.Html, null, "charset=UTF-8", null);
            }
            else if (source is UrlWebViewSource url)
            {
                control.Settings.DomStorageEnabled = true;
                control.LoadUrl(url.Url!);
            }
        }
        catch { }
    }

    private const string _javascriptFunction = "function BlazorToNativeFunction(data){jsBridge.invokeAction(data);}";
    private JsBridge? _jsBridgeHandler;
    private static SynchronizationContext? _sync;
}

public class JavascriptWebViewClient : WebViewClient
{
    private readonly string _javascript;

    public JavascriptWebViewClient(string javascript)
    {
        _javascript = javascript;
    }

    public override bool ShouldOverrideUrlLoading(WebView? view, string? url)
    {
        if (url is not null && view?.Context is not null)
        {
            // A URL that starts with the configured prefix carries a Base64Url-encoded address
            // after it, which is decoded and opened by another app instead of the WebView.
            var patternNativeNavigation = ConfigurationProvider.Instance.GetConfiguration<PrirerenStdDatabase.Configuration.SecurityConfiguration>().PatternNativeNavigation;
            if (url.StartsWith(patternNativeNavigation))
            {
                url = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(url.Remove(0, patternNativeNavigation.Length));
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                view.Context.StartActivity(intent);
                return true;
            }

            // Returning true with no other action keeps YouTube links from loading in the view at
            // all.
            if (url.Contains("youtube.com") || url.Contains("youtu.be"))
            {
                return true;
            }

            // Download links go to the system, so another app handles the download rather than the
            // WebView.
            if (url.Contains("download?token="))
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(url));
                view.Context.StartActivity(intent);
                return true;
            }
        }

        return false;
    }

    public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
    {
        base.OnPageStarted(view, url, favicon);
        // Injected again on every page start, because navigating to a new page discards script
        // defined by the previous one.
        view?.EvaluateJavascript(_javascript, null);
    }

    public override void OnReceivedSslError(WebView? view, SslErrorHandler? handler, SslError? error)
    {
        // A certificate error ends the load, on a local network address as anywhere else.
        if (error is not null && error.Url is not null && (error.Url.StartsWith("https://192.168.") || error.Url.StartsWith("https://10.0.")))
        {
            handler?.Cancel();
        }
        else
        {
            base.OnReceivedSslError(view, handler, error);
        }
    }
}

public class PrirerenWebChromeClient : WebChromeClient
{
    private readonly Func<string?> _sourceUrl;

    /// <param name="sourceUrl">The URL the web view was given to load: only its origin gets the device rights it asks for.</param>
    public PrirerenWebChromeClient(Func<string?> sourceUrl) => _sourceUrl = sourceUrl;

    public override void OnPermissionRequest(PermissionRequest? request)
    {
        if (request != null)
        {
            if (System.Uri.TryCreate(_sourceUrl(), UriKind.Absolute, out var source) && request.Origin is { } origin
                && origin.Scheme == source.Scheme && origin.Host == source.Host && (origin.Port == -1 ? source.IsDefaultPort : origin.Port == source.Port))
            {
                request.Grant(request.GetResources());
            }
            else
            {
                request.Deny();
            }
        }
    }
}

/// <summary>
/// Object page script reaches as jsBridge; the weak reference lets the handler be collected while
/// the WebView still holds the bridge, and calls after that are ignored.
/// </summary>
public class JsBridge : Java.Lang.Object
{
    private readonly System.WeakReference<HybridWebViewHandler> _hybridWebViewHandler;

    internal JsBridge(HybridWebViewHandler hybridWebViewHandler) => _hybridWebViewHandler = new System.WeakReference<HybridWebViewHandler>(hybridWebViewHandler);

    [JavascriptInterface]
    [Export("invokeAction")]
    public void InvokeAction(string data)
    {
        if (_hybridWebViewHandler.TryGetTarget(out var hybridWebViewHandler))
        {
            hybridWebViewHandler.VirtualView.InvokeAction(data);
        }
    }
}
