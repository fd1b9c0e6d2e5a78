/*
 * Country part of a SIM location; latitude and longitude stay strings exactly as received,
 * unparsed.
 */
using Newtonsoft.Json;

namespace DrariRen.Model;

public class SimCountry
{
    [JsonProperty("name")]
    public string? Name { get; set; }
    
    [JsonProperty("iso_code")]
    public string? IsoCode { get; set; }
    
    [JsonProperty("latitude")]
    public string? Latitude { get; set; }
    
    [JsonProperty("longitude")]
    public string? Longitude { get; set; }
}
