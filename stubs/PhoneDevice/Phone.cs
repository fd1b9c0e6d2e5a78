// Stand-in of the phone's part in hosting the MAUI app, which plain net10.0 has no platform for: its main thread and
// dispatcher (whichever thread asks: what is dispatched runs at once), the answers to permission requests (the user's
// choice, Granted unless set), its vibrator, its screen (the window the app's pages and popups are shown in) and the
// platform views of the app's own handlers (the web view). MAUI keeps the matching seams internal to its platform
// code, so they are reached by reflection; the permission checks, which have no seam, are patched with Harmony.
// The phone's preferences keep the app's configuration between starts. Tap and Until play the user.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using HarmonyLib;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using PrirerenStd.Configuration;
using IHybridWebView = SelneNix.Controls.HybridWebViews.IHybridWebView;

namespace PhoneDevice;

public sealed class Phone : IDispatcherProvider, IDispatcher, IVibration, IConfigurationHandler
{
    private static Phone? _current;

    private Phone()
    {
    }

    /// <summary>
    /// The answer to each permission request, by permission name (Camera, ...); Granted when not set.
    /// </summary>
    public Dictionary<string, PermissionStatus> PermissionAnswers { get; } = [];

    /// <summary>
    /// The permissions the app requested from the user, in order.
    /// </summary>
    public List<string> PermissionRequests { get; } = [];

    public List<TimeSpan> Vibrations { get; } = [];

    /// <summary>
    /// The popups shown, in order.
    /// </summary>
    public List<Popup> Popups { get; } = [];

    /// <summary>
    /// The app's stored configurations, by name, as JSON.
    /// </summary>
    private Dictionary<string, string> Preferences { get; } = [];

    private Window? Window { get; set; }

    public bool IsDispatchRequired => false;

    public bool IsSupported => true;

    /// <summary>
    /// Makes this phone the host of MAUI's device seams, with the device and its id.
    /// </summary>
    public static Phone Install(string uuid)
    {
        new PhoneDeviceInfo().Install(uuid);
        if (_current == null)
        {
            var harmony = new Harmony(nameof(PhoneDevice));
            var permission = typeof(Permissions.BasePlatformPermission);
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)), new HarmonyMethod(typeof(Phone), nameof(CheckStatus)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePermission.RequestAsync)), new HarmonyMethod(typeof(Phone), nameof(Request)));
            harmony.Patch(permission.GetMethod(nameof(Permissions.BasePermission.ShouldShowRationale)), new HarmonyMethod(typeof(Phone), nameof(ShouldShowRationale)));
            PopupExtensions.Shown += popup => _current!.Popups.Add(popup);
        }

        _current = new Phone();
        ConfigurationProvider.Instance.Initialize(_current, nameof(Preferences));
        DispatcherProvider.SetCurrent(_current);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(action => action())]);
        typeof(Vibration).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [_current]);
        return _current;
    }

    /// <summary>
    /// Opens the app's window on the screen, as the phone does when the app starts: the app gets the platform's
    /// context (its services, animations), its window is created, and its pages get loaded.
    /// </summary>
    public Window Start(MauiApp app)
    {
        var application = (Application)app.Services.GetRequiredService<IApplication>();
        var context = new MauiContext(app.Services);
        var screen = new ScreenHandler();
        screen.SetMauiContext(context);
        screen.SetVirtualView(application);
        application.DescendantAdded += (_, e) => ShowPlatformView(e.Element, context);
        Window = (Window)((IApplication)application).CreateWindow(null);
        foreach (var element in Window.GetVisualTreeDescendants().OfType<Element>())
        {
            ShowPlatformView(element, context);
        }

        return Window;
    }

    /// <summary>
    /// Closes the app: its window goes, and what it keeps in memory is read again from the preferences next start.
    /// </summary>
    public void Stop()
    {
        if (Window?.Parent is Application application)
        {
            ((IApplication)application).CloseWindow(Window);
        }

        Window = null;
        ConfigurationProvider.Instance.Initialize(this, nameof(Preferences));
    }

    /// <summary>
    /// The user taps the visible button that shows the text, within a page, view or popup.
    /// </summary>
    public static void Tap(IVisualTreeElement within, string text)
    {
        ((IButton)within.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == text && b.IsVisible)).Clicked();
    }

    /// <summary>
    /// Waits for what the screen should come to show; false when it does not within the timeout.
    /// </summary>
    public static async Task<bool> Until(Func<bool> condition, int timeoutMilliseconds = 10000)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            if (waited >= timeoutMilliseconds)
            {
                return false;
            }

            await Task.Delay(20);
        }

        return true;
    }

    /// <summary>
    /// Waits until the element has stopped moving: its rotation unchanged for 100 ms.
    /// </summary>
    public static Task<bool> UntilStill(VisualElement element, int timeoutMilliseconds = 10000)
    {
        double rotation = double.NaN;
        var still = 0;
        return Until(() =>
        {
            still = element.Rotation == rotation ? still + 1 : 0;
            rotation = element.Rotation;
            return still >= 5;
        }, timeoutMilliseconds);
    }

    public string? Load(string filepath, string configurationName, string? defaultJsonString)
    {
        return Preferences.GetValueOrDefault(configurationName, defaultJsonString!);
    }

    public void Save(string filepath, string configurationName, string jsonString)
    {
        Preferences[configurationName] = jsonString;
    }

    public IDispatcher? GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No dispatcher timer on this phone");

    public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

    public void Vibrate(TimeSpan duration) => Vibrations.Add(duration);

    public void Cancel()
    {
    }

    private static void ShowPlatformView(Element element, IMauiContext context)
    {
        if (element is IHybridWebView view && view.Handler == null)
        {
            view.ToHandler(context);
        }
    }

    private static bool CheckStatus(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(_current!.PermissionAnswers.GetValueOrDefault(__instance.GetType().Name, PermissionStatus.Granted));
        return false;
    }

    private static bool Request(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
    {
        _current!.PermissionRequests.Add(__instance.GetType().Name);
        return CheckStatus(__instance, ref __result);
    }

    private static bool ShouldShowRationale(ref bool __result)
    {
        __result = false;
        return false;
    }

    /// <summary>
    /// The phone's side of the app: it holds the platform's context.
    /// </summary>
    private sealed class ScreenHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement>())
    {
        protected override object CreatePlatformElement() => new();
    }
}
