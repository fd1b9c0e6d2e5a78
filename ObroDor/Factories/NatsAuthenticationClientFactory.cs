/*
 * Holds one process-wide authentication client. Reading NatsAuthenticationClient before
 * SetAuthenticationClient throws, and each later call replaces the stored client.
 */
using ObroDor.Interfaces;

namespace ObroDor.Factories;

public static class NatsAuthenticationClientFactory
{
    private static INatsAuthenticationClient? _authenticationClient;

    public static void SetAuthenticationClient(INatsAuthenticationClient natsAuthenticationClient)
    {
        _authenticationClient = natsAuthenticationClient;
    }
    
    public static INatsAuthenticationClient NatsAuthenticationClient =>
        _authenticationClient ?? throw new Exception("NatsAuthenticationClient client not set");
}
