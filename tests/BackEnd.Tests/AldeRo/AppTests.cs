using AldeRo;
using AldeRo.ContentViews;
using AldeRo.Pages;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PhoneDevice;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Configuration;
using SelneNix.Configuration;
using SelneNix.Controls.HybridWebViews;
using SelneNix.Controls.NeoControls;
using SelneNix.Platforms.Handlers;
using SignInApi;
using Xunit;

namespace BackEnd.Tests.AldeRo
{
    /// <summary>
    /// The app on the stand-in phone, against the sign-in service stand-in, driven through its pages as a user does.
    /// </summary>
    public class AppTests : IDisposable
    {
        private const string AppUrl = "https://app.test/", Mail = "alice@test.com";

        /// <summary>
        /// Port 0 lets the service pick a free port; the single endpoint id is the one the app
        /// signs in to.
        /// </summary>
        private readonly SignInStandIn _signIn = SignInStandIn.Start(0, new Dictionary<string, string> { ["userApp_lorbemexConnect"] = AppUrl });

        private readonly Phone _phone;

        private NavigationPage _navigation;

        public AppTests()
        {
            // Set before the app starts and before any user is registered, since the salts come
            // from this secret.
            Environment.SetEnvironmentVariable(SecurityProviderFactory.SaltSecretVariable, "test-secret");
            _phone = Phone.Install("phone-1");
            // Needs the phone installed on the line above, because Start opens the app's window on
            // it.
            _navigation = Start();
        }

        private PublicPage Public => (PublicPage)_navigation.RootPage;

        /// <summary>
        /// The login, register and forgot-password views take turns as the content of the root
        /// page's ContentScrollView.
        /// </summary>
        private View Shown => Public.FindByName<ContentView>("ContentScrollView").Content;

        /// <summary>
        /// Stays null until the current page is a WebViewPage whose web view has a HeadlessWebView
        /// as its platform view, so tests poll WebView?.Url rather than reading it once.
        /// </summary>
        private HeadlessWebView? WebView => (_navigation.CurrentPage as WebViewPage)?.FindByName<BlazorNativeWebView>("BlazorNativeWebView").Handler?.PlatformView as HeadlessWebView;

        private static UserInformation User => ConfigurationProvider.Instance.GetConfiguration<UserInformation>();

        /// <summary>
        /// EscapeDataString keeps reserved characters of the token, such as '+' or '/', from
        /// breaking the query.
        /// </summary>
        private static string TokenUrl => $"{AppUrl}?token={Uri.EscapeDataString(User.Token!)}";

        public void Dispose() => _signIn.Dispose();

        [Theory]
        [InlineData("", "pw")]
        [InlineData(Mail, " ")]
        public async Task StartsOnLoginViewAndEmptyFieldsOnlyPlayTheFailureAnimation(string mail, string password)
        {
            Assert.IsType<LoginView>(Shown);
            Assert.True(ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>().IsValid());

            await Tap(Shown, "Login", mail, password);

            Assert.True(await Phone.Until(() => _phone.Vibrations.Count == 1));
            Assert.Empty(_phone.Popups);
            Assert.Single(_navigation.Navigation.NavigationStack);
        }

        [Fact]
        public async Task DeniedCameraIsRequestedAndReportedBeforeTheLoginView()
        {
            // The answer has to be set before Start, because the camera is requested while the app
            // starts and before the login view appears.
            _phone.Stop();
            _phone.PermissionAnswers["Camera"] = PermissionStatus.Denied;
            _navigation = Start();

            Assert.Equal("Fail to get camera permission", await PopupMessage());
            Assert.Equal(["Camera"], _phone.PermissionRequests);
        }

