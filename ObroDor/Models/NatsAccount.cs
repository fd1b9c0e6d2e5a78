namespace ObroDor.Models;

/// <summary>
/// The NATS account that issues user JWTs: its public nkey ("A...") is the issuer and its seed
/// ("SA...") signs the tokens.
/// </summary>
public class NatsAccount
{
    public string AccountPublicKey { get; set; } = "";

    public string AccountSigningKey { get; set; } = "";
}
