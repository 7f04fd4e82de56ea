using System;
using System.Collections.Generic;
using System.Linq;

namespace user
{
    public class AppliedPolicy
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// The policies a user's folders carry: settings of the user (tag "user_policy") named by the
    /// folder, valued by the policy; a path gets those of its folder and the folders above it.
    /// </summary>
    public class UserPolicyEngine
    {
        Guid m_UserId;
        List<NamedValue> m_Policies = new List<NamedValue>();

        public UserPolicyEngine(Guid UserId)
        {
            m_UserId = UserId;
        }

        public void Load()
        {
            m_Policies = ClusterSettings.GetUserSettings(m_UserId, "user_policy") ?? new List<NamedValue>();
        }

        public List<AppliedPolicy> GetAppliedPolicies(string Path)
        {
            string p = "/" + (Path ?? "").Trim('/');
            return m_Policies.Where(nv => p.StartsWith("/" + nv.Name.Trim('/') + "/") || p == "/" + nv.Name.Trim('/') || nv.Name == "/")
                .Select(nv => new AppliedPolicy { Name = nv.Value, Path = nv.Name }).ToList();
        }
    }
}
