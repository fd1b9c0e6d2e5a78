/*
 * Authentication settings for a NATS user are read from JSON: server address and port, an nkey
 * seed, username, password and a base64 JWT. The getters derive the public key, key pair and
 * parsed JWT from the stored strings on every read, and NatsCredentials bundles the JWT with the
 * seed.
 */
using System;
using Microsoft.IdentityModel.Tokens;
using NATS.Client;
using Newtonsoft.Json;
using PrirerenStd.Configuration;
using ObroDor.Models;

namespace ObroDor.Configurations;

public class NatsAuthenticationConfiguration : IConfiguration
{
    [JsonProperty("NatsAuthenticationServerUrl")]
    public string NatsAuthenticationServerUrl { get; set; } = "localhost";

    [JsonProperty("NatsAuthenticationServerPort")]
    public int NatsAuthenticationServerPort { get; set; } = 7070;

    [JsonProperty("UserNkey")] public string UserNkey { get; set; } = "";

    [JsonIgnore]
    public string? UserPublicKey => UserNkey.IsNullOrEmpty() ? null : Nkeys.PublicKeyFromSeed(UserNkey);

    [JsonIgnore]
    public NkeyPair? UserNkeyPair => UserNkey.IsNullOrEmpty() ? null : Nkeys.FromSeed(UserNkey);

    [JsonProperty("NatsUserName")]
    public string NatsUserName { get; set; } = "";

    [JsonProperty("PasswordHash")] public string Password { get; set; } = "";

    [JsonProperty("Base64Jwt")] public string Base64Jwt { get; set; } = "";

    [JsonIgnore]
    public IConfiguration DefaultValue => new NatsAuthenticationConfiguration();

    [JsonIgnore]
    public NatsJwt? NatsJwt
    {
        get
        {
            // Only an exactly empty string gives null, and any other value that fails to parse
            // throws.
            if (Base64Jwt == "") return null;
            var (jwt, parsed) = NatsJwt.UnsafeFromBase64(Base64Jwt);
            if (!parsed) throw new Exception("Impossible to extract JWT from " + Base64Jwt);
            return jwt;
        }
    }

    [JsonIgnore]
    public NatsCredentials NatsCredentials => new()
    {
        Base64Jwt = Base64Jwt,
        NatsJwt = NatsJwt,
        Nkey = UserNkey
    };
}
