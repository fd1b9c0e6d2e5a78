using System.Text;
using System.Text.Json;
using Espressif;
using Google.Protobuf;
using InTheHand.Bluetooth;
using MauiEspProvisioning.Listeners;
using MauiEspProvisioning.Security;
using Microsoft.Maui.ApplicationModel;
using NLog;
using PrirerenStd.Provisioning.Models;

namespace MauiEspProvisioning;

/// <summary>
/// An ESP32 running Espressif's Wi-Fi provisioning over Bluetooth LE (protocomm): its GATT service holds one
/// characteristic per endpoint, named by its user description (proto-ver, prov-session, prov-scan, prov-config, and the
/// gateway's internet-check); a request is written to it and the answer read back. The session is opened on first use
/// with the security scheme the device tells in proto-ver (as Espressif's library does; the one given is used when the
/// device tells none); security 1 is spoken, and once it is open every message but proto-ver's is encrypted.
/// Results come back through the listeners, on the main thread.
/// </summary>
public class EspDevice
{
    private const int ScanResultsPerRequest = 4;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly Dictionary<string, GattCharacteristic> _endpoints = [];

    private readonly SemaphoreSlim _exchange = new(1, 1);

    private readonly bool _isInternetCheckNeeded;

    private EspConstants.SecurityType _securityType;

    private Sec1Cipher? _session;

    /// <param name="isInternetCheckNeeded">Whether the device is asked to check its internet access once provisioned:
    /// the connection is then kept for it, else closed when the device has joined its network.</param>
    public EspDevice(EspContext context, EspConstants.TransportType transportType, EspConstants.SecurityType securityType, bool isInternetCheckNeeded)
    {
        if (transportType != EspConstants.TransportType.TRANSPORT_BLE)
        {
            throw new NotSupportedException($"Transport {transportType}");
        }

        _securityType = securityType;
        _isInternetCheckNeeded = isInternetCheckNeeded;
    }

    public BluetoothDevice BluetoothDevice { get; set; } = null!;

    public BluetoothUuid PrimaryServiceUuid { get; set; }

    /// <summary>
    /// The device's proof of possession, when it asks for one.
    /// </summary>
    public string? ProofOfPossession { get; set; }

    /// <summary>
    /// Connects to the device and finds its endpoints and its security scheme. A failure is logged: the session,
    /// opened on first use, reports it.
    /// </summary>
    public async Task ConnectToDevice()
    {
        try
        {
            if (!BluetoothDevice.Gatt.IsConnected)
            {
                await BluetoothDevice.Gatt.ConnectAsync();
            }

            _session = null;
            var service = (await BluetoothDevice.Gatt.GetPrimaryServicesAsync(PrimaryServiceUuid)).Single();
            foreach (var characteristic in await service.GetCharacteristicsAsync())
            {
                if (await characteristic.GetDescriptorAsync(0x2901) is { } description)
                {
                    _endpoints[Encoding.UTF8.GetString(await description.ReadValueAsync())] = characteristic;
                }
            }

            using var version = JsonDocument.Parse(await Exchange("proto-ver", "ESP"u8.ToArray(), false));
            if (version.RootElement.GetProperty("prov").TryGetProperty("sec_ver", out var securityVersion))
            {
                _securityType = (EspConstants.SecurityType)securityVersion.GetInt32();
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, $"Connection to {BluetoothDevice.Name} failed");
        }
    }

