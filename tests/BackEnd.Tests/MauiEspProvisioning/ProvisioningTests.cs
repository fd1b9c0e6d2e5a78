using AldeRo;
using AldeRo.Pages;
using CommunityToolkit.Maui.Views;
using InTheHand.Bluetooth;
using MauiEspProvisioning.Pages;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PhoneDevice;
using PrirerenStd.Configuration;
using PrirerenStd.Provisioning.Models;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Configuration;
using SelneNix.Configuration;
using SelneNix.Controls;
using SelneNix.Controls.HybridWebViews;
using SelneNix.Controls.NeoControls;
using SelneNix.Platforms.Handlers;
using SignInApi;
using Xunit;
using Status = SelneNix.Controls.IsmStatusIndicator.Status;

namespace BackEnd.Tests.MauiEspProvisioning
{
    /// <summary>
    /// The provisioning page, opened by the web application's PairingBle action in the logged-in app on the stand-in
    /// phone, with the stand-in ESP32 gateway in Bluetooth range; pairings go to the pairing route of the sign-in
    /// service stand-in.
    /// </summary>
    public class ProvisioningTests : IDisposable
    {
        /// <summary>
        /// Serial is the gateway name, used to choose the device and in the PairingBle parameters;
        /// Password is HomeWiFi's.
        /// </summary>
        private const string Serial = "PC-B-60", Password = "home-pass";

        private readonly SignInStandIn _signIn = SignInStandIn.Start(0, new Dictionary<string, string> { ["userApp_lorbemexConnect"] = "https://app.test/" });

        /// <summary>
        /// HomeWiFi is secured at -55, Cafe has no password at -88 and Neighbour is secured at -72;
        /// the list tests expect them ordered by signal.
        /// </summary>
        private readonly Esp32Gateway _gateway = new(Serial) { Networks = { new("HomeWiFi", -55, Password), new("Cafe", -88), new("Neighbour", -72, "other") } };

        private readonly Phone _phone;

        private readonly NavigationPage _navigation;

        public ProvisioningTests()
        {
            Environment.SetEnvironmentVariable(SecurityProviderFactory.SaltSecretVariable, "test-secret");
            _signIn.PairingAccessToken = "pairing-token";
            // Bluetooth is static, so every test first resets availability, the devices in range
            // and the chooser, which picks the device named Serial.
            Bluetooth.IsAvailable = true;
            Bluetooth.DevicesInRange.Clear();
            Bluetooth.DevicesInRange.Add(_gateway);
            Bluetooth.ChooseDevice = devices => devices.FirstOrDefault(d => d.Name == Serial);
            _phone = Phone.Install("phone-1");
            var app = MauiProgram.CreateMauiApp();
            // Configurations are set after the app is created and before the phone starts it.
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationAuthenticationUrl = _signIn.Url;
            ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey = "public-key";
            ConfigurationProvider.Instance.GetConfiguration<BlePairingConfiguration>().BlePairingUrl = _signIn.Url;
            ConfigurationProvider.Instance.GetConfiguration<PairingAccessTokenConfiguration>().Token = "pairing-token";
            _navigation = (NavigationPage)_phone.Start(app).Page!;
        }

        /// <summary>
        /// The headless platform view behind the current page's Blazor web view; PostMessage on it
        /// plays a message from the web application.
        /// </summary>
        private HeadlessWebView WebView => (HeadlessWebView)_navigation.CurrentPage.FindByName<BlazorNativeWebView>("BlazorNativeWebView").Handler!.PlatformView!;

        public void Dispose() => _signIn.Dispose();

        [Fact]
        public async Task PairingBleProvisionsTheGatewayChecksItsInternetAndReportsThePairing()
        {
            var page = await Open(true);
            await Start(page);

            var wifi = await WiFiList();
            // Order and colors follow signal strength: -55 green, -72 orange, -88 red; Cafe shows
            // as not secured because it has no password.
            Assert.Equal([("HomeWiFi", true, "#008000"), ("Neighbour", true, "#FFA500"), ("Cafe", false, "#FF0000")],
                wifi.AvailableWiFiAccessPoints.Select(n => (n.Ssid, n.IsSecured, n.WifiSignalStrengthColor.ToHex())));
            await Choose(wifi, "HomeWiFi", Password);

            Assert.Equal("Completed", await PopupMessage(2));
            Assert.All(Statuses(page), s => Assert.Equal(Status.Success, s));
            Assert.Equal("HomeWiFi", _gateway.ConnectedNetwork?.Ssid);
            // Dismissing the result popup returns to the web view page; the recorded pairing
            // carries Success and HomeWiFi's -55 signal.
            _phone.Popups[2].OnDismissedByTappingOutsideOfPopup();
            Assert.True(await Phone.Until(() => _navigation.CurrentPage is WebViewPage));
            var pairing = _signIn.LastBlePairings[Serial];
            Assert.Equal((InternetVerificationStatus.Success, -55), (pairing.Status, pairing.Rssi));
        }

