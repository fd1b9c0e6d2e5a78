namespace ObroDor.Models;

/// <summary>
/// What a client needs to connect to a server in operator mode: the user JWT, and the user seed
/// that signs the server's nonce.
/// </summary>
public class NatsCredentials
{
    public string Base64Jwt { get; set; } = "";

    public NatsJwt? NatsJwt { get; set; }

    public string Nkey { get; set; } = "";
}
