/*
 * Thin wrappers that report whether the operating system is 64-bit and whether any network
 * interface is available.
 */
using System;
using System.Net.NetworkInformation;

namespace CrystalLauncherInstaller
{
    static class Env
    {
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool CheckNet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