        [Fact]
        public async Task TheGatewaysFailureReasonIsShownAndTheFailedPairingReported()
        {
            await Start(await Open(true));

            await Choose(await WiFiList(), "HomeWiFi", "wrong-pass");

            // The gateway's own reason is shown, it joins no network, and a pairing is still
            // reported, with status Unknown.
            Assert.Equal("Authentication failed", await PopupMessage(2));
            _phone.Popups[2].OnDismissedByTappingOutsideOfPopup();
            Assert.True(await Phone.Until(() => _navigation.CurrentPage is WebViewPage));
            Assert.Null(_gateway.ConnectedNetwork);
            Assert.Equal(InternetVerificationStatus.Unknown, _signIn.LastBlePairings[Serial].Status);
        }

        [Theory]
        [InlineData("permission", 0, "No permission")]
        [InlineData("off", 0, "Bluetooth seems not available")]
        [InlineData("away", 1, "No device found")]
        public async Task WithoutAGatewayToReachTheFailureIsShownAndRetryOffered(string cause, int step, string message)
        {
            // Denied permission and Bluetooth off fail at step 0; with no device in range the
            // device popup is still shown and confirmed, and the failure comes at step 1.
            _phone.PermissionAnswers["BlueToothPermissions"] = cause == "permission" ? PermissionStatus.Denied : PermissionStatus.Granted;
            Bluetooth.IsAvailable = cause != "off";
            Bluetooth.DevicesInRange.Clear();
            var page = await Open(true);

            Phone.Tap(page, "Start provisioning");
            if (step == 1)
            {
                await PopupMessage(0);
                Phone.Tap(_phone.Popups[0], "Ok");
            }

            Assert.Equal(message, await PopupMessage(step));
            _phone.Popups[step].OnDismissedByTappingOutsideOfPopup();
            // After the failure popup is dismissed, the retry button shows, the failed step's
            // indicator is Failure and the page stays open.
            Assert.True(await Phone.Until(() => page.FindByName<Button>("RetryButton").IsVisible));
            Assert.Equal(Status.Failure, Statuses(page)[step]);
            Assert.Same(page, _navigation.CurrentPage);
        }

        [Fact]
        public async Task RetryStartsAgain()
        {
            Bluetooth.DevicesInRange.Clear();
            var page = await Open(true);
            await Start(page);
            await PopupMessage(1);
            _phone.Popups[1].OnDismissedByTappingOutsideOfPopup();
            await Phone.Until(() => page.FindByName<Button>("RetryButton").IsVisible);

            Bluetooth.DevicesInRange.Add(_gateway);
            Phone.Tap(page, "↺");

            // After retry the first step succeeds again, the second is running and the third not
            // started; the device popup is index 2 because the two earlier popups stay counted.
            Assert.Equal([Status.Success, Status.Activity, Status.None], Statuses(page)[..3]);
            Assert.Equal($"Enabled bluetooth devices : '{Serial}'", await PopupMessage(2));
            Phone.Tap(_phone.Popups[2], "Ok");
            Assert.Equal(3, (await WiFiList()).AvailableWiFiAccessPoints.Count);
        }

        [Fact]
        public async Task ParametersWithoutASerialNumberOpenNothing()
        {
            await Login();

            // The first message has no GatewaySerialNumber and opens nothing, so only the second
            // opens a page and exactly one is on the stack.
            WebView.PostMessage("{\"action\":\"PairingBle\",\"parameters\":{\"IsInternetCheckNeeded\":true}}");
            WebView.PostMessage($"{{\"action\":\"PairingBle\",\"parameters\":{{\"GatewaySerialNumber\":\"{Serial}\"}}}}");

            Assert.True(await Phone.Until(() => _navigation.CurrentPage is EspProvisioningPage));
            Assert.Single(_navigation.Navigation.NavigationStack.OfType<EspProvisioningPage>());
        }

        [Fact]
        public async Task AGatewayWithoutInternetShowsWhatItsCheckFound()
        {
            // HomeWiFi now reports NTP and MQTT errors; the message lists both, MQTT first, and
            // the reported status is their combined flags, asserted as 48.
            _gateway.Networks[0] = _gateway.Networks[0] with { Internet = InternetVerificationStatus.NtpError | InternetVerificationStatus.MqttCommunicationError };
            await Start(await Open(true));

            await Choose(await WiFiList(), "HomeWiFi", Password);

            Assert.Equal("Internet connection failed48 :\n\n- Unabled to get internet connection information : MQTT communication error\n"
                + "- Unabled to get internet connection information : NTP error\n\nPlease press the reset button on the device to continue", await PopupMessage(2));
            _phone.Popups[2].OnDismissedByTappingOutsideOfPopup();
            Assert.True(await Phone.Until(() => _signIn.LastBlePairings.ContainsKey(Serial)));
            Assert.Equal((InternetVerificationStatus)48, _signIn.LastBlePairings[Serial].Status);
        }

