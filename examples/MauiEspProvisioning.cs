/*
 * Drives the app through a full gateway pairing without user input. A sign-in server and an ESP32
 * gateway with three Wi-Fi networks are set up, then the app is installed on a Phone, configured
 * from the sign-in URL and environment variables, and logged in through its login form. A
 * PairingBle message posted into the web view opens the provisioning page. From there the code
 * taps, selects and types as a user would, waiting with Phone.Until for each page or popup. Popups
 * are read by their position in phone.Popups, so each wait expects exactly one more.
 */
using AldeRo;
using AldeRo.Pages;
using CommunityToolkit.Maui.Views;
using InTheHand.Bluetooth;
using MauiEspProvisioning.Pages;
using MauiEspProvisioning.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using PhoneDevice;
using PrirerenStd.Configuration;
using PrirerenStd.Provisioning.Models;
using PrirerenStd.Security.Transaction.Configuration;
using SelneNix.Configuration;
using SelneNix.Controls;
using SelneNix.Controls.HybridWebViews;
using SelneNix.Platforms.Handlers;
using SelneNix.Services;
using SignInApi;

namespace Examples
{
    /// <summary>
    /// 010: the app, logged in on a stand-in phone, is asked by its web application ("PairingBle") to pair a gateway: the
    /// stand-in ESP32 gateway is in Bluetooth range with three Wi-Fi networks around it; the user starts, picks the
    /// gateway, picks "HomeWiFi" in the list and types its password; the gateway joins it, checks its internet access,
    /// and the pairing is reported to the pairing service (beside the sign-in service stand-in). The public key comes from
    /// PRIREREN_PUBLIC_TRANSACTION_KEY, the salt secret from PRIREREN_SALT_SECRET and the pairing access token from
    /// PRIREREN_PAIRING_ACCESS_TOKEN. Arguments: [gateway serial number] [Wi-Fi password typed] (a wrong one shows the
    /// gateway's failure).
    /// </summary>
    public static class MauiEspProvisioningExample
    {
        public static async Task Run(string[] args)
        {
            // Defaults are the serial PC-B-60 and the password given to HomeWiFi below; any other
            // second argument makes the join fail.
            string serialNumber = args.Length > 0 ? args[0] : "PC-B-60", password = args.Length > 1 ? args[1] : "home-wifi-pass";
            using var signIn = SignInStandIn.Start(0, new Dictionary<string, string> { ["userApp_lorbemexConnect"] = "https://app.example/" });
            // Throws before anything runs when the token variable is unset. The same token is put
            // into the app's configuration below, so both sides match.
            signIn.PairingAccessToken = Environment.GetEnvironmentVariable("PRIREREN_PAIRING_ACCESS_TOKEN") ?? throw new InvalidOperationException("Set PRIREREN_PAIRING_ACCESS_TOKEN");
            // Three networks with signal levels of -55, -79 and -88 dBm; Cafe is given no
            // password.
            var gateway = new Esp32Gateway(serialNumber) { Networks = { new("HomeWiFi", -55, "home-wifi-pass"), new("Neighbour", -79, "other"), new("Cafe", -88) } };
            Bluetooth.DevicesInRange.Add(gateway);
            // When the app asks for a device, the one named after the serial number is chosen.
            Bluetooth.ChooseDevice = devices => devices.FirstOrDefault(d => d.Name == serialNumber);

            var phone = Phone.Install("example-phone");
            var app = MauiProgram.CreateMauiApp();
            // Configuration is changed after CreateMauiApp and before phone.Start launches the
            // app.
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationAuthenticationUrl = signIn.Url;
            ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey =
                Environment.GetEnvironmentVariable("PRIREREN_PUBLIC_TRANSACTION_KEY") ?? throw new InvalidOperationException("Set PRIREREN_PUBLIC_TRANSACTION_KEY");
            // Pairing reports go to the sign-in server's URL as well.
            ConfigurationProvider.Instance.GetConfiguration<BlePairingConfiguration>().BlePairingUrl = signIn.Url;
            ConfigurationProvider.Instance.GetConfiguration<PairingAccessTokenConfiguration>().Token = signIn.PairingAccessToken;
            var navigation = (NavigationPage)phone.Start(app).Page!;
            // The account is registered before the login form is filled.
            BlazorApplicationService.Instance.TryRegister("user@example.com", "password");
            var login = navigation.CurrentPage.FindByName<ContentView>("ContentScrollView").Content;
            login.FindByName<Entry>("LoginEntry").Text = "user@example.com";
            login.FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordEntry").Text = "password";
            Phone.Tap(login, "Login");
            // Login has succeeded once the web view page is current.
            await Phone.Until(() => navigation.CurrentPage is WebViewPage);
            // The platform view behind the page's web view is a HeadlessWebView, which gives its
            // Url and accepts posted messages.
            var webView = (HeadlessWebView)navigation.CurrentPage.FindByName<BlazorNativeWebView>("BlazorNativeWebView").Handler!.PlatformView!;
            Console.WriteLine($"Logged in: {navigation.CurrentPage.GetType().Name} loads {webView.Url}");

            // The doubled braces are literal braces in the interpolated JSON, which names the
            // action and its parameters.
            webView.PostMessage($"{{\"action\":\"PairingBle\",\"parameters\":{{\"GatewaySerialNumber\":\"{serialNumber}\",\"IsInternetCheckNeeded\":true}}}}");
            await Phone.Until(() => navigation.CurrentPage is EspProvisioningPage);
            var page = (EspProvisioningPage)navigation.CurrentPage;
            Console.WriteLine($"PairingBle: {page.GetType().Name} opened");
            Phone.Tap(page, "Start provisioning");
            // Waits for the first popup after the tap, then prints and confirms it.
            await Phone.Until(() => phone.Popups.Count == 1);
            Console.WriteLine($"Popup: \"{Message(phone.Popups[0])}\"");
            Phone.Tap(phone.Popups[0], "Ok");

            // IsNotScanning being true means the network scan has finished, so the list is
            // complete.
            await Phone.Until(() => navigation.CurrentPage is WiFiSelectionPage { IsNotScanning: true });
            var wifi = (WiFiSelectionPage)navigation.CurrentPage;
            Console.WriteLine($"Gateway found and session opened: {Statuses(page)}");
            foreach (var network in wifi.AvailableWiFiAccessPoints)
            {
                // The -10 left-aligns each SSID in ten columns; the color is printed as hex.
                Console.WriteLine($"  {network.Ssid,-10} {network.Rssi} dBm {(network.IsSecured ? "locked" : "open")} {network.WifiSignalStrengthColor.ToHex()}");
            }

            // Setting the selection in the page's only CollectionView acts as the user's pick and
            // brings up the password popup.
            wifi.GetVisualTreeDescendants().OfType<CollectionView>().Single().SelectedItem = wifi.AvailableWiFiAccessPoints.Single(n => n.Ssid == "HomeWiFi");
            await Phone.Until(() => phone.Popups.Count == 2);
            phone.Popups[1].FindByName<SelneNix.Controls.NeoControls.PasswordEntry>("PasswordEntry").Text = password;
            Phone.Tap(phone.Popups[1], "Ok");

            // The result popup gets up to 60000 ms, since the gateway first joins the network and
            // checks internet access.
            await Phone.Until(() => phone.Popups.Count == 3, 60000);
            Console.WriteLine($"Popup: \"{Message(phone.Popups[2])}\"; {Statuses(page)}; gateway on {gateway.ConnectedNetwork?.Ssid ?? "no network"}");
            // Dismissing by tapping outside ends the flow and returns to the web view page.
            phone.Popups[2].OnDismissedByTappingOutsideOfPopup();
            await Phone.Until(() => navigation.CurrentPage is WebViewPage);
            Console.WriteLine($"Closed: back on {navigation.CurrentPage.GetType().Name}; pairings reported: " +
                string.Join(", ", signIn.LastBlePairings.Values.Select(p => $"{p.GatewaySerialNumber} internet {p.Status}, Wi-Fi {p.Rssi} dBm")));
        }

        /// <summary>
        /// Text of a popup's MessageLabel.
        /// </summary>
        private static string Message(Popup popup) => popup.FindByName<Label>("MessageLabel").Text;

        /// <summary>
        /// Current status of every IsmStatusIndicator on the page, space-separated in visual tree
        /// order.
        /// </summary>
        private static string Statuses(EspProvisioningPage page) => string.Join(" ", page.GetVisualTreeDescendants().OfType<IsmStatusIndicator>().Select(i => i.CurrentStatus));
    }
}
