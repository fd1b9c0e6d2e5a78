/*
 * JSON shape holding a nullable numeric status id and its description.
 */
using Newtonsoft.Json;

namespace DrariRen.Model
{
    public class QuotaStatus
    {
        [JsonProperty("id")]
        public int? Id { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
