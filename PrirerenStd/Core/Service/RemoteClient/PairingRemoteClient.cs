namespace PrirerenStd.Service.RemoteClient
{
    using PrirerenStd.Provisioning.Models;
    using PrirerenStd.Security.Transaction.RemoteClient;

    /// <summary>
    /// The pairing service, where a phone reports the gateways it paired over Bluetooth. Calls are signed with the
    /// public transaction key; the pairing access token tells the phone's owner.
    /// </summary>
    public class PairingRemoteClient : PublicTransactionApiRemoteClient
    {
        public PairingRemoteClient(string baseUrl, int timeoutMillisecond) : base(baseUrl, timeoutMillisecond)
        {
        }

        /// <summary>
        /// Reports the gateway's last pairing: how its internet check ended and the strength of the network it was given.
        /// A refused call throws.
        /// </summary>
        public void SetLastBlePairing(string token, string gatewaySerialNumber, InternetVerificationStatus status, int rssi)
        {
            this.RequestPost("Irc/Pairing/SetLastBlePairing", new LastBlePairing { Token = token, GatewaySerialNumber = gatewaySerialNumber, Status = status, Rssi = rssi });
        }
    }
}
