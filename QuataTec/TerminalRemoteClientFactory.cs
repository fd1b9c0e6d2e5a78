namespace QuataTec;

/// <summary>
/// A factory class for creating instances of ITerminalRemoteClient.
/// </summary>
public static class TerminalRemoteClientFactory
{
    public static ITerminalRemoteClient MakeRemoteClient(string baseUrl)
    {
        // Uses the currently installed maker, so tests can substitute a fake client.
        return _makeRemoteClient(baseUrl);
    }

    /// <summary>
    /// Sets the remote client maker function.
    /// </summary>
    public static void SetRemoteClientMaker(Func<string, ITerminalRemoteClient> makeRemoteClient)
    {
        _makeRemoteClient = makeRemoteClient;
    }

    /// <summary>
    /// The default uses a 5000 ms timeout, half the application client's default.
    /// </summary>
    private static Func<string, ITerminalRemoteClient> _makeRemoteClient = (baseUrl) => new TerminalApiRemoteClient(baseUrl);
}
