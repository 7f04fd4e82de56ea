// Stands in for the AWS SDK for .NET v1 helper Amazon.Util.AWSSDKUtils (only the Amazon.S3 build):
// the two members 013 uses to sign S3 multipart requests itself; and keeps the namespace
// Amazon.S3.Util, which 013 imports without using any of its members.
#if AMAZON
extern alias aws;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Amazon.Util
{
    public static class AWSSDKUtils
    {
        public static string UrlEncode(string data, bool path)
        {
            return aws::Amazon.Util.AWSSDKUtils.UrlEncode(data, path);
        }

        /// <summary>Base64 of the keyed hash of the UTF-8 data, keyed with the UTF-8 key.</summary>
        public static string HMACSign(string data, string key, KeyedHashAlgorithm algorithm)
        {
            algorithm.Key = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}

namespace Amazon.S3.Util
{
    static class NamespaceKeeper
    {
    }
}
#endif
