using System;
using VelteZo;

namespace user
{
    /// <summary>
    /// Sign-in and the install's edition and package checks, read from the application settings
    /// InstalledApp, ServiceProviderPackage, HPPackage and PolicyEnabled ("true" in any case).
    /// </summary>
    public static class TallanorCloud
    {
        static bool Setting(string Name)
        {
            return string.Compare(Utils.GetTallanorSetting(Name), "true", true) == 0;
        }

        public static LoginResult LoginToTallanorCloud(string Email, string Password, string Reserved1, string Reserved2)
        {
            return AuthenticationManager.Login(Email, Password);
        }

        public static bool IsInstalledApp()
        {
            return Setting("InstalledApp");
        }

        public static bool IsServiceProviderPackage()
        {
            return Setting("ServiceProviderPackage");
        }

        public static bool IsHPPackage()
        {
            return Setting("HPPackage");
        }

        /// <summary>The policy engine runs for installs (and where PolicyEnabled is set).</summary>
        public static bool IsPolicyEnabled()
        {
            return IsInstalledApp() || Setting("PolicyEnabled");
        }
    }
}
