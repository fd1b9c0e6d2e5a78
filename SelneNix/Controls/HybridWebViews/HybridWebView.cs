namespace SelneNix.Controls.HybridWebViews;

/// <summary>
/// A web view whose page talks to the app: setting Source loads it, scripts are handed to the platform web view,
/// and the page's messages arrive through <see cref="InvokeAction"/>.
/// </summary>
public abstract class HybridWebView : View, IHybridWebView
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(HybridWebView),
        propertyChanged: (view, _, source) => ((HybridWebView)view).Load(source as WebViewSource));

    public event Action<WebViewSource>? SourceChanged;

    public event Action<Microsoft.Maui.EvaluateJavaScriptAsyncRequest>? RequestEvaluateJavaScript;

    public WebViewSource? Source
    {
        get => (WebViewSource?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// Loads the source again.
    /// </summary>
    public void Refresh() => Load(Source);

    /// <summary>
    /// Runs a script in the page; as on the phone, its result is not awaited.
    /// </summary>
    public void EvaluateJavaScript(string script) => RequestEvaluateJavaScript?.Invoke(new Microsoft.Maui.EvaluateJavaScriptAsyncRequest(script));

    /// <summary>
    /// Drops the handler's script subscription; it unsubscribes from SourceChanged itself.
    /// </summary>
    public void Cleanup() => RequestEvaluateJavaScript = null;

    public abstract void InvokeAction(string data);

    private void Load(WebViewSource? source)
    {
        if (source != null)
        {
            SourceChanged?.Invoke(source);
        }
    }
}
