using System.Configuration;

namespace user
{
    /// <summary>Application settings kept encrypted in config (AccessTicket.Encrypt with this install's key).</summary>
    public static class SecureWebConfigSettings
    {
        /// <summary>The decrypted setting; null when unset or not encrypted with this install's key.</summary>
        public static string GetSetting(string Name)
        {
            string value = ConfigurationManager.AppSettings[Name];
            return string.IsNullOrEmpty(value) ? null : AccessTicket.Decrypt(value, 1);
        }
    }
}
