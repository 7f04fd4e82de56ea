using System;
using System.Collections.Generic;

namespace user
{
    public static class GladAclFlags
    {
        public const UInt32 GLAD_ACL_READ = 1;
        public const UInt32 GLAD_ACL_WRITE = 2;
        public const UInt32 GLAD_ACL_DELETE = 4;
        public const UInt32 GLAD_ACL_EDIT = 8;
        public const UInt32 GLAD_ACL_SETPERMISSION = 16;
    }

    /// <summary>The admin objects a user's ACLs name (user setting names under tag "user_acl").</summary>
    public static class GladAclObjects
    {
        public const string GLAD_STORAGE_MANAGER = "GLAD_STORAGE_MANAGER";
        public const string GLAD_AUDIT = "GLAD_AUDIT";
        public const string GLAD_DEV_MGR = "GLAD_DEV_MGR";
        public const string GLAD_CHANGE_LOG = "GLAD_CHANGE_LOG";
    }

    /// <summary>
    /// A user's rights on the admin objects (GLAD_AUDIT, GLAD_DEV_MGR …): per object the GladAclFlags
    /// it is granted, kept as user settings under tag "user_acl" (name = object, value = flags), or
    /// carried in the session as "object=flags;object=flags".
    /// </summary>
    public class GladUserAcls
    {
        public const string AclTag = "user_acl";
        Dictionary<string, UInt32> m_Acls = new Dictionary<string, UInt32>(StringComparer.OrdinalIgnoreCase);

        /// <summary>False when the text is not an ACL list.</summary>
        public bool InitializeFromString(Guid UserId, bool Merge, string Acls)
        {
            if (!Merge)
                m_Acls.Clear();
            foreach (string item in Acls.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = item.Split('=');
                UInt32 flags;
                if (kv.Length != 2 || !UInt32.TryParse(kv[1], out flags))
                    return false;
                m_Acls[kv[0]] = flags;
            }
            return true;
        }

        public void InitializeFromDB(Guid DomainId, Guid UserId)
        {
            m_Acls.Clear();
            foreach (NamedValue nv in ClusterSettings.GetUserSettings(UserId, AclTag))
            {
                UInt32 flags;
                if (UInt32.TryParse(nv.Value, out flags))
                    m_Acls[nv.Name] = flags;
            }
        }

        public bool HasAcls()
        {
            return m_Acls.Count != 0;
        }

        public bool TestObjectAccessRight(string ObjectName, UInt32 DesiredAccess)
        {
            UInt32 flags;
            return m_Acls.TryGetValue(ObjectName, out flags) && (flags & DesiredAccess) == DesiredAccess;
        }
    }
}