        [Fact]
        public async Task WithoutInternetCheckTheConnectionClosesOnceTheGatewayJoined()
        {
            // Without an internet check the result is Completed, the Bluetooth connection is
            // closed once the gateway joins, the last indicator stays None and the pairing is
            // reported as Success.
            var page = await Open(false);
            await Start(page);

            await Choose(await WiFiList(), "HomeWiFi", Password);

            Assert.Equal("Completed", await PopupMessage(2));
            Assert.False(_gateway.Gatt.IsConnected);
            Assert.Equal(Status.None, Statuses(page)[^1]);
            Assert.True(await Phone.Until(() => _signIn.LastBlePairings.ContainsKey(Serial)));
            Assert.Equal(InternetVerificationStatus.Success, _signIn.LastBlePairings[Serial].Status);
        }

        [Fact]
        public async Task AGatewayAskingAProofOfPossessionRefusesTheSession()
        {
            // The second argument gives this gateway a proof of possession; the session fails at
            // popup 1, and popup 2 then reports that no network was found.
            var gateway = new Esp32Gateway(Serial, "abcd1234") { Networks = { new("HomeWiFi", -55) } };
            Bluetooth.DevicesInRange[0] = gateway;
            await Start(await Open(true));

            Assert.Equal("Failed to create session\n\n", await PopupMessage(1));
            _phone.Popups[1].OnDismissedByTappingOutsideOfPopup();
            Assert.StartsWith("No WiFi network found", await PopupMessage(2));
        }

        private async Task Login()
        {
            // Registers the user first so the login form below succeeds, then waits for the web
            // view page.
            Assert.True(global::SelneNix.Services.BlazorApplicationService.Instance.TryRegister("alice@test.com", "pw").success);
            var login = _navigation.CurrentPage.FindByName<ContentView>("ContentScrollView").Content;
            login.FindByName<Entry>("LoginEntry").Text = "alice@test.com";
            login.FindByName<PasswordEntry>("PasswordEntry").Text = "pw";
            Phone.Tap(login, "Login");
            Assert.True(await Phone.Until(() => _navigation.CurrentPage is WebViewPage));
        }

        /// <summary>
        /// Logs in and plays the web application's PairingBle action for the gateway.
        /// </summary>
        private async Task<EspProvisioningPage> Open(bool isInternetCheckNeeded)
        {
            await Login();
            // The flag is lower-cased because bool.ToString gives "True" or "False", which JSON
            // does not accept.
            WebView.PostMessage($"{{\"action\":\"PairingBle\",\"parameters\":{{\"GatewaySerialNumber\":\"{Serial}\",\"IsInternetCheckNeeded\":{isInternetCheckNeeded.ToString().ToLowerInvariant()}}}}}");
            Assert.True(await Phone.Until(() => _navigation.CurrentPage is EspProvisioningPage));
            return (EspProvisioningPage)_navigation.CurrentPage;
        }

        /// <summary>
        /// Starts and answers the popup that names the gateway to choose.
        /// </summary>
        private async Task Start(EspProvisioningPage page)
        {
            Phone.Tap(page, "Start provisioning");
            Assert.Equal($"Enabled bluetooth devices : '{Serial}'", await PopupMessage(0));
            Phone.Tap(_phone.Popups[0], "Ok");
        }

        private async Task<WiFiSelectionPage> WiFiList()
        {
            // Waits both for the WiFi page and for its scan to finish, so the list is complete.
            Assert.True(await Phone.Until(() => _navigation.CurrentPage is WiFiSelectionPage { IsNotScanning: true }));
            return (WiFiSelectionPage)_navigation.CurrentPage;
        }

        /// <summary>
        /// Taps the network in the list and types its password.
        /// </summary>
        private async Task Choose(WiFiSelectionPage wifi, string ssid, string password)
        {
            ((IVisualTreeElement)wifi).GetVisualTreeDescendants().OfType<CollectionView>().Single().SelectedItem = wifi.AvailableWiFiAccessPoints.Single(n => n.Ssid == ssid);
            // Selecting the network opens popup 1; its SsidLabel, not MessageLabel, shows it is
            // the password popup.
            await PopupMessage(1, "SsidLabel");
            _phone.Popups[1].FindByName<PasswordEntry>("PasswordEntry").Text = password;
            Phone.Tap(_phone.Popups[1], "Ok");
        }

        private async Task<string> PopupMessage(int index, string label = "MessageLabel")
        {
            // Waits until the popup at this index exists, then reads the label's text.
            Assert.True(await Phone.Until(() => _phone.Popups.Count > index, 40000));
            return _phone.Popups[index].FindByName<Label>(label).Text;
        }

        private static Status[] Statuses(EspProvisioningPage page)
        {
            // The indicator states in visual tree order, so an index matches a provisioning step.
            return ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<IsmStatusIndicator>().Select(i => i.CurrentStatus).ToArray();
        }
    }
}
