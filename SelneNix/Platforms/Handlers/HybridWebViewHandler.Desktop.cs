// Stands in, on plain net10.0, for the Android-only Platforms/Handlers/HybridWebViewHandler.cs (the Android WebView
// with its JavaScript bridge): the platform view is a HeadlessWebView that keeps what it was told to load and run, and
// whose page's messages (the bridge's BlazorToNativeFunction) go to the virtual view, as the Android bridge does.
using Microsoft.Maui.Handlers;
using SelneNix.Controls.HybridWebViews;
using IHybridWebView = SelneNix.Controls.HybridWebViews.IHybridWebView;

namespace SelneNix.Platforms.Handlers;

public class HybridWebViewHandler : ViewHandler<IHybridWebView, HeadlessWebView>
{
    public HybridWebViewHandler() : base(ViewHandler.ViewMapper)
    {
    }

    protected override HeadlessWebView CreatePlatformView() => new();

    protected override void ConnectHandler(HeadlessWebView platformView)
    {
        base.ConnectHandler(platformView);
        if (VirtualView.Source is not null)
        {
            LoadSource(VirtualView.Source);
        }

        VirtualView.SourceChanged += LoadSource;
        VirtualView.RequestEvaluateJavaScript += EvaluateJavaScript;
        platformView.MessagePosted += VirtualView.InvokeAction;
    }

    protected override void DisconnectHandler(HeadlessWebView platformView)
    {
        base.DisconnectHandler(platformView);
        VirtualView.SourceChanged -= LoadSource;
        platformView.MessagePosted -= VirtualView.InvokeAction;
        VirtualView.Cleanup();
    }

    private void LoadSource(WebViewSource source)
    {
        if (source is UrlWebViewSource { Url: not null } url)
        {
            PlatformView.LoadedUrls.Add(url.Url);
        }
        else if (source is HtmlWebViewSource html)
        {
            PlatformView.LoadedUrls.Add(html.BaseUrl ?? "about:blank");
        }
    }

    private void EvaluateJavaScript(Microsoft.Maui.EvaluateJavaScriptAsyncRequest request) => PlatformView.Scripts.Add(request.Script);
}

/// <summary>
/// The web view of a phone without a screen: the URLs it loaded, in order, the scripts it ran, and the page's side
/// of the bridge.
/// </summary>
public class HeadlessWebView
{
    public List<string> LoadedUrls { get; } = [];

    public List<string> Scripts { get; } = [];

    public string? Url => LoadedUrls.LastOrDefault();

    internal event Action<string>? MessagePosted;

    /// <summary>
    /// The page's JavaScript calling BlazorToNativeFunction(data).
    /// </summary>
    public void PostMessage(string data) => MessagePosted?.Invoke(data);
}
