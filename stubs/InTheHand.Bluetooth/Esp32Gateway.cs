// Stand-in for an ESP32 gateway in Bluetooth range, running Espressif's Wi-Fi provisioning (ESP-IDF's wifi_provisioning
// manager over BLE): its GATT service holds the protocomm endpoints, each a characteristic named by its user
// description, that take a request written to it and give the answer read from it. It opens security 1 sessions
// (X25519 keys, its proof of possession when it has one, AES-256-CTR), scans the Wi-Fi networks put around it, takes
// and applies station credentials, joins the network when they are right, and tells its station state. Its
// internet-check endpoint reports what the network it joined gives (the flags of InternetVerificationStatus).
using System.Security.Cryptography;
using System.Text;
using Espressif;
using Google.Protobuf;
using MauiEspProvisioning.Security;
using PrirerenStd.Provisioning.Models;

namespace InTheHand.Bluetooth;

/// <summary>
/// A Wi-Fi network around the gateway: open when it has no password; Internet is what an internet check through it finds.
/// </summary>
public sealed record WiFiNetwork(string Ssid, int Rssi, string? Password = null, InternetVerificationStatus Internet = InternetVerificationStatus.Success)
{
    internal byte[] Bssid { get; } = RandomNumberGenerator.GetBytes(6);
}

public sealed class Esp32Gateway : BluetoothDevice
{
    /// <summary>
    /// The provisioning service (the UUID of ESP-IDF's example).
    /// </summary>
    public static readonly Guid ServiceUuid = Guid.Parse("021a9004-0382-4aea-bff4-6b3f1c5adfb4");

    private static readonly string[] EndpointNames = ["prov-scan", "prov-session", "prov-config", "proto-ver", "internet-check"];

    private readonly string? _proofOfPossession;

    private readonly Lock _lock = new();

    private (byte[] DevicePublicKey, byte[] ClientPublicKey, Sec1Cipher Cipher)? _handshake;

    private Sec1Cipher? _session;

    private List<WiFiNetwork> _scanned = [];

    private (string Ssid, string Passphrase)? _credentials;

    private WifiConnectFailedReason? _failReason;

    /// <param name="serialNumber">The gateway's serial number, its Bluetooth name.</param>
    /// <param name="proofOfPossession">The proof of possession its sessions ask for, if any.</param>
    public Esp32Gateway(string serialNumber, string? proofOfPossession = null)
        : base(serialNumber)
    {
        _proofOfPossession = proofOfPossession;
        AddService(new GattService(ServiceUuid, EndpointNames.Select(name => new GattCharacteristic(name, request => Handle(name, request))).ToArray()));
    }

    /// <summary>
    /// The Wi-Fi networks in the gateway's range.
    /// </summary>
    public List<WiFiNetwork> Networks { get; } = [];

    /// <summary>
    /// How long the station takes to join a network or to fail to.
    /// </summary>
    public TimeSpan JoinTime { get; set; } = TimeSpan.FromMilliseconds(300);

    internal WifiStationState StationState { get; private set; } = WifiStationState.Disconnected;

    /// <summary>
    /// The network the station joined.
    /// </summary>
    public WiFiNetwork? ConnectedNetwork { get; private set; }

    protected internal override void OnConnectionChanged(bool connected)
    {
        // A session lasts as long as the Bluetooth connection.
        lock (_lock)
        {
            _handshake = null;
            _session = null;
        }
    }

    /// <summary>
    /// A request to an endpoint; a refused request fails the write, as protocomm does.
    /// </summary>
    private byte[] Handle(string endpoint, byte[] request)
    {
        lock (_lock)
        {
            switch (endpoint)
            {
                case "proto-ver":
                    return Encoding.UTF8.GetBytes("{\"prov\":{\"ver\":\"v1.1\",\"sec_ver\":1,\"cap\":[\"wifi_scan\"]}}");
                case "prov-session":
                    return Session(SessionData.Parser.ParseFrom(request)).ToByteArray();
            }

            var session = _session ?? throw new InvalidOperationException("No session");
            var plain = session.Crypt(request);
            byte[] answer = endpoint switch
            {
                "prov-scan" => Scan(WiFiScanPayload.Parser.ParseFrom(plain)).ToByteArray(),
                "prov-config" => Config(WiFiConfigPayload.Parser.ParseFrom(plain)).ToByteArray(),
                _ => Encoding.ASCII.GetBytes(((int)(StationState == WifiStationState.Connected ? ConnectedNetwork!.Internet : InternetVerificationStatus.InternalError)).ToString()),
            };
            return session.Crypt(answer);
        }
    }

