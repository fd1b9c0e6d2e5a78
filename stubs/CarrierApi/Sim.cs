// Stand-in of the SIM carrier's management REST API that DrariRen calls. This file holds one SIM
// as the carrier keeps it: identities, label, IMEI lock, status, data quota, daily usage and the
// network it is attached to.
namespace CarrierApi
{
    /// <summary>One SIM card of the carrier. Volumes are in MB, as the carrier counts them.</summary>
    public sealed class Sim
    {
        public string Iccid { get; set; } = "";
        public string Imsi { get; set; } = "";
        public string Msisdn { get; set; } = "";
        public string Imei { get; set; } = "";
        public string Label { get; set; } = "";

        /// <summary>True when the SIM works only in the device with <see cref="Imei"/>.</summary>
        public bool ImeiLock { get; set; }

        /// <summary>"Enabled" or "Disabled".</summary>
        public string Status { get; set; } = "Enabled";

        public DateTime ActivationDate { get; set; } = DateTime.UtcNow.Date;
        public string IpAddress { get; set; } = "10.0.0.1";

        /// <summary>Data bought for the SIM, in MB; what remains is this less the daily usage.</summary>
        public double TotalVolume { get; set; } = 500;

        /// <summary>SMS left on the SIM.</summary>
        public int SmsQuota { get; set; } = 250;

        /// <summary>Data used per day in MB, received (Rx) and sent (Tx).</summary>
        public SortedDictionary<DateOnly, (double Rx, double Tx)> DailyUsage { get; set; } = new();

        /// <summary>"ONLINE", "OFFLINE" or "ATTACHED".</summary>
        public string ConnectionStatus { get; set; } = "ONLINE";

        public string CountryName { get; set; } = "Germany";
        public string CountryIsoCode { get; set; } = "de";
        public string Latitude { get; set; } = "51.165691";
        public string Longitude { get; set; } = "10.451526";
        public string OperatorName { get; set; } = "Telekom";

        /// <summary>Data used so far in MB.</summary>
        public double UsedVolume => DailyUsage.Values.Sum(u => u.Rx + u.Tx);

        /// <summary>Data left in MB.</summary>
        public double RemainingVolume => Math.Max(0, TotalVolume - UsedVolume);
    }
}
