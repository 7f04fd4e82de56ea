using System;
using System.Web.UI;
using Microsoft.Win32;

using System.Security.Principal;

namespace WelreTor
{
    public partial class SiteMaster : MasterBase
    {
        /// <summary>
        /// Reads the 32-bit registry view of the local machine. It returns true only when the value
        /// is a string equal to "true" in any case; a missing key, a missing value or a non-string
        /// value gives false.
        /// </summary>
        public bool IsServiceProviderPackage()
        {

            using (RegistryKey localkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey key = localkey.OpenSubKey(@"SOFTWARE\Tallanor\Enterprise"))
                {
                    // The "as string" cast yields null for non-string values such as a DWORD, so
                    // those count as false.
                    string display = key == null ? null : key.GetValue("ServiceProviderPackage") as string;
                    if (!String.IsNullOrEmpty(display) && String.Compare(display, "true", true) == 0)
                        return true;

                }
            }

            return false;
        }

        public string DisplayMode = "none";

        public string copyright = "2008-2012 TALLANOR, INC. ALL RIGHTS RESERVED.";
        public string m_Title = " Tallanor Cloud Enterprise";
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // The same variable is reused for every branding setting in turn, despite its name.
            string copyrightSetting = GetBrandingSetting("Brand_CopyRight");
            if (!String.IsNullOrEmpty(copyrightSetting))
                copyright = copyrightSetting;

            copyrightSetting = GetBrandingSetting("Brand_ContactLink");
            if (!String.IsNullOrEmpty(copyrightSetting))
                ContactLink.NavigateUrl = copyrightSetting;
            else
                ContactLink.NavigateUrl = "http://www.cloudvendor.example/p/contact.htm";

            copyrightSetting = GetBrandingSetting("Brand_TermLink");
            if (!String.IsNullOrEmpty(copyrightSetting))
                TermLink.NavigateUrl = copyrightSetting;
            else
                TermLink.NavigateUrl = "http://www.cloudvendor.example/p/terms.htm";

            copyrightSetting = GetBrandingSetting("Brand_PrivacyLink");
            if (!String.IsNullOrEmpty(copyrightSetting))
                PrivacyLink.NavigateUrl = copyrightSetting;
            else
                PrivacyLink.NavigateUrl = "http://www.cloudvendor.example/p/privacy.htm";


            // Only "true", in any case, hides the terms and privacy links; the contact link always
            // stays visible.
            copyrightSetting = GetBrandingSetting("Brand_NoLegalLink");
            if (!String.IsNullOrEmpty(copyrightSetting) && String.Compare(copyrightSetting, "True", true) == 0)
            {
                PrivacyLink.Visible = false;
                TermLink.Visible = false;
            }



            // The registry is checked on every load, after the branding settings are applied, so
            // this title override wins over the field's default.
            if (IsServiceProviderPackage())
                m_Title = "Tallanor Cloud for Service Provider";

        }
    }

   
}
