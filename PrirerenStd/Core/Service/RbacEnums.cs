namespace PrirerenStd.Service.Rbac.Enums
{
    /// <summary>
    /// The outcome of a login; 0, so a missing value reads as Unknown.
    /// </summary>
    public enum AuthenticationResult
    {
        Unknown,

        Success,

        BadCredentials,

        InternalServerError,
    }

    /// <summary>
    /// The outcome of a user registration; 0, so a missing value reads as Unknown.
    /// </summary>
    public enum RegisterResultState
    {
        Unknown,

        Success,

        EmailAlreadyExist,

        RestrictedAccess,

        InternalServerError,
    }
}
