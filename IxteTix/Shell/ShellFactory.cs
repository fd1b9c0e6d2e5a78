/*
 * Gives a UnixShell on Linux; on any other system, Windows included, GetShell throws
 * PlatformNotSupportedException.
 */
namespace IxteTix.Shell
{
    using System;

    public static class ShellFactory
    {
        public static bool IsLinux => OperatingSystem.IsLinux();

        public static bool IsWindows => OperatingSystem.IsWindows();

        public static IShell GetShell()
        {
            return IsLinux ? new UnixShell() : throw new PlatformNotSupportedException("No shell for this operating system");
        }
    }
}
