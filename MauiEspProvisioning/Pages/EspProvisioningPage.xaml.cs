/*
 * Runs a step-by-step Wi-Fi setup of an ESP device over Bluetooth Low Energy, showing each step on
 * its own status indicator and ending with a popup. The start handler checks permissions and
 * Bluetooth availability, lets the user pick a device, waits for its GATT connection, requires
 * exactly one long-UUID primary service, builds an EspDevice, then pushes a WiFiSelectionPage.
 * When that page reports a network, OnWiFiSelected sends the credentials through a
 * ProvisionListener. The listener's callbacks set local flags that a polling loop waits on, and an
 * optional internet test is handled the same way. The result is then reported to a remote pairing
 * service and ProvisioningFinished is raised. Reset runs at the start of each attempt because the
 * indicators and the selection flag carry over between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using InTheHand.Bluetooth;
using PrirerenStd.Configuration;
using PrirerenStd.I18n;
using PrirerenStd.Provisioning.Models;
using PrirerenStd.Service.RemoteClient;
using SelneNix.Controls.Popup;
using SelneNix.Platforms.Permissions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using MauiEspProvisioning.Listeners;
using MauiEspProvisioning.I18nText;
using NLog;
using static SelneNix.Controls.IsmStatusIndicator;

namespace MauiEspProvisioning.Pages;

[INotifyPropertyChanged]
public partial class EspProvisioningPage : ContentPage
{
    /// <summary>
    /// Used only to record exceptions caught in SetLastBlePairing.
    /// </summary>
    private Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Each string field holds a localized text. The ObservableProperty attribute generates a
    /// public property with change notification, such as StartProvisioningText, which ReloadI18N
    /// assigns and the popups read.
    /// </summary>
    [ObservableProperty] private string _startProvisioningText;
    [ObservableProperty] private string _checkPermissionsText;
    [ObservableProperty] private string _selectDeviceText;
    [ObservableProperty] private string _deviceConnectionText;
    [ObservableProperty] private string _wiFiScanText;
    [ObservableProperty] private string _sendWiFiConfigurationText;
    [ObservableProperty] private string _applyWiFiConfigurationText;
    [ObservableProperty] private string _confirmWiFiConfigurationText;
    [ObservableProperty] private string _checkInternetConfigurationText;
    [ObservableProperty] private string _successText;
    [ObservableProperty] private string _noPermissionText;
    [ObservableProperty] private string _notAvailableText;
    [ObservableProperty] private string _noDeviceFoundText;
    [ObservableProperty] private string _deviceNotInitializedText;
    [ObservableProperty] private string _provisioningFailedText;
    [ObservableProperty] private string _failedToCreateSession;
    [ObservableProperty] private string _failedToSendScanCommand;
    [ObservableProperty] private string _failedToGetWiFiNetworks;
    [ObservableProperty] private string _failedToSendCredentials;
    [ObservableProperty] private string _failedToApplyCredentials;
    [ObservableProperty] private string _internetVerificationFailedText;
    [ObservableProperty] private string _ntpErrorText;
    [ObservableProperty] private string _httpRequestErrorText;
    [ObservableProperty] private string _mqttCommunicationErrorText;
    [ObservableProperty] private string _bluetoothCommunicationFailureText;
    [ObservableProperty] private string _internalErrorText;
    [ObservableProperty] private string _unknownErrorText;
    [ObservableProperty] private string _failedToGetWiFiStatus;
    [ObservableProperty] private string _acceptContactAccessText;
    [ObservableProperty] private string _authFailed;
    [ObservableProperty] private string _networkNotFound;
    [ObservableProperty] private string _deviceDisconnected;
    [ObservableProperty] private string _tryAgainText;
    [ObservableProperty] private string _bluetoothDeviceToChooseText;
    [ObservableProperty] private string _wrongPeripheriqueText;
    [ObservableProperty] private string _errorListText;
    [ObservableProperty] private string _deleteBluetoothText;
    [ObservableProperty] private string _wrongNumberOfServicesText;
    [ObservableProperty] private string _blePushResetButtonText;
    /// <summary>
    /// Upper bound on how long OnWiFiSelected polls for a provisioning callback. With a 200 ms poll
    /// step that is about 150 checks.
    /// </summary>
    private readonly TimeSpan _provisioningTimeOut = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Same bound for the internet test after provisioning succeeded. 15 s at 200 ms gives about 75
    /// checks.
    /// </summary>
    private readonly TimeSpan _internetVerificationTimeOut = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Limit for the GATT connection poll in the start handler. It is measured from just before
    /// ConnectAsync, so the initial 1 s pause counts toward it.
    /// </summary>
    private readonly TimeSpan _bleConnectionTimeOut = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Set only after a connection and session succeed. OnWiFiSelected refuses to continue while it
    /// is null.
    /// </summary>
    private EspDevice? _currentDevice;
    /// <summary>
    /// Set when a network is picked and cleared by Reset. OnWifiUnloaded reads it to tell a chosen
    /// network from a page closed without one.
    /// </summary>
    private bool _wifiIsSelected;
    /// <summary>
    /// Raised with true whenever Wi-Fi provisioning itself succeeded, even if the later internet
    /// test failed, and with false otherwise. It is not raised for failures that happen before a
    /// network is selected.
    /// </summary>
    public event Action<bool> ProvisioningFinished;
    /// <summary>
    /// RSSI reported with the chosen network, kept so SetLastBlePairing can send it. It stays 0
    /// until a network has been selected.
    /// </summary>
    private int _rssi;
    /// <summary>
    /// Serial expected on the device. When non-empty, the user is told which device to pick, and it
    /// is compared with the device name after a failed connection. It is also sent with the pairing
    /// report.
    /// </summary>
    private string _gatewaySn;
    /// <summary>
    /// Controls whether the internet indicator and label are shown and whether OnWiFiSelected runs
    /// the internet test. It is also passed into the EspDevice.
    /// </summary>
    private readonly bool _isInternetCheckNeeded;

    /// <summary>
    /// The parameterless form passes a fixed serial and turns the internet check on.
    /// </summary>
    public EspProvisioningPage() : this("PC-B-60", true)
    {
    }

    /// <summary>
    /// The Retry button starts hidden, and the internet-check row is hidden when the check is not
    /// needed. Texts are loaded once here, through ReloadI18N.
    /// </summary>
    public EspProvisioningPage(string gatewaySerialNumber, bool isInternetCheckNeeded)
    {
        InitializeComponent();
        CheckInternetIsmStatusIndicator.IsVisible = isInternetCheckNeeded;
        CheckInternetLabel.IsVisible = isInternetCheckNeeded;
        _gatewaySn = gatewaySerialNumber;
        _isInternetCheckNeeded = isInternetCheckNeeded;
        RetryButton.IsVisible = false;
        ReloadI18N();
    }

    /// <summary>
    /// The first nine texts go through Translate with a key name and the current culture's
    /// language. The rest are read from typed properties of the MauiEspProvisioningText object
    /// returned by GetText.
    /// </summary>
    private void ReloadI18N()
    {
        StartProvisioningText = Translate(nameof(MauiEspProvisioningText.BlePairing_StartProvisioning));
        CheckPermissionsText = Translate(nameof(MauiEspProvisioningText.BlePairing_CheckPermission));
        SelectDeviceText = Translate(nameof(MauiEspProvisioningText.BlePairing_SelectDevice));
        DeviceConnectionText = Translate(nameof(MauiEspProvisioningText.BlePairing_DeviceConnection));
        WiFiScanText = Translate(nameof(MauiEspProvisioningText.BlePairing_WiFiScan));
        SendWiFiConfigurationText = Translate(nameof(MauiEspProvisioningText.BlePairing_SendWiFiConfiguration));
        ApplyWiFiConfigurationText = Translate(nameof(MauiEspProvisioningText.BlePairing_ApplyWiFiConfiguration));
        TryAgainText = Translate(nameof(MauiEspProvisioningText.TryAgain));
        AcceptContactAccessText = Translate(nameof(MauiEspProvisioningText.AcceptContactAccess));
        ConfirmWiFiConfigurationText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairing_ConfirmWiFiConfiguration;
        CheckInternetConfigurationText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairing_CheckInternetConfiguration;
        InternetVerificationFailedText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed;
        NtpErrorText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_NtpError;
        BluetoothCommunicationFailureText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_BluetoothCommunicationFailure;
        HttpRequestErrorText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_HttpRequestError;
        MqttCommunicationErrorText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_MqttCommunicationError;
        InternalErrorText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_InternalError;
        UnknownErrorText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_InternetVerificationFailed_Unkown;
        BlePushResetButtonText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_PushResetButton;
        SuccessText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairing_Success;
        NoPermissionText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairingError_NoPermission;
        NotAvailableText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairingError_NotAvailable;
        NoDeviceFoundText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairingError_NoDeviceFound;
        DeviceNotInitializedText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairingError_DeviceNotInitialized;
        ProvisioningFailedText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
            .BlePairingError_ProvisioningFailed;
        FailedToCreateSession =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToCreateSession;
        FailedToSendScanCommand =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToSendScanCommand;
        FailedToGetWiFiNetworks =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToGetWiFiNetworks;
        FailedToSendCredentials =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToSendCredentials;
        FailedToApplyCredentials =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToApplyCredentials;
        FailedToGetWiFiStatus =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BlePairingEspError_FailedToGetWiFiStatus;
        AuthFailed =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .ProvisionFailureReason_AuthFailed;
        NetworkNotFound =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .ProvisionFailureReason_NetworkNotFound;
        DeviceDisconnected =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .ProvisionFailureReason_DeviceDisconnected;
        BluetoothDeviceToChooseText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .BluetoothDeviceToChoose;
        WrongPeripheriqueText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .WrongPeripherique;
        DeleteBluetoothText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .DeleteBluetooth;
        ErrorListText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .ErrorList;
        WrongNumberOfServicesText =
            SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>()
                .WrongNumberOfServices;
    }

    /// <summary>
    /// Looks up a key of the MauiEspProvisioningText group for the two-letter ISO language code of
    /// the current culture, e.g. "fr" for a French culture.
    /// </summary>
    private string Translate(string key) => SimpleI18nProvider.Instance.TranslateText(
        System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
        nameof(MauiEspProvisioningText), key);

    /// <summary>
    /// Sets every indicator back to Unknown, clears the selection flag and hides both buttons. Each
    /// later step that ends the run shows RetryButton again.
    /// </summary>
    private void Reset()
    {
        StartButton.IsVisible = false;
        RetryButton.IsVisible = false;
        _wifiIsSelected = false;
        PermissionIsmStatusIndicator.CurrentStatus = Status.Unknown;
        SelectDeviceIsmStatusIndicator.CurrentStatus = Status.Unknown;
        ConnectionIsmStatusIndicator.CurrentStatus = Status.Unknown;
        ScanIsmStatusIndicator.CurrentStatus = Status.Unknown;
        SendConfigIsmStatusIndicator.CurrentStatus = Status.Unknown;
        ApplyConfigIsmStatusIndicator.CurrentStatus = Status.Unknown;
        CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Unknown;
        CheckInternetIsmStatusIndicator.CurrentStatus = Status.Unknown;
    }

    /// <summary>
    /// async void because it is an event handler. Steps run in order, and each failure path marks
    /// its indicator Error, shows Retry and a popup, then returns, so later indicators stay
    /// Unknown.
    /// </summary>
    private async void StartButton_OnClicked(object? sender, EventArgs e)
    {
        Reset();
        PermissionIsmStatusIndicator.CurrentStatus = Status.Pending;
        // The status is checked before requesting, so the system prompt appears only when access
        // is not already granted. A request that is still not granted ends the run.
        var status = await Permissions.CheckStatusAsync<BlueToothPermissions>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<BlueToothPermissions>();
        }

        if (status != PermissionStatus.Granted)
        {
            PermissionIsmStatusIndicator.CurrentStatus = Status.Error;
            RetryButton.IsVisible = true;
            await this.ShowPopupMessageAsync(NoPermissionText);
            return;
        }

        // An exception from the availability check is handled exactly like Bluetooth being off.
        try
        {
            var isEnabled = await Bluetooth.GetAvailabilityAsync();
            if (!isEnabled)
            {
                PermissionIsmStatusIndicator.CurrentStatus = Status.Error;
                await this.ShowPopupMessageAsync(NotAvailableText);
                RetryButton.IsVisible = true;
                return;
            }
        }
        catch (Exception)
        {
            PermissionIsmStatusIndicator.CurrentStatus = Status.Error;
            await this.ShowPopupMessageAsync(NotAvailableText);
            RetryButton.IsVisible = true;
            return;
        }

        PermissionIsmStatusIndicator.CurrentStatus = Status.Success;
        SelectDeviceIsmStatusIndicator.CurrentStatus = Status.Pending;

        if (!string.IsNullOrEmpty(_gatewaySn))
        {
            await this.ShowPopupMessageAsync($"{BluetoothDeviceToChooseText} '{_gatewaySn}'", true);
        }

        // A null result, meaning no device was picked, marks device selection failed.
        var bleDevice = await Bluetooth.RequestDeviceAsync();
        await Task.Delay(100);
        if (bleDevice == null)
        {
            await this.ShowPopupMessageAsync(NoDeviceFoundText);
            SelectDeviceIsmStatusIndicator.CurrentStatus = Status.Error;
            RetryButton.IsVisible = true;
            return;
        }

        SelectDeviceIsmStatusIndicator.CurrentStatus = Status.Success;
        ConnectionIsmStatusIndicator.CurrentStatus = Status.Pending;

        // Drops an existing connection and waits a second, so the connection below starts from a
        // disconnected state.
        if (bleDevice.Gatt.IsConnected)
        {
            bleDevice.Gatt.Disconnect();
            await Task.Delay(1000);
        }

        var startTime = DateTime.UtcNow;
        // The connect call is not awaited; IsConnected is polled instead. After a 1 s pause it is
        // checked every 500 ms until connected or more than 15 s have passed since startTime. For
        // example, a device that connects at 2.3 s is first seen at the 2.5 s check.
        bleDevice.Gatt.ConnectAsync();
        await Task.Delay(1000);
        while (!bleDevice.Gatt.IsConnected)
        {
            if (DateTime.UtcNow - startTime > _bleConnectionTimeOut) break;
            await Task.Delay(500);
        }

        // With a serial, a device whose name differs gets the wrong-device hint, and a matching
        // name gets the delete-pairing text. Without a serial, both hints are shown as a list.
        if (!bleDevice.Gatt.IsConnected)
        {
            ConnectionIsmStatusIndicator.CurrentStatus = Status.Error;

            if (!string.IsNullOrEmpty(_gatewaySn))
            {
                if (bleDevice.Gatt.Device.Name != _gatewaySn)
                {
                    await this.ShowPopupMessageAsync($"{WrongPeripheriqueText}. {BluetoothDeviceToChooseText} '{_gatewaySn}'");
                }
                else
                {
                    await this.ShowPopupMessageAsync(DeleteBluetoothText);
                }
            }
            else
            {
                await this.ShowPopupMessageAsync($"{ErrorListText}\n" +
                                                 $"-{WrongPeripheriqueText}.\n" +
                                                 $"-{DeleteBluetoothText}.");
            }

            RetryButton.IsVisible = true;
            return;
        }

        try
        {
            // Keeps only services whose UUID text is longer than 10 characters and demands exactly
            // one, disconnecting otherwise. The count found, e.g. 0 or 2, is appended to the
            // message.
            var services = await bleDevice.Gatt.GetPrimaryServicesAsync();
            services = services.Where(v => v.Uuid.ToString().Length > 10).ToList();
            if (services.Count != 1)
            {
                bleDevice.Gatt.Disconnect();
                await this.ShowPopupMessageAsync($"{WrongNumberOfServicesText} : {services.Count}");
                ConnectionIsmStatusIndicator.CurrentStatus = Status.Error;
                RetryButton.IsVisible = true;
                return;
            }

            var gattService = services[0];
            // Builds the device with BLE transport and SECURITY_0, then hands it the picked device
            // and the UUID of the single remaining service before opening the session. Any
            // exception in this try block, including from the service query, is reported as a
            // failed session.
            _currentDevice = new EspDevice(new EspContext(), EspConstants.TransportType.TRANSPORT_BLE,
                EspConstants.SecurityType.SECURITY_0, _isInternetCheckNeeded);
            _currentDevice.BluetoothDevice = bleDevice;
            _currentDevice.PrimaryServiceUuid = gattService.Uuid;

            await _currentDevice.ConnectToDevice();
        }
        catch (Exception)
        {
            ConnectionIsmStatusIndicator.CurrentStatus = Status.Error;
            RetryButton.IsVisible = true;
            await this.ShowPopupMessageAsync(FailedToCreateSession);
            return;
        }

        ConnectionIsmStatusIndicator.CurrentStatus = Status.Success;
        ScanIsmStatusIndicator.CurrentStatus = Status.Pending;

        // The selection page gets the connected device. Its WiFiSelected callback is moved onto
        // the main thread before OnWiFiSelected runs, since that method updates indicators. The
        // Unloaded handler is attached only after the push completes.
        var page = new WiFiSelectionPage(_currentDevice);
        page.WiFiSelected += (ssid, password, rssi) => MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await OnWiFiSelected(ssid, password, rssi);
        });
        await Navigation.PushAsync(page);
        page.Unloaded += OnWifiUnloaded;
    }

    /// <summary>
    /// Runs when the selection page leaves the screen. If no network was chosen by then, the scan
    /// step is marked failed and Retry appears; after a selection it does nothing.
    /// </summary>
    private void OnWifiUnloaded(object? sender, EventArgs e)
    {
        if (!_wifiIsSelected)
        {
            ScanIsmStatusIndicator.CurrentStatus = Status.Error;
            RetryButton.IsVisible = true;
        }
    }

    /// <summary>
    /// The flag is set first so the unload handler will not mark the scan failed. The device
    /// reports progress through listener callbacks that update indicators and the captured locals
    /// below, which the wait loops poll.
    /// </summary>
    private async Task OnWiFiSelected(string ssid, string password, int rssi)
    {
        _wifiIsSelected = true;
        if (_currentDevice == null)
        {
            await this.ShowPopupMessageAsync(DeviceNotInitializedText);
            return;
        }
        _rssi = rssi;
        ScanIsmStatusIndicator.CurrentStatus = Status.Success;
        SendConfigIsmStatusIndicator.CurrentStatus = Status.Pending;
        // waitingForProvisioning ends the first loop. provisioningSuccess is set only by the final
        // success callback. errorMessage holds the text from whichever failure callback ran last.
        bool waitingForProvisioning = true;
        bool waitingForInternetVerification = true;
        bool provisioningSuccess = false;
        bool internetConnectionSuccess = false;
        var startTime = DateTime.Now;
        string? errorMessage = null;
        // The eight callbacks, in order, are: a failure that marks the send, apply and check steps
        // failed; send success; send failure; apply success; apply failure; a check failure
        // carrying a reason value; check success; and a check failure carrying an exception
        // message.
        _currentDevice.Provision(ssid, password,
            new ProvisionListener(
                (er) =>
                {
                    SendConfigIsmStatusIndicator.CurrentStatus = Status.Error;
                    ApplyConfigIsmStatusIndicator.CurrentStatus = Status.Error;
                    CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Error;
                    errorMessage = er.Message;
                    waitingForProvisioning = false;
                    RetryButton.IsVisible = true;
                },
                () =>
                {
                    SendConfigIsmStatusIndicator.CurrentStatus = Status.Success;
                    ApplyConfigIsmStatusIndicator.CurrentStatus = Status.Pending;
                },
                (er) =>
                {
                    SendConfigIsmStatusIndicator.CurrentStatus = Status.Error;
                    errorMessage = er.Message;
                    waitingForProvisioning = false;
                    RetryButton.IsVisible = true;
                },
                () =>
                {
                    ApplyConfigIsmStatusIndicator.CurrentStatus = Status.Success;
                    CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Pending;
                },
                (er) =>
                {
                    ApplyConfigIsmStatusIndicator.CurrentStatus = Status.Error;
                    errorMessage = er.Message;
                    waitingForProvisioning = false;
                    RetryButton.IsVisible = true;
                },
                (reason) =>
                {
                    CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Error;
                    errorMessage = reason.ToString();
                    waitingForProvisioning = false;
                    RetryButton.IsVisible = true;
                },
                () =>
                {
                    CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Success;
                    waitingForProvisioning = false;
                    provisioningSuccess = true;
                },
                (er) =>
                {
                    CheckProvisioningIsmStatusIndicator.CurrentStatus = Status.Error;
                    errorMessage = er.Message;
                    waitingForProvisioning = false;
                    RetryButton.IsVisible = true;
                }
            ));
        // If no ending callback arrives within 30 s, the loop simply stops. provisioningSuccess is
        // then still false and errorMessage may be null, which leads to the generic failure text.
        // A further 500 ms pause follows before the outcome is read.
        while (waitingForProvisioning && DateTime.Now - startTime < _provisioningTimeOut)
        {
            await Task.Delay(200);
        }
        await Task.Delay(500);

        if (provisioningSuccess)
        {
            if (_isInternetCheckNeeded)
            {
                // The internet test gets a fresh 15 s window. status starts as Unknown and keeps
                // that value if neither callback fires, so a timeout reports Unknown both in the
                // popup and to the pairing service.
                startTime = DateTime.Now;
                CheckInternetIsmStatusIndicator.CurrentStatus = Status.Pending;
                var status = InternetVerificationStatus.Unknown;
                _currentDevice.SendInternetTestSignal(new ProvisionListener(
                    internetVerificationFailure: (internetVerificationStatus) =>
                    {
                        CheckInternetIsmStatusIndicator.CurrentStatus = Status.Error;
                        status = internetVerificationStatus;
                        RetryButton.IsVisible = true;
                        waitingForInternetVerification = false;
                    },
                    internetVerificationSuccess: (internetVerificationStatus) =>
                    {
                        CheckInternetIsmStatusIndicator.CurrentStatus = Status.Success;
                        status = internetVerificationStatus;
                        internetConnectionSuccess = true;
                        waitingForInternetVerification = false;
                        RetryButton.IsVisible = true;
                    }
                ));
                while (waitingForInternetVerification &&
                       DateTime.Now - startTime < _internetVerificationTimeOut)
                {
                    await Task.Delay(200);
                }
                await Task.Delay(500);
                // Either outcome shows a popup and reports status. ProvisioningFinished still
                // receives true, because Wi-Fi provisioning itself succeeded.
                if (!internetConnectionSuccess)
                {
                    CheckInternetIsmStatusIndicator.CurrentStatus = Status.Error;
                    RetryButton.IsVisible = true;
                    await this.ShowPopupMessageAsync(GetInternetFailedText(status));
                }
                else
                {
                    await this.ShowPopupMessageAsync(SuccessText);
                }
                SetLastBlePairing(status);
                ProvisioningFinished?.Invoke(true);
            }
            else
            {
                // Without the internet test, the pairing report records Success.
                SetLastBlePairing(InternetVerificationStatus.Success);
                await this.ShowPopupMessageAsync(SuccessText);
                ProvisioningFinished?.Invoke(true);
                RetryButton.IsVisible = true;
            }
        }
        else
        {
            // Maps the stored error text to a localized message. Empty or whitespace text gives
            // the generic failure text, and an exact, case-sensitive match in the table gives its
            // translation. Any other text is shown as it is: "NetworkNotFound" becomes the
            // NetworkNotFound translation, while "Timeout" would be shown unchanged.
            string getErrorByTextType() {
                
                if (string.IsNullOrWhiteSpace(errorMessage))
                    return ProvisioningFailedText;
                
                var errorTexts = new Dictionary<string, string>
                {
                    {"Failed to create session", FailedToCreateSession},
                    {"Failed to get WiFi Networks", FailedToGetWiFiNetworks},
                    {"Failed to send WiFi credentials to device", FailedToSendCredentials},
                    {"Failed to apply WiFi credentials", FailedToApplyCredentials},
                    {"Failed to get WiFi status", FailedToGetWiFiStatus},
                    {"You must accept contact access", AcceptContactAccessText},
                    {"AuthFailed", AuthFailed},
                    {"NetworkNotFound", NetworkNotFound},
                    {"DeviceDisconnected", DeviceDisconnected},
                    {"Unknown", ProvisioningFailedText}
                };
                
                return errorTexts.GetValueOrDefault(errorMessage, errorMessage);
            }

            // A failure before or during provisioning reports Unknown to the pairing service and
            // raises ProvisioningFinished with false.
            RetryButton.IsVisible = true;
            await this.ShowPopupMessageAsync(getErrorByTextType());
            SetLastBlePairing(InternetVerificationStatus.Unknown);
            ProvisioningFinished?.Invoke(false);
        }
    }

    /// <summary>
    /// Reports the attempt to the remote pairing service with the access token, the serial, the
    /// verification status and the stored RSSI. Both configurations and the client are created
    /// again on each call. Any exception is logged and not rethrown, so the caller goes on to raise
    /// ProvisioningFinished.
    /// </summary>
    private void SetLastBlePairing(InternetVerificationStatus status)
    {
        try
        {
            var blePairingConfiguration = ConfigurationProvider.Instance.GetConfiguration<BlePairingConfiguration>();
            var tokenConfiguration = ConfigurationProvider.Instance.GetConfiguration<PairingAccessTokenConfiguration>();
            var client =
                new PairingRemoteClient(blePairingConfiguration.BlePairingUrl, 5000);
            client.SetLastBlePairing(tokenConfiguration.Token, _gatewaySn, status, _rssi);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Builds the internet-failure message: the failure text, the numeric status and a colon, then
    /// one "- " line per flag set in status, then a blank line and the reset-button hint. Unknown
    /// gets the unknown-error text instead of flag lines.
    /// </summary>
    private string GetInternetFailedText(InternetVerificationStatus status)
    {
        string errorDetail = "";
        if (status == InternetVerificationStatus.Unknown)
        {
            errorDetail += UnknownErrorText;
        }
        else
        {
            // HasFlag is true for each flag bit present, so a combined status lists several
            // causes. The order of these checks sets the line order: with HttpRequestError and
            // NtpError both set, the HTTP line comes first.
            if (status.HasFlag(InternetVerificationStatus.BluetoothCommunicationFailure))
            {
                errorDetail += "- " + BluetoothCommunicationFailureText + "\n";
            }

            if (status.HasFlag(InternetVerificationStatus.HttpRequestError))
            {
                errorDetail += "- " + HttpRequestErrorText + "\n";
            }

            if (status.HasFlag(InternetVerificationStatus.InternalError))
            {
                errorDetail += "- " + InternalErrorText + "\n";
            }

            if (status.HasFlag(InternetVerificationStatus.MqttCommunicationError))
            {
                errorDetail += "- " + MqttCommunicationErrorText + "\n";
            }

            if (status.HasFlag(InternetVerificationStatus.NtpError))
            {
                errorDetail += "- " + NtpErrorText + "\n";
            }
        }

        errorDetail += "\n" + BlePushResetButtonText;
        // The integer value of status is appended directly after the failure text, with no
        // separator.
        return $"{InternetVerificationFailedText}{(int) status} :\n\n{errorDetail}";
    }
}
