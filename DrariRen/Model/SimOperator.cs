/*
 * Operator part of a SIM location, holding only its name.
 */
using Newtonsoft.Json;

namespace DrariRen.Model;

public class SimOperator
{
    [JsonProperty("name")]
    public string? Name { get; set; }
}
