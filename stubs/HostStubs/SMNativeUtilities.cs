// Stand-in for the native Windows system calls (firewall, power, Windows Update, sleep), which this
// machine lacks. Each answer comes from an environment variable, off when unset.
using System;

namespace SMNativeUtils
{
    public static class SMNativeUtilities
    {
        /// <summary>False when PRITAVO_FIREWALL_CLOSED=1: the firewall could not be opened.</summary>
        public static bool OpenFirewall()
        {
            return !IsSet("PRITAVO_FIREWALL_CLOSED");
        }

        public static bool IsOnBatteryPower()
        {
            return IsSet("PRITAVO_ON_BATTERY");
        }

        public static bool WindowsUpdatesWillInstallAutomatically()
        {
            return IsSet("PRITAVO_AUTO_UPDATES");
        }

        /// <summary>Nothing kept the machine awake here, so there is nothing to undo.</summary>
        public static void EnableSleep()
        {
        }

        private static bool IsSet(string name)
        {
            return Environment.GetEnvironmentVariable(name) == "1";
        }
    }
}
