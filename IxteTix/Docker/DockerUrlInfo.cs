/*
 * JSON-mapped record of one URL with its target port, published port and protocol, read from
 * capitalised JSON keys.
 */
namespace IxteTix.Docker
{
    using Newtonsoft.Json;

    public class DockerUrlInfo
    {
        [JsonProperty("URL")]
        public string? Url { get; set; }

        [JsonProperty("TargetPort")]
        public int TargetPort { get; set; }

        [JsonProperty("PublishedPort")]
        public int PublishedPort { get; set; }

        [JsonProperty("Protocol")]
        public string? Protocol { get; set; }
    }
}
