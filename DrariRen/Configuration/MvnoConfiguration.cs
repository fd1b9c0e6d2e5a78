/*
 * Provider settings read through the configuration provider: credentials, the SIM API base address
 * and the token URL. Property initializers supply the defaults, and DefaultValue returns a fresh
 * instance holding them.
 */
using Newtonsoft.Json;

namespace DrariRen.Configuration
{
    public class MvnoConfiguration : PrirerenStd.Configuration.IConfiguration
    {
        [JsonProperty("MvnoUserName")]
        public string MvnoUserName { get; set; } = @"__MVNO_USER_NAME__";

        [JsonProperty("MvnoPassword")]
        public string MvnoPassword { get; set; } = @"__MVNO_PASSWORD__";

        [JsonProperty("MvnoBaseUrl")]
        public string MvnoBaseUrl { get; set; } = @"https://api.1nce.com/management-api/v1/sims/";

        [JsonProperty("AuthenticationUrl")]
        public string MvnoAuthenticationUrl { get; set; } = @"https://api.1nce.com/management-api/oauth/token";

        [JsonIgnore]
        public PrirerenStd.Configuration.IConfiguration DefaultValue =>
            new MvnoConfiguration();
    }
}
