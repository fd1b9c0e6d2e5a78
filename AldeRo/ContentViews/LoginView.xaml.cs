/*
 * Login screen that shows localized labels, checks the entered mail and password, and raises
 * events so the hosting page handles navigation, registration and password recovery. The
 * constructor reads the registration flag and loads the texts. The host should call Init after
 * construction so that auto-login or mail prefill can happen. A click on the connect button either
 * raises NavigationRequested on success or shows a popup with a localized failure reason.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelneNix.Configuration;
using SelneNix.Controls.Popup;
using SelneNix.Services;
using PrirerenStd.Configuration;
using PrirerenStd.I18n;
using AldeRo.Animations;
using AldeRo.I18nText;

namespace AldeRo.ContentViews;

[INotifyPropertyChanged]
public partial class LoginView
{
    [ObservableProperty]
    private string _iConnectText;
    [ObservableProperty]
    private string _mailText;
    [ObservableProperty]
    private string _passwordText;
    [ObservableProperty]
    private string _connexionText;
    [ObservableProperty]
    private string _orText;
    [ObservableProperty]
    private string _registerText;
    [ObservableProperty]
    private string _forgotPasswordText;
    [ObservableProperty]
    private string _badCredentialsText;
    [ObservableProperty]
    private string _loginFailedText;
    /// <summary>
    /// Bound as ShowRegisterButton to hide or show registration, taken from AllowPublicRegister in
    /// the app configuration.
    /// </summary>
    [ObservableProperty]
    private bool _showRegisterButton;
    [ObservableProperty]
    private string _internalServerErrorText;

    /// <summary>
    /// Raised on successful login and on auto-login in Init; the view never navigates by itself.
    /// </summary>
    public event Action NavigationRequested;
    public event Action RegisterButtonClicked;
    public event Action ForgotPasswordButtonClicked;

    public LoginView()
    {
        var appConfig = ConfigurationProvider.Instance
            .GetConfiguration<MauiTransactionConfiguration>();
        ShowRegisterButton = appConfig.AllowPublicRegister;
        InitializeComponent();
        ReloadI18N();
    }

    /// <summary>
    /// Fills every bound label from the AldeRoText resource set of the current language.
    /// </summary>
    private void ReloadI18N()
    {
        IConnectText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_I_Connect;
        MailText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Mail;
        PasswordText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Password;
        ConnexionText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_Connection;
        OrText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_Or;
        RegisterText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_Register;
        ForgotPasswordText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_ForgotPassword;
        BadCredentialsText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_BadCredentials;
        LoginFailedText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_LoginFailed;
        InternalServerErrorText = SimpleI18nProvider.Instance.GetText<AldeRoText>().InternalServerError;
    }

    private async void ConnectionButton_OnClicked(object sender, EventArgs e)
    {
        // A blank mail or password stops here with only a shake animation, so no login call is
        // made.
        if (string.IsNullOrWhiteSpace( LoginEntry.Text) || string.IsNullOrWhiteSpace(PasswordEntry.Text))
        {
            await StandardAnimations.FailAnimation(ConnectionButton, 0.3, 500);
            return;
        }
        // Only the mail is lowercased and trimmed; the password is sent exactly as typed.
        var mail = LoginEntry.Text.ToLower().Trim();
        var (isSuccess, error) = BlazorApplicationService.Instance.TryLogin(mail, PasswordEntry.Text);
        if (isSuccess)
        {
            NavigationRequested?.Invoke();
            return;
        }

        var reason = "";
        // Matching is by substring, so an error such as "Login: BadCredentials" still maps to the
        // localized bad-credentials text.
        if (error.Contains("BadCredentials"))
        {
            reason = BadCredentialsText;
        }
        else if (error.Contains("InternalServerError"))
        {
            reason = InternalServerErrorText;
        }

        // Unknown errors, or a localized text that is blank, fall back to the raw error string
        // from the service.
        if (string.IsNullOrWhiteSpace(reason))
        {
            reason = error;
        }
        await this.ShowPopupMessageAsync(LoginFailedText + " : " + reason);
        await StandardAnimations.FailAnimation(ConnectionButton, 0.3, 500);
    }

    /// <summary>
    /// When auto-login is available it navigates at once and skips the mail prefill; otherwise it
    /// prefills the last stored mail if there is one.
    /// </summary>
    public  void Init()
    {
        var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();
        if (BlazorApplicationService.Instance.CanAutoLogin()) 
        {
            NavigationRequested?.Invoke();
            return;
        }

        if (userInfo?.Mail != null)
        {
            LoginEntry.Text = userInfo.Mail;
        }
    }

    private void RegisterButton_OnClicked(object sender, EventArgs e)
    {
        RegisterButtonClicked?.Invoke();
    }

    private void ForgotPasswordButton_OnClicked(object sender, EventArgs e)
    {
        ForgotPasswordButtonClicked?.Invoke();
    }
}
