/*
 * Provider response giving remaining and total data volume in megabytes. The computed properties
 * convert them to bytes, and used volume is their difference. For example, a total of 500 with
 * 120.5 remaining gives 379,500,000 used bytes.
 */
using Newtonsoft.Json;
using DrariRen.Helpers;

namespace DrariRen.Model
{
    public class TotalDataUsageResult : BaseRequestResult
    {
        [JsonProperty("volume")]
        public double RemainingVolumeDouble { get; set; }
        public long RemainingVolume => BytesConversionHelper.FromMegaBytesToBytes(RemainingVolumeDouble);

        [JsonProperty("total_volume")]
        public double TotalAddedVolumeDouble { get; set; }
        public long TotalAddedVolume => BytesConversionHelper.FromMegaBytesToBytes(TotalAddedVolumeDouble);

        public long UsedVolume => TotalAddedVolume - RemainingVolume;
    }
}
