using System;
using Microsoft.Win32;
using VelteZo;

namespace user
{
    /// <summary>
    /// Sign-in and the install's edition and package checks, read from the application settings
    /// InstalledApp, HPPackage and PolicyEnabled ("true" in any case) and the registry.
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

        /// <summary>The licence installed in the database (TallanorLicense.FromDatabase); with none, an empty one.</summary>
        public static TallanorLicense GetInstalledLic()
        {
            TallanorLicense lic = new TallanorLicense();
            lic.FromDatabase();
            return lic;
        }

        public static bool IsInstalledApp()
        {
            return Setting("InstalledApp");
        }

        /// <summary>As the portal's SiteMaster reads it: HKLM\SOFTWARE\Tallanor\Enterprise, value
        /// ServiceProviderPackage "true" (32-bit view); no key means not.</summary>
        public static bool IsServiceProviderPackage()
        {
            using (RegistryKey localkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = localkey.OpenSubKey(@"SOFTWARE\Tallanor\Enterprise"))
            {
                string value = key == null ? null : key.GetValue("ServiceProviderPackage") as string;
                return string.Compare(value, "true", true) == 0;
            }
        }

        public static bool IsHPPackage()
        {
            return Setting("HPPackage");
        }

        public static bool IsPolicyEnabled()
        {
            return Setting("PolicyEnabled");
        }

        public static LoginResult LoginToTallanorCloud(string Email, string Password)
        {
            return LoginToTallanorCloud(Email, Password, null, null);
        }

        /// <summary>
        /// Users bought but not yet given to a tenant (setting left_over, tag group_policy, of the
        /// install); 0 when none was recorded.
        /// </summary>
        public static int GetLeftOverUserPlan()
        {
            int left = 0;
            int.TryParse(ClusterSettings.GetSingleSetting(Common.LeftoverUserPlan, Common.GroupPolicyTag), out left);
            return left;
        }

        public static void SetLeftOverUserPlan(int Left)
        {
            ClusterSettings.AddOrUpdateSetting(Common.LeftoverUserPlan, Left.ToString(), Common.GroupPolicyTag);
        }
    }
}
