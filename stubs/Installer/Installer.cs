// Stand-in for the RaceHub installer, the setup.exe that the update server serves and the app's
// self-update downloads, starts and quits for. It installs nothing; it says that it ran.
using System;

namespace Installer
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("RaceHub installer stand-in ran");
        }
    }
}