    private SessionData Session(SessionData request)
    {
        if (request.SecVer != SecSchemeVersion.SecScheme1 || request.Sec1 == null)
        {
            throw new InvalidDataException($"Security {request.SecVer} is not this device's");
        }

        var payload = request.Sec1;
        var answer = new SessionData { SecVer = SecSchemeVersion.SecScheme1 };
        if (payload.Msg == Sec1MsgType.Session0Command && payload.Sc0 != null)
        {
            var privateKey = Sec1Cipher.NewPrivateKey();
            var publicKey = Sec1Cipher.PublicKey(privateKey);
            var random = RandomNumberGenerator.GetBytes(16);
            var clientPublicKey = payload.Sc0.ClientPubkey.ToByteArray();
            _session = null;
            _handshake = (publicKey, clientPublicKey, new Sec1Cipher(Sec1Cipher.SharedKey(privateKey, clientPublicKey, _proofOfPossession), random));
            answer.Sec1 = new Sec1Payload
            {
                Msg = Sec1MsgType.Session0Response,
                Sr0 = new SessionResp0 { Status = Status.Success, DevicePubkey = ByteString.CopyFrom(publicKey), DeviceRandom = ByteString.CopyFrom(random) },
            };
            return answer;
        }

        if (payload.Msg == Sec1MsgType.Session1Command && payload.Sc1 != null && _handshake is var (devicePublicKey, clientKey, cipher))
        {
            _handshake = null;
            if (!cipher.Crypt(payload.Sc1.ClientVerifyData.ToByteArray()).SequenceEqual(devicePublicKey))
            {
                throw new CryptographicException("Key mismatch: the session is closed");
            }

            _session = cipher;
            answer.Sec1 = new Sec1Payload
            {
                Msg = Sec1MsgType.Session1Response,
                Sr1 = new SessionResp1 { Status = Status.Success, DeviceVerifyData = ByteString.CopyFrom(cipher.Crypt(clientKey)) },
            };
            return answer;
        }

        throw new InvalidDataException($"Session message {payload.Msg} out of order");
    }

    private WiFiScanPayload Scan(WiFiScanPayload request)
    {
        var answer = new WiFiScanPayload { Msg = request.Msg + 1 };
        switch (request.PayloadCase)
        {
            case WiFiScanPayload.PayloadOneofCase.CmdScanStart:
                _scanned = Networks.OrderByDescending(n => n.Rssi).ToList();
                answer.RespScanStart = new RespScanStart();
                break;
            case WiFiScanPayload.PayloadOneofCase.CmdScanStatus:
                answer.RespScanStatus = new RespScanStatus { ScanFinished = true, ResultCount = (uint)_scanned.Count };
                break;
            case WiFiScanPayload.PayloadOneofCase.CmdScanResult when request.CmdScanResult.StartIndex + request.CmdScanResult.Count <= _scanned.Count:
                answer.RespScanResult = new RespScanResult();
                answer.RespScanResult.Entries.AddRange(_scanned.Skip((int)request.CmdScanResult.StartIndex).Take((int)request.CmdScanResult.Count).Select(n => new WiFiScanResult
                {
                    Ssid = ByteString.CopyFromUtf8(n.Ssid), Rssi = n.Rssi, Channel = 6, Bssid = ByteString.CopyFrom(n.Bssid),
                    Auth = n.Password == null ? WifiAuthMode.Open : WifiAuthMode.Wpa2Psk,
                }));
                break;
            default:
                answer.Status = Status.InvalidArgument;
                break;
        }

        return answer;
    }

    private WiFiConfigPayload Config(WiFiConfigPayload request)
    {
        var answer = new WiFiConfigPayload { Msg = request.Msg + 1 };
        switch (request.PayloadCase)
        {
            case WiFiConfigPayload.PayloadOneofCase.CmdSetConfig:
                var config = request.CmdSetConfig;
                var valid = config.Ssid.Length is > 0 and <= 32 && config.Passphrase.Length <= 64;
                _credentials = valid ? (config.Ssid.ToStringUtf8(), config.Passphrase.ToStringUtf8()) : _credentials;
                answer.RespSetConfig = new RespSetConfig { Status = valid ? Status.Success : Status.InvalidArgument };
                break;
            case WiFiConfigPayload.PayloadOneofCase.CmdApplyConfig:
                answer.RespApplyConfig = new RespApplyConfig { Status = _credentials is { } credentials ? Join(credentials.Ssid, credentials.Passphrase) : Status.InvalidArgument };
                break;
            case WiFiConfigPayload.PayloadOneofCase.CmdGetStatus:
                answer.RespGetStatus = new RespGetStatus { Status = Status.Success, StaState = StationState };
                if (_failReason is { } reason) answer.RespGetStatus.FailReason = reason;
                if (ConnectedNetwork is { } network)
                {
                    answer.RespGetStatus.Connected = new WifiConnectedState
                    {
                        AuthMode = network.Password == null ? WifiAuthMode.Open : WifiAuthMode.Wpa2Psk,
                        Ssid = ByteString.CopyFromUtf8(network.Ssid), Bssid = ByteString.CopyFrom(network.Bssid), Channel = 6,
                    };
                }

                break;
        }

        return answer;
    }

    /// <summary>
    /// The station leaves its network and, after the join time, has joined the one named or failed to.
    /// </summary>
    private Status Join(string ssid, string passphrase)
    {
        StationState = WifiStationState.Connecting;
        ConnectedNetwork = null;
        _failReason = null;
        Task.Delay(JoinTime).ContinueWith(_ =>
        {
            lock (_lock)
            {
                var network = Networks.FirstOrDefault(n => n.Ssid == ssid);
                _failReason = network == null ? WifiConnectFailedReason.NetworkNotFound
                    : network.Password != null && network.Password != passphrase ? WifiConnectFailedReason.AuthError : null;
                ConnectedNetwork = _failReason == null ? network : null;
                StationState = _failReason == null ? WifiStationState.Connected : WifiStationState.ConnectionFailed;
            }
        });
        return Status.Success;
    }
}
