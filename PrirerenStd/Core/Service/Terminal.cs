namespace PrirerenStdDatabase.Service.Applications.Models
{
    using PrirerenStd.Enums;

    /// <summary>
    /// A device that asks to be registered as a terminal; TerminalPrint is the hash that tells the device apart.
    /// </summary>
    public class Terminal
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public OperatingSystem OperatingSystem { get; set; }

        public int OperatingSystemVersion { get; set; }

        public string TerminalPrint { get; set; }
    }
}
