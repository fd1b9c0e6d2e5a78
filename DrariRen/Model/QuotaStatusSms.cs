/*
 * JSON shape holding a nullable numeric SMS status id and its description.
 */
using Newtonsoft.Json;

namespace DrariRen.Model
{
    public class QuotaStatusSms
    {
        [JsonProperty("id")]
        public int? Id { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
