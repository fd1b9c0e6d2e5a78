/*
 * Runs the app's user journey end to end against SignInStandIn, which is in the same process, and
 * prints what each step shows. Start builds the app, points it at the sign-in URL and the public
 * key, and hands it to Phone. The steps tap buttons by their text, fill named entries, and wait
 * with Phone.Until on vibrations, popups or the URL the web view loaded. Shown, WebView and
 * Message read the page's current content view, its HeadlessWebView and the popup's text.
 */
using AldeRo;
using AldeRo.ContentViews;
using AldeRo.Pages;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using PhoneDevice;
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Configuration;
using SelneNix.Configuration;
using SelneNix.Controls.HybridWebViews;
using SelneNix.Platforms.Handlers;
using SignInApi;

namespace Examples
{
    /// <summary>
    /// 011: the app on a stand-in phone, against the sign-in service stand-in (in-process): the app starts on the
    /// login view; an empty login only plays the failure animation; the register view and back; a registration
    /// opens the web application with the token, and its logout comes back; a wrong password shows the login-failed
    /// popup; a login opens the web application; the next start logs in by itself; the reset password is sent.
    /// The salt secret comes from PRIREREN_SALT_SECRET and the public key from PRIREREN_PUBLIC_TRANSACTION_KEY.
    /// Arguments: mail password.
    /// </summary>
    public static class AldeRoExample
    {
        public static async Task Run(string[] args)
        {
            string mail = args.Length > 0 ? args[0] : "user@example.com", password = args.Length > 1 ? args[1] : "password";
            // The application endpoint maps to the URL the web view loads after sign-in, with the
            // token added as a query parameter.
            using var signIn = SignInStandIn.Start(0, new Dictionary<string, string> { ["userApp_lorbemexConnect"] = "https://app.example/" });
            var phone = Phone.Install("example-phone");

            var navigation = Start(phone, signIn);
            var page = (PublicPage)navigation.RootPage;
            Console.WriteLine($"Started on {navigation.CurrentPage.GetType().Name} showing {Shown(page).GetType().Name}");

            Phone.Tap(page, "Login");
            // An empty login vibrates once and shows no popup. UntilStill waits for the button's
            // animation to end before the counts are read.
            await Phone.Until(() => phone.Vibrations.Count == 1);
            await Phone.UntilStill(Shown(page).FindByName<Button>("ConnectionButton"));
            Console.WriteLine($"Empty login: vibrated {phone.Vibrations.Count} time(s), popups {phone.Popups.Count}, pages {navigation.Navigation.NavigationStack.Count}");

            Phone.Tap(page, "Register");
            Console.WriteLine($"Register button: showing {Shown(page).GetType().Name}");
            Phone.Tap(Shown(page), "I connect");
            Console.WriteLine($"Back: showing {Shown(page).GetType().Name}");
            Phone.Tap(page, "Register");
            var register = Shown(page);
            register.FindByName<Entry>("MailEntry").Text = mail;
            register.FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordEntry").Text = password;
            register.FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordConfirmationEntry").Text = password;
            Phone.Tap(register, "Register");
            // The web view page's handler keeps every loaded URL. Url is the last of them and
            // stays null until the first load.
            await Phone.Until(() => WebView(navigation)?.Url != null);
            Console.WriteLine($"Registered {mail}: {navigation.CurrentPage.GetType().Name} loads {WebView(navigation)?.Url}");
            // PostMessage goes through the handler to BlazorNativeWebView.InvokeAction, which
            // raises OnLogout for this action.
            WebView(navigation)!.PostMessage("{\"action\":\"Logout\"}");
            Console.WriteLine($"Logout from the web application: {navigation.CurrentPage.GetType().Name}, token {ConfigurationProvider.Instance.GetConfiguration<UserInformation>().Token ?? "null"}");
            Phone.Tap(Shown(page), "I connect");

            var login = Shown(page);
            login.FindByName<Entry>("LoginEntry").Text = mail;
            login.FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordEntry").Text = password + "-wrong";
            Phone.Tap(login, "Login");
            await Phone.Until(() => phone.Popups.Count == 1);
            Console.WriteLine($"Wrong password: popup \"{Message(phone.Popups[0])}\"");
            // Dismissing the popup is what leads to the second vibration awaited next.
            phone.Popups[0].OnDismissedByTappingOutsideOfPopup();
            await Phone.Until(() => phone.Vibrations.Count == 2);
            await Phone.UntilStill(login.FindByName<Button>("ConnectionButton"));
            Console.WriteLine($"Popup closed, vibrated {phone.Vibrations.Count} time(s)");

            login.FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordEntry").Text = password;
            Phone.Tap(login, "Login");
            await Phone.Until(() => WebView(navigation)?.Url != null);
            Console.WriteLine($"Login: {navigation.CurrentPage.GetType().Name} loads {WebView(navigation)?.Url}");
            WebView(navigation)!.PostMessage("{\"action\":\"Login\"}");

            phone.Stop();
            // The same Phone and SignInStandIn are used again. The next start opens the web view
            // with no login, so the session saved by the previous run is what it starts from.
            navigation = Start(phone, signIn);
            await Phone.Until(() => WebView(navigation)?.Url != null);
            Console.WriteLine($"Next start: {navigation.CurrentPage.GetType().Name} loads {WebView(navigation)?.Url}");
            WebView(navigation)!.PostMessage("{\"action\":\"Logout\"}");
            // After the logout the current page is a PublicPage again, and the later steps run on
            // it.
            page = (PublicPage)navigation.CurrentPage;
            Console.WriteLine($"Logout: {page.GetType().Name} showing {Shown(page).GetType().Name}, token {ConfigurationProvider.Instance.GetConfiguration<UserInformation>().Token ?? "null"}");

            Phone.Tap(page, "Forgot your password ?");
            var forgot = Shown(page);
            forgot.FindByName<Entry>("LoginEntry").Text = mail;
            Phone.Tap(forgot, "Reset");
            // The reset popup is the second one of the run, so its index is 1.
            await Phone.Until(() => phone.Popups.Count == 2);
            Console.WriteLine($"Reset password: popup \"{Message(phone.Popups[1])}\", mails sent: {string.Join(", ", signIn.ResetMailsSent)}");
            phone.Popups[1].OnDismissedByTappingOutsideOfPopup();
            Console.WriteLine($"Popup closed: showing {Shown(page).GetType().Name}");
        }

