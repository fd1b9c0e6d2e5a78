/*
 * Holds the database host and name for the update data, read from JSON keys that match the
 * property names. DefaultValue returns the local Mongo host with the database name "Fuota", and
 * each read of FuotaScope builds a new IdbScope from the current host and name.
 */
using PrirerenStd.Configuration;
using PrirerenStdDatabase.Mapping;
using Newtonsoft.Json;

namespace FuotaPlatformEngine.Configuration;

public class FuotaConfiguration : IConfiguration 
{
    [JsonProperty("DatabaseHost")]
    public string DatabaseHost { get; set; }

    [JsonProperty("DatabaseName")]
    public string DatabaseName { get; set; }

    [JsonIgnore]
    public IConfiguration DefaultValue => new FuotaConfiguration()
    {
        DatabaseHost = PrirerenStdDatabase.IdbFactory.Instance.LocalMongoContext.DatabaseHost,
        DatabaseName = "Fuota",
    };

    [JsonIgnore]
    public IdbScope FuotaScope => new IdbScope()
    {
        DatabaseHost = DatabaseHost,
        DatabaseName = DatabaseName,
        Scope = "FuotaScope",
    };
}
