/*
 * Request body for changing a SIM's settings. IsSimEnabled is not serialized itself; it is sent as
 * the status text "Enabled" or "Disabled", or null when unset.
 */
using Newtonsoft.Json;

namespace DrariRen.Form
{
    public class SetSimConfigurationForm
    {
        [JsonProperty("iccid")]
        public string Iccid { get; set; }
        [JsonProperty("label")]
        public string Label { get; set; }
        [JsonProperty("imei_lock")]
        public bool? IsImeiLock { get; set; }
        [JsonIgnore]
        public bool? IsSimEnabled { get; set; }
        [JsonProperty("status")]
        public string Status
        {
            get => IsSimEnabled == null ? null : (IsSimEnabled == true ? "Enabled" : "Disabled");
        }
    }
}