    /// <summary>
    /// Has the device scan the Wi-Fi networks around it; the networks come strongest first.
    /// </summary>
    public void ScanNetworks(WiFiScanListener listener) => Run(async () =>
    {
        if (!await OpenSession())
        {
            OnMainThread(() => listener.OnWiFiScanFailed(new Exception("Failed to create session")));
            return;
        }

        try
        {
            await Scan(new WiFiScanPayload { Msg = WiFiScanMsgType.TypeCmdScanStart, CmdScanStart = new CmdScanStart { Blocking = true, PeriodMs = 120 } });
        }
        catch (Exception ex)
        {
            OnMainThread(() => listener.OnWiFiScanFailed(new Exception("Failed to send scan command", ex)));
            return;
        }

        try
        {
            var count = (await Scan(new WiFiScanPayload { Msg = WiFiScanMsgType.TypeCmdScanStatus, CmdScanStatus = new CmdScanStatus() })).RespScanStatus.ResultCount;
            var accessPoints = new List<WiFiAccessPoint>();
            for (uint start = 0; start < count; start += ScanResultsPerRequest)
            {
                var request = new CmdScanResult { StartIndex = start, Count = Math.Min(ScanResultsPerRequest, count - start) };
                var results = await Scan(new WiFiScanPayload { Msg = WiFiScanMsgType.TypeCmdScanResult, CmdScanResult = request });
                accessPoints.AddRange(results.RespScanResult.Entries.Select(e => new WiFiAccessPoint { Ssid = e.Ssid.ToStringUtf8(), Rssi = e.Rssi, Security = e.Auth }));
            }

            OnMainThread(() => listener.OnWifiListReceived(accessPoints));
        }
        catch (Exception ex)
        {
            OnMainThread(() => listener.OnWiFiScanFailed(new Exception("Failed to get WiFi Networks", ex)));
        }
    });

    /// <summary>
    /// Sends the network's credentials to the device, has it apply them, and follows its Wi-Fi status until it has
    /// joined the network or failed to.
    /// </summary>
    public void Provision(string ssid, string passphrase, ProvisionListener listener) => Run(async () =>
    {
        if (!await OpenSession())
        {
            OnMainThread(() => listener.CreateSessionFailed(new Exception("Failed to create session")));
            return;
        }

        var credentials = new CmdSetConfig { Ssid = ByteString.CopyFromUtf8(ssid), Passphrase = ByteString.CopyFromUtf8(passphrase) };
        if (!await Step(new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeCmdSetConfig, CmdSetConfig = credentials }, r => r.RespSetConfig?.Status,
                listener.WifiConfigSent, listener.WifiConfigFailed, "Failed to send WiFi credentials to device")
            || !await Step(new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeCmdApplyConfig, CmdApplyConfig = new CmdApplyConfig() }, r => r.RespApplyConfig?.Status,
                listener.WifiConfigApplied, listener.WifiConfigApplyFailed, "Failed to apply WiFi credentials"))
        {
            return;
        }

