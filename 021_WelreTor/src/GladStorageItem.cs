/*
 * Holds the description of one storage entry as plain settable properties: its name, owning user
 * name, type and provider as strings, and a sub-user flag that starts false. No property validates
 * or derives anything, and each one simply reads and writes its backing field.
 */
namespace WelreTor
{
    public class GladStorageItem
    {
        private string m_StorageName;
        public string StorageName
        {
            get { return m_StorageName; }
            set { m_StorageName = value; }
        }

        private string m_UserName;

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }
        private string m_StorageType;

        public string StorageType
        {
            get { return m_StorageType; }
            set { m_StorageType = value; }
        }


        private string m_StorageProvider;

        public string StorageProvider
        {
            get { return m_StorageProvider; }
            set { m_StorageProvider = value; }
        }

        private bool m_IsSubUserStorage = false;

        public bool IsSubUserStorage
        {
            get { return m_IsSubUserStorage; }
            set { m_IsSubUserStorage = value; }
        }
    }
}
