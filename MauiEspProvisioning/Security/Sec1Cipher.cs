using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace MauiEspProvisioning.Security;

/// <summary>
/// Security 1 of Espressif's protocomm, both sides of it: X25519 keys (32 bytes, as RFC 7748 writes them), the shared
/// key with the SHA-256 of the proof of possession XORed in when there is one, and the session's one AES-256-CTR key
/// stream (the device's random is the first counter block): every message of the session goes through it, in the order
/// both sides see them, so that encrypting and decrypting are one operation that goes on along the stream.
/// </summary>
internal sealed class Sec1Cipher
{
    private readonly Aes _aes = Aes.Create();

    private readonly byte[] _counter;

    private readonly byte[] _keyStream = new byte[16];

    private int _used = 16;

    public Sec1Cipher(byte[] sharedKey, byte[] deviceRandom)
    {
        _aes.Key = sharedKey;
        _counter = (byte[])deviceRandom.Clone();
    }

    public static byte[] NewPrivateKey() => RandomNumberGenerator.GetBytes(X25519.ScalarSize);

    public static byte[] PublicKey(byte[] privateKey)
    {
        var publicKey = new byte[X25519.PointSize];
        X25519.ScalarMultBase(privateKey, 0, publicKey, 0);
        return publicKey;
    }

    public static byte[] SharedKey(byte[] privateKey, byte[] peerPublicKey, string? proofOfPossession)
    {
        var key = new byte[X25519.PointSize];
        if (peerPublicKey.Length != X25519.PointSize || !X25519.CalculateAgreement(privateKey, 0, peerPublicKey, 0, key, 0))
        {
            throw new CryptographicException("Invalid public key");
        }

        if (!string.IsNullOrEmpty(proofOfPossession))
        {
            var pop = SHA256.HashData(Encoding.UTF8.GetBytes(proofOfPossession));
            for (var i = 0; i < key.Length; i++)
            {
                key[i] ^= pop[i];
            }
        }

        return key;
    }

    /// <summary>
    /// Encrypts or decrypts the data with the next bytes of the key stream.
    /// </summary>
    public byte[] Crypt(byte[] data)
    {
        var output = new byte[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            if (_used == _keyStream.Length)
            {
                _aes.EncryptEcb(_counter, _keyStream, PaddingMode.None);
                for (var j = _counter.Length - 1; j >= 0 && ++_counter[j] == 0; j--)
                {
                }

                _used = 0;
            }

            output[i] = (byte)(data[i] ^ _keyStream[_used++]);
        }

        return output;
    }
}