        // The device takes some time to join the network: its status says Connecting until then.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        RespGetStatus status;
        do
        {
            await Task.Delay(500);
            try
            {
                status = (await Config(new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeCmdGetStatus, CmdGetStatus = new CmdGetStatus() })).RespGetStatus;
            }
            catch (Exception ex)
            {
                OnMainThread(() => listener.OnProvisioningFailed(new Exception("Failed to get WiFi status", ex)));
                return;
            }
        }
        while (status.StaState == WifiStationState.Connecting && DateTime.UtcNow < deadline);

        if (status.StaState == WifiStationState.Connected)
        {
            if (!_isInternetCheckNeeded)
            {
                BluetoothDevice.Gatt.Disconnect();
            }

            OnMainThread(listener.DeviceProvisioningSuccess);
            return;
        }

        var reason = status.StaState == WifiStationState.Disconnected ? ProvisionFailureReason.DeviceDisconnected
            : status.StateCase != RespGetStatus.StateOneofCase.FailReason ? ProvisionFailureReason.Unknown
            : status.FailReason == WifiConnectFailedReason.AuthError ? ProvisionFailureReason.AuthFailed : ProvisionFailureReason.NetworkNotFound;
        OnMainThread(() => listener.ProvisioningFailedFromDevice(reason));
    });

    /// <summary>
    /// Asks the provisioned device to check its internet access (internet-check endpoint: the status flags it found, in
    /// decimal); success when it found nothing but Success.
    /// </summary>
    public void SendInternetTestSignal(ProvisionListener listener) => Run(async () =>
    {
        InternetVerificationStatus status;
        try
        {
            status = (InternetVerificationStatus)int.Parse(Encoding.ASCII.GetString(await Exchange("internet-check", "check"u8.ToArray(), true)));
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Internet check failed");
            status = InternetVerificationStatus.BluetoothCommunicationFailure;
        }

        OnMainThread(() =>
        {
            if (status == InternetVerificationStatus.Success) listener.InternetVerificationSuccess(status);
            else listener.InternetVerificationFailure(status);
        });
    });

    private static void Run(Func<Task> work) => _ = Task.Run(work);

    private static void OnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

    /// <summary>
    /// Security 1's handshake: the X25519 public keys are exchanged, then each side proves the shared key by encrypting
    /// the other's public key.
    /// </summary>
    private async Task<bool> OpenSession()
    {
        if (_session != null)
        {
            return true;
        }

        try
        {
            if (_securityType != EspConstants.SecurityType.SECURITY_1)
            {
                throw new NotSupportedException($"Security {_securityType}");
            }

            var privateKey = Sec1Cipher.NewPrivateKey();
            var publicKey = Sec1Cipher.PublicKey(privateKey);
            var response0 = (await SessionStep(new Sec1Payload { Msg = Sec1MsgType.Session0Command, Sc0 = new SessionCmd0 { ClientPubkey = ByteString.CopyFrom(publicKey) } })).Sr0;
            var devicePublicKey = response0.DevicePubkey.ToByteArray();
            var cipher = new Sec1Cipher(Sec1Cipher.SharedKey(privateKey, devicePublicKey, ProofOfPossession), response0.DeviceRandom.ToByteArray());
            var verify = ByteString.CopyFrom(cipher.Crypt(devicePublicKey));
            var response1 = (await SessionStep(new Sec1Payload { Msg = Sec1MsgType.Session1Command, Sc1 = new SessionCmd1 { ClientVerifyData = verify } })).Sr1;
            if (!cipher.Crypt(response1.DeviceVerifyData.ToByteArray()).SequenceEqual(publicKey))
            {
                throw new InvalidDataException("The device did not prove the session key");
            }

            _session = cipher;
            return true;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, $"Session with {BluetoothDevice.Name} failed");
            return false;
        }
    }

    private async Task<Sec1Payload> SessionStep(Sec1Payload payload)
    {
        var request = new SessionData { SecVer = SecSchemeVersion.SecScheme1, Sec1 = payload };
        var response = SessionData.Parser.ParseFrom(await Exchange("prov-session", request.ToByteArray(), false)).Sec1;
        var status = response?.Sr0?.Status ?? response?.Sr1?.Status;
        return status == Status.Success ? response! : throw new InvalidDataException($"Session answer: {status}");
    }

    private async Task<WiFiScanPayload> Scan(WiFiScanPayload request)
    {
        var response = WiFiScanPayload.Parser.ParseFrom(await Exchange("prov-scan", request.ToByteArray(), true));
        return response.Status == Status.Success ? response : throw new InvalidDataException($"Scan answer: {response.Status}");
    }

    private async Task<WiFiConfigPayload> Config(WiFiConfigPayload request)
    {
        return WiFiConfigPayload.Parser.ParseFrom(await Exchange("prov-config", request.ToByteArray(), true));
    }

    /// <summary>
    /// One configuration step: done when the device answers Success, else failed with the message.
    /// </summary>
    private async Task<bool> Step(WiFiConfigPayload request, Func<WiFiConfigPayload, Status?> status, Action done, Action<Exception> failed, string message)
    {
        try
        {
            var answer = status(await Config(request));
            if (answer != Status.Success)
            {
                throw new InvalidDataException($"Configuration answer: {answer}");
            }
        }
        catch (Exception ex)
        {
            OnMainThread(() => failed(new Exception(message, ex)));
            return false;
        }

        OnMainThread(done);
        return true;
    }

    /// <summary>
    /// Writes the request to the endpoint and reads its answer, one exchange at a time (the session's key stream
    /// follows them in order).
    /// </summary>
    private async Task<byte[]> Exchange(string endpoint, byte[] request, bool encrypted)
    {
        await _exchange.WaitAsync();
        try
        {
            var characteristic = _endpoints.GetValueOrDefault(endpoint) ?? throw new InvalidOperationException($"No endpoint {endpoint}");
            var session = encrypted ? _session ?? throw new InvalidOperationException("No session") : null;
            await characteristic.WriteValueWithResponseAsync(session?.Crypt(request) ?? request);
            var answer = await characteristic.ReadValueAsync();
            return session?.Crypt(answer) ?? answer;
        }
        finally
        {
            _exchange.Release();
        }
    }
}
