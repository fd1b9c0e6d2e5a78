/*
 * Builds signed NATS user JWTs through a process-wide singleton whose settings come from Init.
 * CreateJwt asks the stored permission callback for the user's publish and subscribe sets, stamps
 * the issue time and an optional expiry, and signs with the account signing key. It returns both
 * the token object and its encoded string. SetFixedDateTime pins the issue time, and Clean resets
 * every field, so Init must run again before CreateJwt.
 */
using System;
using ObroDor.Models;

namespace ObroDor;

public class NatsAuthenticationManager
{
    private NatsAccount _natsAccount;
    private Func<string, (PermissionSet pubPerSet, PermissionSet subPerSet)> _getNatsPermissionsFunc;
    /// <summary>
    /// When null, tokens get no ValidUntilInSeconds.
    /// </summary>
    private long? _validityDurationInSeconds;
    /// <summary>
    /// Replaces the current UTC time as the issue time when set; Init leaves it untouched and only
    /// Clean clears it.
    /// </summary>
    private DateTimeOffset? _fixedDateTime;

    private static readonly Lazy<NatsAuthenticationManager> _instance =
        new(() => new NatsAuthenticationManager());

    public static NatsAuthenticationManager Instance => _instance.Value;

    private NatsAuthenticationManager()
    {
    }

    public void Init(NatsAccount account, Func<string, (PermissionSet pubPerSet, PermissionSet subPerSet)> getNatsPermissionsFunc,
        long? validityDurationInSeconds = null)
    {
        _natsAccount = account;
        _getNatsPermissionsFunc = getNatsPermissionsFunc;
        _validityDurationInSeconds = validityDurationInSeconds;
    }

    public (NatsJwt, string) CreateJwt(string natsScopeUserName, string userKeyPub)
    {
        // Whether Init has run is judged by the callback field alone.
        if (_getNatsPermissionsFunc == null)
        {
            throw new Exception("NatsAuthenticationManager should be initialized");
        }

        (var pubPerms, var subPerms) = _getNatsPermissionsFunc(natsScopeUserName);

        var natsJwt = new NatsJwt()
        {
            NatsJwtHeader = new NatsJwtHeader(),
            IssuedAtInSeconds = _fixedDateTime?.ToUnixTimeSeconds() ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            Issuer = _natsAccount.AccountPublicKey,
            Name = natsScopeUserName,
            UserPublicKey = userKeyPub,
            NatsInformation = new NatsInformation()
            {
                PublishPermissions = pubPerms,
                SubscribePermissions = subPerms,
            },
        };

        if (_validityDurationInSeconds != null)
        {
            // Example: issued at 1000 with a duration of 3600 gives ValidUntilInSeconds 4600.
            natsJwt.ValidUntilInSeconds = natsJwt.IssuedAtInSeconds + _validityDurationInSeconds;
        }

        // The string is the token encoded by ToBase64 with the account signing key.
        return (natsJwt, natsJwt.ToBase64(_natsAccount.AccountSigningKey));
    }

    public void SetFixedDateTime(DateTimeOffset dateTimeOffset)
    {
        _fixedDateTime = dateTimeOffset;
    }

    public void Clean()
    {
        _natsAccount = null;
        _getNatsPermissionsFunc = null;
        _validityDurationInSeconds = null;
        _fixedDateTime = null;
    }
}
