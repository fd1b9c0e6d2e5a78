using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using PrirerenStd.I18n;
using SelneNix.Controls.Popup;
using SelneNix.Services;
using AldeRo.Animations;
using AldeRo.I18nText;

namespace AldeRo.ContentViews;

/// <summary>
/// Requests an account: mail, password typed twice. A registered user is signed in and the host navigates on.
/// </summary>
[INotifyPropertyChanged]
public partial class RegisterView
{
    private static readonly Regex MailFormat = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    [ObservableProperty]
    private string _registerTitleText;
    [ObservableProperty]
    private string _mailText;
    [ObservableProperty]
    private string _passwordText;
    [ObservableProperty]
    private string _passwordConfirmationText;
    [ObservableProperty]
    private string _doRegisterText;
    [ObservableProperty]
    private string _iConnectText;

    public event Action? NavigationRequested;
    public event Action? BackButtonClicked;

    public RegisterView()
    {
        InitializeComponent();
        var texts = SimpleI18nProvider.Instance.GetText<AldeRoText>();
        RegisterTitleText = texts.Login_RegisterTitle;
        MailText = texts.Mail;
        PasswordText = texts.Password;
        PasswordConfirmationText = texts.PasswordConfirmation;
        DoRegisterText = texts.Login_DoRegister;
        IConnectText = texts.Login_I_Connect;
    }

    private async void RegisterButton_OnClicked(object sender, EventArgs e)
    {
        // Empty fields or two different passwords never reach the service; the button only plays the failure
        // animation.
        if (string.IsNullOrWhiteSpace(MailEntry.Text) || string.IsNullOrWhiteSpace(PasswordEntry.Text)
            || PasswordEntry.Text != PasswordConfirmationEntry.Text)
        {
            await StandardAnimations.FailAnimation(RegisterButton, 0.3, 500);
            return;
        }

        var texts = SimpleI18nProvider.Instance.GetText<AldeRoText>();
        var mail = MailEntry.Text.ToLower().Trim();
        var (isSuccess, error) = MailFormat.IsMatch(mail)
            ? BlazorApplicationService.Instance.TryRegister(mail, PasswordEntry.Text)
            : (false, texts.Register_InvalidEmailFormat);
        if (isSuccess)
        {
            NavigationRequested?.Invoke();
            return;
        }

        // The service's state is matched by substring, as the login view does; anything else is shown as is.
        var reason = error.Contains("EmailAlreadyExist") ? texts.EmailAlreadyExist
            : error.Contains("RestrictedAccess") ? texts.Register_RestrictedAccess
            : error.Contains("InternalServerError") ? texts.InternalServerError
            : error;
        await this.ShowPopupMessageAsync(texts.Register_RegisterFailed + " : " + reason);
        await StandardAnimations.FailAnimation(RegisterButton, 0.3, 500);
    }

    private void BackButton_OnClicked(object sender, EventArgs e)
    {
        BackButtonClicked?.Invoke();
    }
}
