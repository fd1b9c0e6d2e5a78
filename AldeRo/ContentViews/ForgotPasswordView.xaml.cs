/*
 * Lets the user request a password reset for a login, with localized labels and popup feedback.
 * The texts are loaded once at construction into observable properties. The reset handler checks
 * the entry and calls the application service. On success it raises BackButtonClicked so the host
 * can leave this view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrirerenStd.I18n;
using SelneNix.Controls.Popup;
using SelneNix.Services;
using AldeRo.Animations;
using AldeRo.I18nText;

namespace AldeRo.ContentViews;

[INotifyPropertyChanged]
public partial class ForgotPasswordView : ContentView
{
    /// <summary>
    /// Raised by the back button and also after a successful reset.
    /// </summary>
    public event Action? BackButtonClicked;
    [ObservableProperty]
    private string _forgotPasswordTitleText;
    [ObservableProperty]
    private string _mailText;
    [ObservableProperty]
    private string _resetText;
    [ObservableProperty]
    private string _iConnectText;
    [ObservableProperty]
    private string _resetPasswordSentText;
    [ObservableProperty]
    private string _resetFailedText;
    [ObservableProperty]
    private string _internalServerErrorText;
    public ForgotPasswordView()
    {
        InitializeComponent();
        // Texts are read only here, so they are not refreshed if the language changes later.
        ReloadI18N();
    }

    private void ReloadI18N()
    {
        ForgotPasswordTitleText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_ForgotPasswordTitle;
        MailText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Mail;
        ResetText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_ResetPassword;
        IConnectText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Login_I_Connect;
        ResetPasswordSentText = SimpleI18nProvider.Instance.GetText<AldeRoText>().ResetPasswordSent;
        ResetFailedText = SimpleI18nProvider.Instance.GetText<AldeRoText>().Reset_ResetFailed;
        InternalServerErrorText = SimpleI18nProvider.Instance.GetText<AldeRoText>().InternalServerError;
    }
    private async void ResetButton_OnClicked(object sender, EventArgs e)
    {
        // Empty or whitespace-only input plays the fail animation on the button and sends no
        // request.
        if (string.IsNullOrWhiteSpace(LoginEntry.Text))
        {
            await StandardAnimations.FailAnimation(ResetButton, 0.3, 500d);
            return;
        }
        
        string login = LoginEntry.Text.ToLower().Trim();
        var result = BlazorApplicationService.Instance.TrySendResetPassword(login);
        if (result.success)
        {
            await this.ShowPopupMessageAsync(ResetPasswordSentText);
            BackButtonClicked?.Invoke();
        }
        else
        {
            string error = "";

            // A message containing "InternalServerError" is replaced by the localized text. Any
            // other message is shown as the service returned it.
            if (result.message.Contains("InternalServerError"))
            {
                error = InternalServerErrorText;
            }

            if (string.IsNullOrWhiteSpace(error))
            {
                error = result.message;
            }
            // The popup reads ResetFailedText, " : ", then the error, and the button's fail
            // animation plays after it.
            await this.ShowPopupMessageAsync(ResetFailedText + " : "+ error);
            await StandardAnimations.FailAnimation(ResetButton, 0.3, 500d);
        }
        
        
    }

    private void BackButton_OnClicked(object sender, EventArgs e)
    {
        BackButtonClicked?.Invoke();
    }
}
