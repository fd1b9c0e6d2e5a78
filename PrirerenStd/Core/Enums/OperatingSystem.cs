namespace PrirerenStd.Enums
{
    /// <summary>
    /// The operating system a terminal runs.
    /// </summary>
    public enum OperatingSystem
    {
        Unknown,

        Android,

        Windows,

        iOS,

        macOS,

        Other,
    }
}
