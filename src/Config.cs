/*
 * Gives the runtime list address: the CRYSTAL_RUNTIME_URL environment variable if set, otherwise a
 * fixed default.
 */
using System;

namespace CrystalLauncherInstaller
{
    static class Config
    {
        public static string RUNTIME_URL
        {
            get { return Environment.GetEnvironmentVariable("CRYSTAL_RUNTIME_URL") ?? "https://download.crystal-launcher.example/winWrapper/runtimes.xml"; }
        }
    }
}
