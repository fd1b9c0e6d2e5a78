using Microsoft.Maui.Hosting;
using PhoneDevice;
using PrirerenStd.Configuration;
using SelneNix.Configuration;
using SelneNix.Services;
using SignInApi;

namespace Examples
{
    /// <summary>
    /// 003: the app signs a user in through the sign-in service stand-in, doing the phone's part as a host would
    /// (device, security providers, configuration). In order: the terminal registered, a user registered, logged in,
    /// refused with a wrong password, a reset password sent, logged out, and a missing authentication URL reported.
    /// The salt secret comes from PRIREREN_SALT_SECRET and the public key from PRIREREN_PUBLIC_TRANSACTION_KEY; the
    /// stand-in starts in-process unless PRIREREN_SIGNIN_URL names a running one (serving the endpoint "userApp_example").
    /// Arguments: mail password.
    /// </summary>
    public static class SelneNixExample
    {
        public static Task Run(string[] args)
        {
            string mail = args.Length > 0 ? args[0] : "user@example.com", password = args.Length > 1 ? args[1] : "password";
            string url = Environment.GetEnvironmentVariable("PRIREREN_SIGNIN_URL") ?? string.Empty;
            using var standIn = url.Length == 0 ? SignInStandIn.Start(0, new Dictionary<string, string> { ["userApp_example"] = "https://app.example/" }) : null;

            new PhoneDeviceInfo().Install("example-device-id");
            MauiApp.CreateBuilder().UseSelneNix()
                .UsePublicTransactionKey(Environment.GetEnvironmentVariable("PRIREREN_PUBLIC_TRANSACTION_KEY") ?? throw new InvalidOperationException("Set PRIREREN_PUBLIC_TRANSACTION_KEY"));
            var transaction = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
            transaction.ApplicationAuthenticationUrl = standIn?.Url ?? url;
            transaction.ApplicationEndpointId = "userApp_example";

            var service = BlazorApplicationService.Instance;
            Console.WriteLine($"Can auto-login before any login: {service.CanAutoLogin()}");
            var terminal = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
            Console.WriteLine($"Terminal registered: id {terminal.TerminalId}, key {terminal.TerminalTransactionKey}, current terminal {TerminalService.Instance.CurrentTerminal?.Id}");
            Console.WriteLine($"Register {mail}: {service.TryRegister(mail, password)}");
            service.Logout();
            Console.WriteLine($"Login: {service.TryLogin(mail, password)}");
            var user = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();
            Console.WriteLine($"User: {user.Mail}, token {user.Token}, application {user.ApplicationUrl}; can auto-login: {service.CanAutoLogin()}");
            Console.WriteLine($"Login with a wrong password: {service.TryLogin(mail, password + "-wrong")}");
            Console.WriteLine($"Reset password: {service.TrySendResetPassword(mail)}" + (standIn == null ? string.Empty : $", mails sent: {string.Join(", ", standIn.ResetMailsSent)}"));
            service.Logout();
            Console.WriteLine($"Logout: token {user.Token ?? "null"}, can auto-login: {service.CanAutoLogin()}");
            transaction.ApplicationAuthenticationUrl = null;
            Console.WriteLine($"Login without an authentication URL: {service.TryLogin(mail, password)}");
            return Task.CompletedTask;
        }
    }
}
