using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>
    /// What the web services share: the caller's identity from its token, the named values
    /// ("meta") kept per user, and the catalogue of applications and storage services.
    /// </summary>
    public static class WebServiceLib
    {
        public static Guid IsGuid(string Text)
        {
            Guid g;
            return Guid.TryParse(Text, out g) ? g : Guid.Empty;
        }

        /// <summary>
        /// The user an identity token names, if that user exists and is not deleted.
        /// </summary>
        public static GuidResult GetUserIdByIdentityToken(string Token)
        {
            GuidResult gr = new GuidResult();
            Guid uid = AccessTicket.GetUserGuidByIdentityTicket(Token).Guid;
            DBUser user = uid == Guid.Empty ? null : DB.xaf_get_user_by_guid(uid);
            if (user == null || user.IsDeleted)
            {
                gr.Success = false;
                gr.Reason = FAILED_REASON.INVALID_TOKEN.ToString("f");
                return gr;
            }
            gr.Success = true;
            gr.Guid = uid;
            return gr;
        }

        /// <summary>
        /// Whose meta a call reads or writes. Empty, "self" or "." is the caller. Another user, by
        /// Guid or name, needs the system token, or the caller must be an admin of the same
        /// domain. A root admin's meta is the domain's.
        /// </summary>
        static GuidResult GetMetaOwner(string Token, string DomainUser, string Systok)
        {
            bool system = AccessTicket.CheckSystemToken(Systok);
            GuidResult gr = GetUserIdByIdentityToken(Token);
            if (!(String.IsNullOrEmpty(DomainUser) || DomainUser == "self" || DomainUser == "."))
            {
                Guid target = IsGuid(DomainUser);
                if (target == Guid.Empty)
                    target = DB.xaf_get_userid(DomainUser);
                if (!system)
                {
                    if (!gr.Success)
                        return gr;
                    if (!DB.same_domain(DB.xaf_get_username(gr.Guid), DB.xaf_get_username(target)) || !DB.isAdmin(gr.Guid))
                    {
                        gr.Success = false;
                        gr.Reason = FAILED_REASON.FAILED_DONOTMATCH.ToString("f");
                        return gr;
                    }
                }
                gr.Guid = target;
                gr.Success = true;
            }
            if (!gr.Success)
                return gr;
            DBUser user = DB.xaf_get_user_by_guid(gr.Guid);
            if (user == null)
            {
                gr.Success = false;
                gr.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
                return gr;
            }
            if (user.IsRootAdmin)
                gr.Guid = user.DomainId;
            return gr;
        }

        /// <summary>
        /// The named values of one tag; a null or "*" name gives them all. Reason carries the
        /// owner's Guid.
        /// </summary>
        public static MetaResult GetMeta(string Token, string DomainUser, string Name, string Tag, string Systok)
        {
            MetaResult mr = new MetaResult();
            GuidResult gr = GetMetaOwner(Token, DomainUser, Systok);
            if (!gr.Success)
            {
                mr.Success = false;
                mr.Reason = gr.Reason;
                return mr;
            }
            mr.MetaList = DB.xaf_get_named_value_byuid(gr.Guid, String.IsNullOrEmpty(Name) ? "*" : Name, Tag) ?? new List<NamedValue>();
            mr.Empty = mr.MetaList.Count == 0;
            mr.Success = true;
            mr.Reason = gr.Guid.ToString();
            return mr;
        }

        public static Result PutMeta(string Token, string DomainUser, string Name, string Value, string Tag)
        {
            Result r = new Result();
            GuidResult gr = GetMetaOwner(Token, DomainUser, null);
            if (!gr.Success)
            {
                r.Success = false;
                r.Reason = gr.Reason;
                return r;
            }
            r.Success = DB.xaf_put_named_value2(gr.Guid, Name, Value, Tag) > 0;
            if (!r.Success)
                r.Reason = FAILED_REASON.PUT_NAMEDVALUE_FAILED.ToString("f");
            return r;
        }

        /// <summary>
        /// Deletes the named values of a tag; "*" as the name or value matches any.
        /// </summary>
        public static Result DeleteMeta(string Token, string DomainUser, string Name, string Tag, string Value)
        {
            Result r = new Result();
            GuidResult gr = GetMetaOwner(Token, DomainUser, null);
            if (!gr.Success)
            {
                r.Success = false;
                r.Reason = gr.Reason;
                return r;
            }
            DB.xaf_delete_named_value(gr.Guid, Name, Tag, Value);
            r.Success = true;
            return r;
        }

        /// <summary>
        /// The caller's home storage registration: its descriptor is the Value, its row the NvGuid.
        /// </summary>
        public static NamedValue GetUserHomeStorageService(string Token)
        {
            GuidResult gr = GetMetaOwner(Token, null, null);
            if (!gr.Success)
                return null;
            List<NamedValue> list = DB.xaf_get_named_value_byuid(gr.Guid, Common.HomeStorageServiceString, Common.StorageDescriptorTag);
            return list == null || list.Count == 0 ? null : list[0];
        }

        public static List<AppNode> DBGetApplications()
        {
            return DB.xaf_enum_apps(false);
        }

        public static List<AppNode> DBGetStorageServices()
        {
            return DB.xaf_enum_apps(true);
        }
    }
}
