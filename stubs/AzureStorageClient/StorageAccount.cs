// Stands in for the Azure SDK 1.x account types (namespace Microsoft.WindowsAzure, assembly
// Microsoft.WindowsAzure.StorageClient): an account name and key, and the account whose blob service
// they reach. The blob service is Azure's (https://<account>.blob.core.windows.net) unless the
// appSetting AzureBlobServiceURL names another one (a full URL, path style, e.g. an emulator's).
extern alias azure;
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Microsoft.WindowsAzure.StorageClient;
using Auth = azure::Microsoft.WindowsAzure.Storage.Auth;

namespace Microsoft.WindowsAzure
{
    public class StorageCredentialsAccountAndKey
    {
        readonly string key;

        public StorageCredentialsAccountAndKey(string accountName, string key)
        {
            AccountName = accountName;
            this.key = key;
        }

        public string AccountName { get; private set; }

        /// <summary>Base64 of the HMAC-SHA256 of the UTF-8 text, keyed with the account key.</summary>
        public string ComputeHmac(string value)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Convert.FromBase64String(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        internal Auth.StorageCredentials Real()
        {
            return new Auth.StorageCredentials(AccountName, key);
        }
    }

    public class CloudStorageAccount
    {
        const string ServiceUrlSetting = "AzureBlobServiceURL";

        readonly StorageCredentialsAccountAndKey credentials;
        readonly bool useHttps;

        public CloudStorageAccount(StorageCredentialsAccountAndKey storageCredentials, bool useHttps)
        {
            credentials = storageCredentials;
            this.useHttps = useHttps;
        }

        public CloudBlobClient CreateCloudBlobClient()
        {
            string url = ConfigurationManager.AppSettings[ServiceUrlSetting];
            if (string.IsNullOrEmpty(url))
                url = (useHttps ? "https://" : "http://") + credentials.AccountName + ".blob.core.windows.net";
            return new CloudBlobClient(new Uri(url), credentials);
        }
    }
}
