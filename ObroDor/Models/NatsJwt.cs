using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using NATS.Client;
using Newtonsoft.Json;

namespace ObroDor.Models;

/// <summary>
/// A NATS user JWT (the public nats-io JWT v2 format): the account (Issuer) grants a user public
/// nkey (UserPublicKey) its permissions until ValidUntilInSeconds, if set.
/// </summary>
public class NatsJwt
{
    [JsonIgnore]
    public NatsJwtHeader NatsJwtHeader { get; set; } = new();

    [JsonProperty("jti")] public string Id { get; set; } = "";

    [JsonProperty("iat")] public long IssuedAtInSeconds { get; set; }

    [JsonProperty("iss")] public string Issuer { get; set; } = "";

    [JsonProperty("name")] public string Name { get; set; } = "";

    [JsonProperty("sub")] public string UserPublicKey { get; set; } = "";

    [JsonProperty("exp", NullValueHandling = NullValueHandling.Ignore)]
    public long? ValidUntilInSeconds { get; set; }

    [JsonProperty("nats")] public NatsInformation NatsInformation { get; set; } = new();

    /// <summary>
    /// Returns header.claims.signature, each base64url without padding; the signature is the
    /// ed25519 one of the seed over the first two parts. The id is the hash of the claims, so the
    /// same claims give the same token.
    /// </summary>
    public string ToBase64(string signingSeed)
    {
        Id = "";
        Id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))));
        var unsigned = Encode(NatsJwtHeader) + "." + Encode(this);
        using var keyPair = Nkeys.FromSeed(signingSeed);
        return unsigned + "." + Base64UrlEncoder.Encode(keyPair.Sign(Encoding.ASCII.GetBytes(unsigned)));
    }

    /// <summary>
    /// Reads header and claims without checking the signature; parsed is false for any text that
    /// is not three base64url JSON parts.
    /// </summary>
    public static (NatsJwt?, bool) UnsafeFromBase64(string base64Jwt)
    {
        try
        {
            var parts = base64Jwt.Split('.');
            if (parts.Length != 3) return (null, false);
            var jwt = JsonConvert.DeserializeObject<NatsJwt>(Base64UrlEncoder.Decode(parts[1]));
            var header = JsonConvert.DeserializeObject<NatsJwtHeader>(Base64UrlEncoder.Decode(parts[0]));
            if (jwt == null || header == null) return (null, false);
            jwt.NatsJwtHeader = header;
            return (jwt, true);
        }
        catch (Exception e) when (e is FormatException or JsonException or ArgumentException)
        {
            return (null, false);
        }
    }

    private static string Encode(object value) => Base64UrlEncoder.Encode(JsonConvert.SerializeObject(value));
}