        /// <summary>
        /// Starts the app as the phone does, with what the run supplies: the sign-in service and the public key.
        /// </summary>
        private static NavigationPage Start(Phone phone, SignInStandIn signIn)
        {
            // The app is created first, and the configuration below is set on it before
            // phone.Start, so the started app already sees it.
            var app = MauiProgram.CreateMauiApp();
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationAuthenticationUrl = signIn.Url;
            ConfigurationProvider.Instance.SaveConfiguration<MauiTransactionConfiguration>();
            // The public key is set on every start and is not saved. A missing
            // PRIREREN_PUBLIC_TRANSACTION_KEY throws before the app starts.
            ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey =
                Environment.GetEnvironmentVariable("PRIREREN_PUBLIC_TRANSACTION_KEY") ?? throw new InvalidOperationException("Set PRIREREN_PUBLIC_TRANSACTION_KEY");
            return (NavigationPage)phone.Start(app).Page!;
        }

        /// <summary>
        /// Login, register and forgot-password views take turns as the content of
        /// ContentScrollView.
        /// </summary>
        private static View Shown(PublicPage page) => page.FindByName<ContentView>("ContentScrollView").Content;

        private static HeadlessWebView? WebView(NavigationPage navigation)
        {
            // This is null while the current page is not a WebViewPage or its view has no handler
            // yet. Phone.Until polls on that.
            return (navigation.CurrentPage as WebViewPage)?.FindByName<BlazorNativeWebView>("BlazorNativeWebView").Handler?.PlatformView as HeadlessWebView;
        }

        private static string Message(Popup popup) => popup.FindByName<Label>("MessageLabel").Text;
    }
}
