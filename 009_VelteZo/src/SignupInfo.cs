using System;
using user;

namespace VelteZo
{
    /// <summary>
    /// A storage sign-up request: the portal's storage wizards fill it and post its XML to a storage
    /// service's signupservice, which reads it back with fromXml. BringOwnAccount says the keys,
    /// bucket and folder (and AuthUrl, UserName or StorageRegion where the cloud needs them) are the
    /// user's own; ServiceGuid names the storage service (Guid.Empty means the service's default).
    /// </summary>
    public class SignupInfo : XMLBaseObject
    {
        public bool BringOwnAccount;
        public string AccessKeyId;
        public string SecretKey;
        public string Bucket;
        public string Folder;
        public string AuthUrl;
        public string UserName;
        public string StorageRegion;
        public Guid ServiceGuid = Guid.Empty;

        public override void CopyFields(object o1)
        {
            SignupInfo source = o1 as SignupInfo;
            if (source == null) return;

            BringOwnAccount = source.BringOwnAccount;
            AccessKeyId = source.AccessKeyId;
            SecretKey = source.SecretKey;
            Bucket = source.Bucket;
            Folder = source.Folder;
            AuthUrl = source.AuthUrl;
            UserName = source.UserName;
            StorageRegion = source.StorageRegion;
            ServiceGuid = source.ServiceGuid;
        }
    }
}
