namespace SelneNix.Controls.HybridWebViews;

/// <summary>
/// What a platform web view handler drives: the source it loads, the scripts it runs, and the messages the page's
/// JavaScript sends back through the bridge (BlazorToNativeFunction(data)).
/// </summary>
public interface IHybridWebView : IView
{
    WebViewSource? Source { get; }

    event Action<WebViewSource> SourceChanged;

    event Action<Microsoft.Maui.EvaluateJavaScriptAsyncRequest> RequestEvaluateJavaScript;

    /// <summary>
    /// Called when the handler lets the view go.
    /// </summary>
    void Cleanup();

    /// <summary>
    /// A message from the page's JavaScript.
    /// </summary>
    void InvokeAction(string data);
}
