/*
 * Keeps the device's terminal identity: registers the device with the authentication server, saves
 * the returned ID and transaction key in configuration, and holds them as CurrentTerminal.
 * LoadCurrentTerminal restores that identity from configuration without contacting the server. It
 * is a lazily created singleton shared by the login and security code.
 */
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using QuataTec;
using SelneNix.Configuration;
using SelneNix.Platforms;
using SelneNix.Utils;
using ObroTor.Security;
using Microsoft.Maui.Devices;

namespace SelneNix.Services;

public class TerminalService
{
    private static readonly Lazy<TerminalService> _instance =
        new(() => new TerminalService());

    private TerminalService()
    { }

    public static TerminalService Instance => _instance.Value;

    public ITerminal? CurrentTerminal { get; private set; }

    /// <summary>
    /// Returns false when no authentication URL is configured or the answer lacks success, an ID or
    /// a key; exceptions from the remote call are not caught here.
    /// </summary>
    public bool TryRegister()
    {
        var mauiTransactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
        if (mauiTransactionConfiguration?.ApplicationAuthenticationUrl is null)
        {
            return false;
        }

        var client = TerminalRemoteClientFactory.MakeRemoteClient(mauiTransactionConfiguration.ApplicationAuthenticationUrl);

        var terminalRegisterResult = client.RegisterTerminal(GetCurrentTerminal());

        if (terminalRegisterResult.State != SyleTra.Controller.TerminalForm.TerminalRegisterResultState.Success
            || string.IsNullOrWhiteSpace(terminalRegisterResult.TerminalId)
            || string.IsNullOrWhiteSpace(terminalRegisterResult.TerminalTransactionKey))
        { return false; }

        // Saving before setting CurrentTerminal lets a later start find the same terminal through
        // LoadCurrentTerminal.
        var terminalInfo = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
        terminalInfo.TerminalTransactionKey = terminalRegisterResult.TerminalTransactionKey;
        terminalInfo.TerminalId             = terminalRegisterResult.TerminalId;
        ConfigurationProvider.Instance.SaveConfiguration<TerminalTransactionConfiguration>();

        CurrentTerminal = new MauiTerminal(terminalRegisterResult.TerminalId, terminalRegisterResult.TerminalTransactionKey);
        return true;
    }

    public void LoadCurrentTerminal()
    {
        var terminalInfo = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
        // Needs both values; if either is blank, CurrentTerminal keeps its previous value.
        if (string.IsNullOrWhiteSpace(terminalInfo.TerminalId) == false
            && string.IsNullOrWhiteSpace(terminalInfo.TerminalTransactionKey) == false)
        {
            CurrentTerminal = new MauiTerminal(terminalInfo.TerminalId, terminalInfo.TerminalTransactionKey);
        }
    }

    /// <summary>
    /// Only the major OS version is sent, so 14.1 becomes 14, and the Android ID is sent only as
    /// the fingerprint SecurityHelper computes from it.
    /// </summary>
    private PrirerenStdDatabase.Service.Applications.Models.Terminal GetCurrentTerminal()
    {
        return new()
        {
            Manufacturer = DeviceInfo.Manufacturer,
            Model = DeviceInfo.Model,
            OperatingSystem = PrirerenStdEnumConverter.ConvertToOperatingSystem(DeviceInfo.Platform),
            OperatingSystemVersion = DeviceInfo.Version.Major,
            TerminalPrint = new SecurityHelper(true).ComputeSha256Encoded(PrirerenDeviceInfo.Uuid)
        };
    }
}
