/*
 * Hosts the sign-in flow in a scroll view by swapping three reused content views: login, register
 * and forgot password. When the page loads, it checks or requests camera permission and only then
 * initialises the login view. Navigation requests from the login and register views are forwarded
 * through the page's own NavigationRequested event.
 */
using SelneNix.Controls.Popup;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using AldeRo.ContentViews;
using System;
using System.Threading.Tasks;

namespace AldeRo.Pages;

public partial class PublicPage : ContentPage
{
    /// <summary>
    /// Each view is built once in the constructor, and the same instance is put back into the
    /// scroll view on every switch.
    /// </summary>
    private readonly LoginView _loginView;
    private readonly RegisterView _registerView;
    private readonly ForgotPasswordView _forgotPasswordView;

    public event Action NavigationRequested;

    public PublicPage()
	{
		InitializeComponent();

        // OnLoaded runs the permission check before calling Init on the login view.
        Loaded += OnLoaded;

        _loginView = new LoginView();
        _registerView = new RegisterView();
        _forgotPasswordView = new ForgotPasswordView();
        _loginView.RegisterButtonClicked += RegisterButtonClicked;
        _loginView.ForgotPasswordButtonClicked += ForgotPasswordButtonClicked;
        _loginView.NavigationRequested += OnNavigationRequested;

        _registerView.BackButtonClicked += BackButtonClicked;
        _registerView.NavigationRequested += OnNavigationRequested;

        // The forgot-password view is wired only for going back, so it never raises the page's
        // NavigationRequested.
        _forgotPasswordView.BackButtonClicked += BackButtonClicked;

        ContentScrollView.Content = _loginView;

    }

    /// <summary>
    /// Init waits for CheckPermissions to finish and runs whether or not permission was granted.
    /// </summary>
    private async void OnLoaded(object? sender, EventArgs e)
    {
        await CheckPermissions();
        _loginView.Init();
    }

    private async Task CheckPermissions()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status == PermissionStatus.Granted)
        {
            return;
        }
        // A Denied status on iOS shows the failure message without asking again. On other
        // platforms, Denied falls through to a new request.
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            await this.ShowPopupMessageAsync("Fail to get camera permission", false);
            return;
        }

        Permissions.ShouldShowRationale<Permissions.Camera>();

        // This request is reached for any status that is neither Granted nor Denied-on-iOS, and
        // its result decides whether the failure popup appears.
        status = await Permissions.RequestAsync<Permissions.Camera>();
        if (status != PermissionStatus.Granted)
        {
            await this.ShowPopupMessageAsync("Fail to get camera permission", false);
            return;
        }
    }

    private void OnNavigationRequested()
    {
        NavigationRequested?.Invoke();
    }

    private void RegisterButtonClicked()
    {
        ContentScrollView.Content = _registerView;
    }

    private void ForgotPasswordButtonClicked()
    {
        ContentScrollView.Content = _forgotPasswordView;
    }

    private void BackButtonClicked()
    {
        ContentScrollView.Content = _loginView;
    }
}
