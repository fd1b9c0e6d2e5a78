namespace QuataTec;

/// <summary>
/// A factory class for creating instances of IApplicationRemoteClient.
/// </summary>
public static class ApplicationRemoteClientFactory
{
    /// <summary>
    /// Makes a remote client for the application.
    /// </summary>
    /// <param name="baseUrl">The base URL of the application.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <returns>An instance of IApplicationRemoteClient.</returns>
    public static IApplicationRemoteClient MakeRemoteClient(string baseUrl, string terminalId)
    {
        // Each call runs whatever maker is currently installed, so a replacement set earlier
        // affects every client made afterwards, process-wide.
        return _makeRemoteClient(baseUrl, terminalId);
    }

    /// <summary>
    /// Sets the remote client maker function.
    /// </summary>
    /// <param name="makeRemoteClient">The function to create a remote client.</param>
    public static void SetRemoteClientMaker(Func<string, string, IApplicationRemoteClient> makeRemoteClient)
    {
        // Replaces the maker for all callers; passing null makes later MakeRemoteClient calls
        // throw. The default builds an ApplicationRemoteClient with a 10000 ms timeout.
        _makeRemoteClient = makeRemoteClient;
    }

    /// <summary>
    /// The function to create a remote client.
    /// </summary>
    private static Func<string, string, IApplicationRemoteClient> _makeRemoteClient = (baseUrl, terminalId) => new ApplicationRemoteClient(baseUrl, terminalId);
}
