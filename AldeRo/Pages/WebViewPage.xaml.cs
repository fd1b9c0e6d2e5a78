/*
 * Hosts a Blazor web view for the signed-in application and reacts to the events it raises.
 * NavigateAsync reads the stored URL and token, loads the application, and refreshes it once if no
 * login event arrives within two seconds. Logout, not-allowed and login-failed events all log out
 * the service and pop this page. Trigger actions either push a Bluetooth provisioning page, which
 * is popped again when it finishes, or open the store listing. All navigation goes through
 * InvokeSafe so it runs on the main thread.
 */
using PrirerenStd.Configuration;
using SelneNix.Controls.HybridWebViews;
using MauiEspProvisioning.Pages;
using Microsoft.Maui;
using System;
using SelneNix.Configuration;
using BelvoZo.Native;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using SelneNix.Services;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Launcher = Microsoft.Maui.ApplicationModel.Launcher;

namespace AldeRo.Pages;
public partial class WebViewPage : ContentPage
{
    /// <summary>
    /// This holds the pushed provisioning page until its ProvisioningFinished handler clears it.
    /// </summary>
    private EspProvisioningPage? _provisioningPage;
    /// <summary>
    /// OnLogin sets this flag, and NavigateAsync checks it two seconds after loading.
    /// </summary>
    private bool _isLogged = false;

    public WebViewPage()
	{
        InitializeComponent();

        BlazorNativeWebView.OnLogin += BlazorNativeWebView_OnLogin;
		BlazorNativeWebView.OnTriggerActionV2 += BlazorNativeWebView_OnTriggerAction;
        BlazorNativeWebView.OnLogout += BlazorNativeWebView_OnLogout;
        // Not-allowed and login-failed are handled exactly like a logout: the service is logged
        // out and the page is popped.
        BlazorNativeWebView.OnNativeNotAllowed += BlazorNativeWebView_OnLogout;
        BlazorNativeWebView.OnLoginFailed += BlazorNativeWebView_OnLogout;
    }

    /// <summary>
    /// Returning true consumes the hardware back button, so the page is left through the logout
    /// handlers or NavigateAsync instead.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    private async void BlazorNativeWebView_OnLogout()
    {
        BlazorApplicationService.Instance.Logout();
        await InvokeSafe(async () =>
        {
            await Navigation.PopAsync(true);
        });
        
    }

    private async void BlazorNativeWebView_OnTriggerAction(string action, string? bluetoothProvisioningParametersJson)
    {
        if (action == "PairingBle")
        {
            var parameters = BluetoothProvisioningParameters.FromJsonString(bluetoothProvisioningParametersJson);
            // If the JSON gives no parameters or no gateway serial number, the action is ignored
            // and nothing is pushed.
            if (parameters?.GatewaySerialNumber == null)
            {
                return;
            }
            _provisioningPage = new EspProvisioningPage(parameters.GatewaySerialNumber, parameters.IsInternetCheckNeeded);
            _provisioningPage.ProvisioningFinished += _provisioningPage_ProvisioningFinished;

            await InvokeSafe(async () =>
            {
                await Navigation.PushAsync(_provisioningPage);
            });
        }
        else if (action == "RateApp")
        {
            try
            {
                var appPackageName = AppInfo.Current.PackageName;
                // This builds a market URI from the package name. Any exception is caught and
                // dropped, so a failed launch leaves the page unchanged.
                await Launcher.OpenAsync($"market://details?id={appPackageName}");
            }
            catch (Exception ex)
            {
            }
        }
    }

    private async void _provisioningPage_ProvisioningFinished(bool success)
    {
        // The page is popped whatever the success value is.
        _provisioningPage = null;
        await InvokeSafe(async () =>
        {
            await Navigation.PopAsync();
        });
    }

    private void BlazorNativeWebView_OnLogin()
    {
        _isLogged = true;
    }

    public async Task NavigateAsync()
    {
        var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();

        // If either the URL or the token is missing, the page pops itself instead of loading.
        if (userInfo.ApplicationUrl == null
            || userInfo.Token == null)
        {
            await InvokeSafe(async () =>
            {
                await Navigation.PopAsync(true);
            });
            return;
        }

        // The load below goes ahead whatever this request returns.
        if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.Camera>();
        }

        BlazorNativeWebView.LoadApplication(userInfo.ApplicationUrl, userInfo.Token);
        // If OnLogin has not fired within 2000 ms, the web view is refreshed once. A later login
        // still sets the flag but triggers nothing more.
        await Task.Delay(2000);
        if (!_isLogged)
        {
            BlazorNativeWebView.Refresh();
        }
    }

    /// <summary>
    /// The action is marshalled onto the main thread, whichever thread raised the web-view or
    /// provisioning event.
    /// </summary>
    private async Task InvokeSafe(Func<Task> action)
    {
        await MainThread.InvokeOnMainThreadAsync(action);
    }
}
