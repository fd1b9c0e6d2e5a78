using System.Collections.Generic;
using System.Linq;
using DrariRen.Enum;
using Newtonsoft.Json;

namespace DrariRen.Model
{
    public class SimUsageByDateRequestResult : BaseRequestResult
    {
        [JsonProperty("stats")]
        public List<DailyUsage> DailyUsageList { get; set; }

        /// <summary>
        /// Sums daily volumes in bytes; days with null usage and the "TOTAL" summary row are
        /// skipped. Null when the list itself is null.
        /// </summary>
        public long? GetTotalConsumption() => DailyUsageList?.Where(v => v.DateString != "TOTAL").Sum(v => v.Usage?.Volume);
    }
}