        [Fact]
        public async Task LoginOpensTheWebApplicationWithTheToken()
        {
            await Register();

            await Tap(Shown, "Login", Mail, "pw");

            Assert.True(await Phone.Until(() => WebView?.Url != null));
            Assert.Equal([TokenUrl], WebView!.LoadedUrls);
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public async Task TheApplicationIsLoadedAgainWhenItReportsNoLoginWithinTwoSeconds(bool reportsLogin, int loads)
        {
            await Register();
            await Tap(Shown, "Login", Mail, "pw");
            await Phone.Until(() => WebView?.Url != null);
            if (reportsLogin)
            {
                WebView!.PostMessage("{\"action\":\"Login\"}");
            }

            // 2500 ms is past the two-second limit, so a missing Login report has had time to
            // cause the second load.
            await Task.Delay(2500);

            Assert.Equal(loads, WebView!.LoadedUrls.Count);
        }

        [Fact]
        public async Task WrongPasswordShowsTheLoginFailedPopupWithItsReason()
        {
            await Register();

            await Tap(Shown, "Login", Mail, "wrong");

            Assert.Equal("Login failed : Please check your email and password.", await PopupMessage());
            _phone.Popups[0].OnDismissedByTappingOutsideOfPopup();
            Assert.True(await Phone.Until(() => _phone.Vibrations.Count == 1));
            Assert.IsType<PublicPage>(_navigation.CurrentPage);
            // Waits for the ConnectionButton's failure rotation to settle before the test ends.
            await Phone.UntilStill(Shown.FindByName<Button>("ConnectionButton"));
        }

        [Fact]
        public async Task UnreachableServiceShowsItsErrorInThePopup()
        {
            // Closing the listener makes the app's request fail, so the popup shows the error
            // after "Fail : ".
            _signIn.Dispose();

            await Tap(Shown, "Login", Mail, "pw");

            Assert.StartsWith("Login failed : Fail : ", await PopupMessage());
        }

        [Fact]
        public async Task RegisterOpensTheWebApplicationAndBackReturnsToLogin()
        {
            Phone.Tap(Shown, "Register");
            Assert.IsType<RegisterView>(Shown);
            Phone.Tap(Shown, "I connect");
            Assert.IsType<LoginView>(Shown);
            Phone.Tap(Shown, "Register");

            // The leading space and capitals test the mail's normalisation: the stored User.Mail
            // must equal the trimmed, lowercase Mail.
            await Tap(Shown, "Register", " Alice@Test.com", "pw", "pw");

            Assert.True(await Phone.Until(() => WebView?.Url != null));
            Assert.Equal((Mail, TokenUrl), (User.Mail, WebView!.Url));
        }

        [Theory]
        [InlineData(Mail, "pw", "Registration failed : This email address is already used.")]
        [InlineData("alice.test.com", "pw", "Registration failed : Please enter a valid email address.")]
        [InlineData(Mail, "other", null)]
        public async Task RefusedRegistrationShowsItsReason(string mail, string confirmation, string? message)
        {
            await Register();
            Phone.Tap(Shown, "Register");

            await Tap(Shown, "Register", mail, "pw", confirmation);

            if (message != null)
            {
                Assert.Equal(message, await PopupMessage());
                _phone.Popups[0].OnDismissedByTappingOutsideOfPopup();
            }

            Assert.True(await Phone.Until(() => _phone.Vibrations.Count == 1));
            Assert.Equal(message == null ? 0 : 1, _phone.Popups.Count);
            Assert.IsType<PublicPage>(_navigation.CurrentPage);
        }

        [Fact]
        public async Task ForgotPasswordSendsTheResetAndReturnsToLogin()
        {
            await Register();
            Phone.Tap(Shown, "Forgot your password ?");
            var forgot = Assert.IsType<ForgotPasswordView>(Shown);

            await Tap(forgot, "Reset", Mail);

            Assert.Equal("If the email address is valid, you will receive a mail with a link to reset your password.", await PopupMessage());
            Assert.Same(forgot, Shown);
            _phone.Popups[0].OnDismissedByTappingOutsideOfPopup();
            Assert.True(await Phone.Until(() => Shown is LoginView));
            // Only a known user is sent a mail, and it is queued trimmed and lowercase.
            Assert.Equal([Mail], _signIn.ResetMailsSent);
        }

        [Fact]
        public async Task NextStartLogsInByItself()
        {
            await Register();
            await Tap(Shown, "Login", Mail, "pw");
            await Phone.Until(() => WebView?.Url != null);

            // Stop keeps the preferences, so the stored token is read again on the next start and
            // the web view opens without a tap.
            _phone.Stop();
            _navigation = Start();

            Assert.True(await Phone.Until(() => WebView?.Url != null));
            Assert.Equal(TokenUrl, WebView!.Url);
        }

        [Fact]
        public async Task LogoutFromTheWebViewPageReturnsToLoginView()
        {
            await Register();
            await Tap(Shown, "Login", Mail, "pw");
            await Phone.Until(() => WebView?.Url != null);

            WebView!.PostMessage("{\"action\":\"Logout\"}");

            Assert.True(await Phone.Until(() => _navigation.CurrentPage is PublicPage));
            Assert.IsType<LoginView>(Shown);
            Assert.Null(User.Token);
            // After logout the token is cleared but the mail is kept, so a restart stays on the
            // public page with the login entry already filled.
            _phone.Stop();
            _navigation = Start();
            Assert.IsType<PublicPage>(_navigation.CurrentPage);
            Assert.Equal(Mail, Shown.FindByName<Entry>("LoginEntry").Text);
        }

        private NavigationPage Start()
        {
            var app = MauiProgram.CreateMauiApp();
            // Set on every start, after the app is created and before its window opens, so sign-in
            // calls go to this test's service.
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationAuthenticationUrl = _signIn.Url;
            ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey = "public-key";
            return (NavigationPage)_phone.Start(app).Page!;
        }

        private async Task Register()
        {
            var service = global::SelneNix.Services.BlazorApplicationService.Instance;
            Assert.True(service.TryRegister(Mail, "pw").success);
            service.Logout();
        }

        /// <summary>
        /// Types the texts given into the view's mail and password entries, in order, taps the button, and waits for
        /// a failure animation to end.
        /// </summary>
        private static async Task Tap(View view, string button, params string[] texts)
        {
            // Texts fill these entries in order, and any entries without a text keep their current
            // value. The register view has three entries; the others have two.
            string[] entries = view is RegisterView ? ["MailEntry", "PasswordEntry", "PasswordConfirmationEntry"] : ["LoginEntry", "PasswordEntry"];
            for (var i = 0; i < texts.Length; i++)
            {
                // A PasswordEntry gets its own Text set; any other name must resolve to an Entry.
                if (view.FindByName(entries[i]) is PasswordEntry password) password.Text = texts[i];
                else view.FindByName<Entry>(entries[i]).Text = texts[i];
            }

            Phone.Tap(view, button);
            // Returns once the button's rotation has stayed the same over five 20 ms polls, so a
            // button that never shakes releases after about 100 ms.
            await Phone.UntilStill(view.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == button));
        }

        private async Task<string> PopupMessage()
        {
            Assert.True(await Phone.Until(() => _phone.Popups.Count > 0));
            // ^1 reads the newest popup, which matters when an earlier one is still in the list.
            return _phone.Popups[^1].FindByName<Label>("MessageLabel").Text;
        }
    }
}
