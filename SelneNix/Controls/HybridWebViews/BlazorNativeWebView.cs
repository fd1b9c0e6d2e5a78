using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelneNix.Controls.HybridWebViews;

/// <summary>
/// The web view of the Blazor application: it loads the application with the user's token, and turns the page's
/// messages into events. A message is JSON, {"action": name, "parameters": JSON object or string (optional)}:
/// the actions Login, Logout, NativeNotAllowed and LoginFailed raise their events, and any other action is a
/// trigger (OnTriggerActionV2) with its parameters as JSON text.
/// </summary>
public class BlazorNativeWebView : HybridWebView
{
    public event Action? OnLogin;

    public event Action? OnLogout;

    public event Action? OnNativeNotAllowed;

    public event Action? OnLoginFailed;

    public event Action<string, string?>? OnTriggerActionV2;

    /// <summary>
    /// Loads the application's URL with the token as its "token" query parameter.
    /// </summary>
    public void LoadApplication(string applicationUrl, string token)
    {
        Source = new UrlWebViewSource { Url = $"{applicationUrl}{(applicationUrl.Contains('?') ? '&' : '?')}token={Uri.EscapeDataString(token)}" };
    }

    public override void InvokeAction(string data)
    {
        JObject message;
        try
        {
            message = JObject.Parse(data);
        }
        catch (JsonException ex)
        {
            Console.WriteLine($"Bridge message ignored: {ex.Message}");
            return;
        }

        var action = message.GetValue("action", StringComparison.OrdinalIgnoreCase)?.ToString();
        var parameters = message.GetValue("parameters", StringComparison.OrdinalIgnoreCase);
        switch (action)
        {
            case "Login": OnLogin?.Invoke(); break;
            case "Logout": OnLogout?.Invoke(); break;
            case "NativeNotAllowed": OnNativeNotAllowed?.Invoke(); break;
            case "LoginFailed": OnLoginFailed?.Invoke(); break;
            case { Length: > 0 }:
                OnTriggerActionV2?.Invoke(action, parameters?.Type switch
                {
                    null or JTokenType.Null => null,
                    JTokenType.String => (string?)parameters,
                    _ => parameters.ToString(Formatting.None),
                });
                break;
        }
    }
}
