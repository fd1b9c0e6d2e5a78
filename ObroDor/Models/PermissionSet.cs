using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroDor.Models;

/// <summary>
/// Subjects allowed and denied, as the "pub" or "sub" part of a user JWT; wildcards are allowed.
/// </summary>
public class PermissionSet
{
    [JsonProperty("allow", NullValueHandling = NullValueHandling.Ignore)]
    public List<string>? Allow { get; set; }

    [JsonProperty("deny", NullValueHandling = NullValueHandling.Ignore)]
    public List<string>? Deny { get; set; }
}
