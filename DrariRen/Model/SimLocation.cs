/*
 * Location of a SIM: the operator and the country from JSON.
 */
using Newtonsoft.Json;

namespace DrariRen.Model;

public class SimLocation
{
    [JsonProperty("operator")]
    public SimOperator? Operator { get; set; }
    
    [JsonProperty("country")]
    public SimCountry Country { get; set; }
}
