/*
 * Client for the appliance's user-management REST service, covering users, metadata, shares and
 * ACLs, storage, quota, passwords, login, directory-user lookup and one plan upgrade. The
 * constructor picks the base endpoint once, and each call either appends a query string and uses
 * HttpGet, or builds a small namespaced XML body in memory and sends it with HttpPost. Each call
 * names the type it expects back and the operation's result element. When the reply is not of that
 * type, most methods return a fresh result with Success false and the reply, if it is a string, as
 * Reason. User_UserLogin stores tokens on the instance and then chains User_GetAccountInfo,
 * User_GetAcctInfoMeta and User_GetMeta to work out storage flags. UpgradeToPremium also reads
 * account info before updating the recurring profile and writing new account values.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Web.Configuration;
using System.Collections.Generic;
using System.Security.Permissions;

using user;

namespace VelteZo
{
    // Client library of the appliance services

    public class UserMgmtLib : WcfClientLibBase
    {
        /// <summary>
        /// Boolean fields go on the wire as these lowercase literals. Calls that use
        /// bool.ToString() add ToLower() so that "True" becomes the same "true" form.
        /// </summary>
        protected const string TRUE = "true";
        protected const string FALSE = "false";

        /// <summary>
        /// Only a null argument triggers the endpoint lookup. An explicit string, even an empty
        /// one, is stored in WcfEndPoint unchanged.
        /// </summary>
        public UserMgmtLib(string _WcfEndPoint = null)
        {
            if (_WcfEndPoint == null)
            {
                // The user-management root of the load balancer's current node is the preferred
                // default. If the node reports none, the fixed local address below is used
                // instead.
                string strUrl = user.LoadBalancer.GetCurrentNode().m_UserManagementRoot;
                // A null root falls back to a hard-coded local REST address, so a client built
                // without an argument always has some endpoint set.
                if (strUrl == null)
                    this.WcfEndPoint = "http://localhost:8080/rest/";
                else
                    this.WcfEndPoint = strUrl;
            }
            else
                this.WcfEndPoint = _WcfEndPoint;
        }

        /// <summary>
        /// Reads the user's home storage descriptor from metadata and rebuilds it with fromXml. It
        /// returns null when the lookup fails or finds no entries.
        /// </summary>
        public user.VelteZoDescriptor User_GetHomeStorage(string DomainUser)
        {
            // The descriptor is stored as metadata under the shared home-storage name from
            // user.Common and the "service_storage" tag. Success false or an empty MetaList both
            // lead to the null return.
            user.MetaResult mr = User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");
            if (mr.Success == false || mr.MetaList.Count == 0)
                return null;
            // Only the first matching entry is used, and its Value must hold the descriptor's XML.
            // Any further entries are ignored.
            string xml = mr.MetaList[0].Value;

            // A new descriptor is filled in place by fromXml from the stored XML text rather than
            // taken from the service reply directly.
            user.VelteZoDescriptor obj = new user.VelteZoDescriptor();
            obj.fromXml(xml);
            return obj;
        }

        /// <summary>
        /// Posts a DeleteUser request for the given email. The Delete flag is always sent, as
        /// "true" or "false".
        /// </summary>
        public user.Result User_DeleteUser(string Email, bool Delete)
        {
            // The operation name is appended directly to UserEndPoint, so that value must already
            // end with a separator.
            string wcf_uri = UserEndPoint + "deleteuser";

            // The request body is serialised into a MemoryStream and then read back as a string.
            // The same build, flush, rewind and read sequence is used by every POST in this class.
            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                // WriteStartDocument emits the XML declaration. Because the writer was given a
                // UTF8Encoding built with its default constructor, no byte-order mark precedes it.
                writer.WriteStartDocument();
                // The root element is named after the service operation and qualified with the
                // service namespace. The matching reply element passed to HttpPost is the same
                // name plus "Result".
                writer.WriteStartElement("DeleteUser", "http://tempuri.org/");
                // A null Email leaves out the Email element entirely instead of sending an empty
                // one.
                if (Email != null)
                {
                    writer.WriteElementString("Email", Email);
                }
                // Unlike the optional strings, the boolean is written in both cases, so the server
                // always receives an explicit Delete value.
                if (Delete == true)
                {
                    writer.WriteElementString("Delete", TRUE);
                }
                else
                {
                    writer.WriteElementString("Delete", FALSE);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // The writer buffers output, so Flush must come before the stream is rewound.
                // Without it ReadToEnd could see a partial or empty document.
                writer.Flush();

                // After writing, the stream position is at the end. Rewinding to 0 lets the
                // StreamReader read the whole body from the start.
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    // The complete XML document becomes the string body of the POST.
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    // The result type tells HttpPost what to build from the reply, and
                    // "DeleteUserResult" is the reply element name.
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "DeleteUserResult");

                    writer.Close();

                    // The cast with as yields null for any reply that is not a user.Result,
                    // including a string, and that null selects the failure path.
                    user.Result aresult = myobj as user.Result;
                    // The fallback result already exists, so callers always get a non-null
                    // user.Result from this method.
                    if (aresult == null)
                    {
                        result.Success = false;
                        // A string reply becomes the failure Reason. Any other unexpected object
                        // makes Reason null.
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Lists shares for a user through a GET. Guid.Empty leaves out the uid parameter
        /// altogether.
        /// </summary>
        public user.ShareForSysResult SysEnumShareForUser(Guid UserGuid)
        {
            string wcf_uri = UserEndPoint + "sysenumshare";

            // The default Guid format is wrapped in braces here. For example,
            // 12345678-aaaa-bbbb-cccc-1234567890ab becomes
            // "sysenumshare?uid={12345678-aaaa-bbbb-cccc-1234567890ab}".
            if (UserGuid != Guid.Empty)
                wcf_uri = wcf_uri + "?uid={" + UserGuid.ToString() + "}";

            user.ShareForSysResult result = new user.ShareForSysResult();
            // The reply is requested as ShareForSysResult under the "SysEnumShareForUserResult"
            // element.
            object file_list = HttpGet(wcf_uri, result.GetType(), "SysEnumShareForUserResult");
            user.ShareForSysResult share_result = file_list as user.ShareForSysResult;
            if (share_result == null)
            {
                result.Success = false;
                result.Reason = file_list as string;
                return result;
            }

            // This is the same object as share_result, which has already been checked for null, so
            // it is always non-null here.
            return file_list as user.ShareForSysResult;
        }

        /// <summary>
        /// Enumerates users through a GET. The noroot parameter is always present, and the optional
        /// pattern is appended after it with "&amp;".
        /// </summary>
        public user.EnumUserResult User_EnumUser(bool NoRoot = true, string Pattern = null)
        {
            string wcf_uri = UserEndPoint + "enumuser";
            // noroot is always written first, which is why the pattern below can safely start with
            // "&" instead of "?".
            if (NoRoot == true)
            {
                wcf_uri += "?noroot=true";
            }
            else
            {
                wcf_uri += "?noroot=false";
            }

            if (String.IsNullOrEmpty(Pattern) == false)
            {
                // The pattern is URL-encoded. For example, NoRoot true with Pattern "a b" gives
                // "enumuser?noroot=true&p=a+b", since HttpUtility.UrlEncode turns a space into
                // "+".
                wcf_uri = wcf_uri + "&p=" + System.Web.HttpUtility.UrlEncode(Pattern);
            }

            user.EnumUserResult result = new user.EnumUserResult();
            object file_list = HttpGet(wcf_uri, result.GetType(), "EnumUserResult");

            user.EnumUserResult flist = file_list as user.EnumUserResult;
            if (flist == null)
            {
                result.Success = false;
                result.Reason = file_list as string;
                return result;
            }

            return flist;
        }

        /// <summary>
        /// A system-level user search that needs a pattern. With a null or empty pattern, no
        /// request is made.
        /// </summary>
        public user.EnumUserResult User_SysEnumUser(string Pattern)
        {
            string wcf_uri = UserEndPoint + "sysenumuser";

            user.EnumUserResult result = new user.EnumUserResult();

            // A non-empty pattern becomes the only query parameter, "?p=...", URL-encoded as in
            // User_EnumUser.
            if (String.IsNullOrEmpty(Pattern) == false)
            {
                wcf_uri = wcf_uri + "?p=" + System.Web.HttpUtility.UrlEncode(Pattern);
            }
            else
                return result;
            // This line is reached only with a pattern. The empty case has already returned the
            // blank EnumUserResult, with whatever defaults that type sets.
            object file_list = HttpGet(wcf_uri, result.GetType(), "SysEnumUserResult");

            user.EnumUserResult flist = file_list as user.EnumUserResult;
            if (flist == null)
            {
                result.Success = false;
                result.Reason = file_list as string;
                return result;
            }

            return flist;
        }

        /// <summary>
        /// Posts GetAccountInfo and returns the account's name and value pairs as a MetaResult.
        /// User_UserLogin and UpgradeToPremium both call it with null.
        /// </summary>
        public user.MetaResult User_GetAccountInfo(string DomainUser)
        {
            string wcf_uri = UserEndPoint + "getacctinfo";

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GetAccountInfo", "http://tempuri.org/");
                // With a null DomainUser the GetAccountInfo element is sent with no children at
                // all.
                if (DomainUser != null)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.MetaResult result = new user.MetaResult();
                    // The reply must be a MetaResult under "GetAccountInfoResult". Otherwise the
                    // failure path below builds one.
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "GetAccountInfoResult");

                    user.MetaResult aresult = myobj as user.MetaResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    writer.Close();

                    // This is the same reply already cast to aresult, which is known to be
                    // non-null at this point.
                    return myobj as user.MetaResult;
                }
            }
        }

        /// <summary>
        /// Looks up an "acct_info" metadata value by name without naming a user, because the
        /// DomainUser element is left out of the request. It returns the first value, or null.
        /// </summary>
        public string User_GetAcctInfoMeta(string Name)
        {
            // The tag is fixed to "acct_info", so this reads the same store that the two-argument
            // overload below reads.
            user.MetaResult mr = User_GetMeta(null, Name, "acct_info");
            // A null result, a failed call or an empty list all give null, so callers cannot tell
            // "not set" apart from "lookup failed".
            if (mr == null || mr.Success == false || mr.MetaList.Count == 0)
                return null;

            return mr.MetaList[0].Value;
        }
        /// <summary>
        /// Same lookup for a specific DomainUser. User_UserLogin uses it with a DomainId string to
        /// read "AccountProdType".
        /// </summary>
        public string User_GetAcctInfoMeta(string DomainUser, string Name)
        {
            user.MetaResult mr = User_GetMeta(DomainUser, Name, "acct_info");
            if (mr == null || mr.Success == false || mr.MetaList.Count == 0)
                return null;

            return mr.MetaList[0].Value;
        }

        /// <summary>
        /// The general metadata query behind User_GetHomeStorage, both User_GetAcctInfoMeta
        /// overloads and the group-policy check in User_UserLogin. Each null argument is left out
        /// of the GetMeta body.
        /// </summary>
        public user.MetaResult User_GetMeta(string DomainUser, string Name, string Tag)
        {
            string wcf_uri = UserEndPoint + "getmeta";

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GetMeta", "http://tempuri.org/");
                // Elements are written in the order DomainUser, Name, Tag. Any of them may be
                // absent, so the body can be an empty GetMeta element.
                if (DomainUser != null)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                if (Name != null)
                {
                    writer.WriteElementString("Name", Name);
                }
                if (Tag != null)
                {
                    writer.WriteElementString("Tag", Tag);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.MetaResult result = new user.MetaResult();
                    // The reply element is "GetMetaResult". Callers read MetaList[0].Value, so
                    // they depend on the service putting the wanted entry first.
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "GetMetaResult");

                    user.MetaResult aresult = myobj as user.MetaResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    writer.Close();

                    return myobj as user.MetaResult;
                }
            }
        }

        /// <summary>
        /// Stores one metadata value. Each of DomainUser, Name, Value and Tag is sent only when
        /// non-null.
        /// </summary>
        public user.Result User_PutMeta(string DomainUser, string name, string value, string tag)
        {
            string wcf_uri = UserEndPoint + "putmeta";

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("PutMeta", "http://tempuri.org/");
                if (DomainUser != null)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                if (name != null)
                {
                    writer.WriteElementString("Name", name);
                }
                // Only null is filtered here, so an empty-string value is still sent as an
                // element, unlike in User_DeleteMeta.
                if (value != null)
                {
                    writer.WriteElementString("Value", value);
                }
                if (tag != null)
                {
                    writer.WriteElementString("Tag", tag);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PutMetaResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Removes metadata that matches the supplied fields. Null and empty strings are both left
        /// out, so passing "" works like not passing the field at all.
        /// </summary>
        public user.Result User_DeleteMeta(string DomainUser, string Name, string Tag, string Value)
        {
            string wcf_uri = UserEndPoint + "deletemeta";

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("DeleteMeta", "http://tempuri.org/");
                // IsNullOrEmpty is used here, unlike the null-only checks in User_PutMeta and
                // User_GetMeta. An empty DomainUser therefore never reaches the server.
                if (String.IsNullOrEmpty(DomainUser) == false)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                if (String.IsNullOrEmpty(Name) == false)
                {
                    writer.WriteElementString("Name", Name);
                }
                if (String.IsNullOrEmpty(Tag) == false)
                {
                    writer.WriteElementString("Tag", Tag);
                }
                if (String.IsNullOrEmpty(Value) == false)
                {
                    // Value is written last, after Tag, which differs from the Name, Value, Tag
                    // order User_PutMeta uses.
                    writer.WriteElementString("Value", Value);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "DeleteMetaResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Creates a user with optional description and account info. The two flags are always sent
        /// as literals, and the element order follows the parameters.
        /// </summary>
        public user.Result User_CreateUserEx(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, List<user.NamedValue> AcctInfo, string Desc)
        {
            string wcf_uri = UserEndPoint + "createuserex";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("CreateUserEx", "http://tempuri.org/");
                if (FirstName != null)
                {
                    writer.WriteElementString("FirstName", FirstName);
                }
                if (LastName != null)
                {
                    writer.WriteElementString("LastName", LastName);
                }
                if (Email != null)
                {
                    writer.WriteElementString("Email", Email);
                }
                if (Password != null)
                {
                    writer.WriteElementString("Password", Password);
                }
                if (IsAdmin == true)
                {
                    writer.WriteElementString("IsAdmin", TRUE);
                }
                else
                {
                    writer.WriteElementString("IsAdmin", FALSE);
                }
                if (CreateHomeDir == true)
                {
                    writer.WriteElementString("CreateHomeDir", TRUE);
                }
                else
                {
                    writer.WriteElementString("CreateHomeDir", FALSE);
                }
                // The packed account info goes between CreateHomeDir and Desc. An empty or null
                // list adds nothing, so Desc can directly follow the flags.
                UserMgmtLib.AddAcctInfo(AcctInfo, writer);
                // Desc is the only addition over User_CreateUser, and it is left out when null.
                if (Desc != null)
                {
                    writer.WriteElementString("Desc", Desc);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    // The request goes to "createuserex" and expects "CreateUserExResult", which
                    // keeps it separate from the plain createuser operation.
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "CreateUserExResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Same body as User_CreateUserEx without Desc, posted to "createuser".
        /// </summary>
        public user.Result User_CreateUser(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, List<user.NamedValue> AcctInfo)
        {
            string wcf_uri = UserEndPoint + "createuser";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("CreateUser", "http://tempuri.org/");
                if (FirstName != null)
                {
                    writer.WriteElementString("FirstName", FirstName);
                }
                if (LastName != null)
                {
                    writer.WriteElementString("LastName", LastName);
                }
                if (Email != null)
                {
                    writer.WriteElementString("Email", Email);
                }
                if (Password != null)
                {
                    writer.WriteElementString("Password", Password);
                }
                if (IsAdmin == true)
                {
                    writer.WriteElementString("IsAdmin", TRUE);
                }
                else
                {
                    writer.WriteElementString("IsAdmin", FALSE);
                }
                if (CreateHomeDir == true)
                {
                    writer.WriteElementString("CreateHomeDir", TRUE);
                }
                else
                {
                    writer.WriteElementString("CreateHomeDir", FALSE);
                }
                // AcctInfo is the last child here, so the server sees it after CreateHomeDir.
                UserMgmtLib.AddAcctInfo(AcctInfo, writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "CreateUserResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Sends only the packed account-info element. With a null or empty list the SetAccountInfo
        /// element is posted with no children.
        /// </summary>
        public user.Result User_SetAccountInfo(List<user.NamedValue> AcctInfo)
        {
            string wcf_uri = UserEndPoint + "setacctinfo";


            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("SetAccountInfo", "http://tempuri.org/");
                // This is the only content of the body. UpgradeToPremium uses this call to save
                // the new plan values it builds.
                UserMgmtLib.AddAcctInfo(AcctInfo, writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "SetAccountInfoResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Registers a user through "registeruser" with optional name, email, password and
        /// organization, plus packed account info. No admin flag is sent.
        /// </summary>
        public user.Result User_RegisterAdminUser(string FirstName, string LastName, string Email, string Password, string Organization, List<user.NamedValue> AcctInfo)
        {
            string wcf_uri = UserEndPoint + "registeruser";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("RegisterAdminUser", "http://tempuri.org/");
                if (FirstName != null)
                {
                    writer.WriteElementString("FirstName", FirstName);
                }
                if (LastName != null)
                {
                    writer.WriteElementString("LastName", LastName);
                }
                if (Email != null)
                {
                    writer.WriteElementString("Email", Email);
                }
                if (Password != null)
                {
                    writer.WriteElementString("Password", Password);
                }
                if (Organization != null)
                {
                    writer.WriteElementString("Organization", Organization);
                }
                // Account info follows Organization and is omitted for a null or empty list.
                UserMgmtLib.AddAcctInfo(AcctInfo, writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "RegisterAdminUserResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Packs name and value pairs into one base64 text element named AcctInfo. Nothing is
        /// written for a null or empty list.
        /// </summary>
        private static void AddAcctInfo(List<user.NamedValue> AcctInfo, XmlTextWriter writer)
        {
            //--base64(User.FirstName\r\nUser.Lastname\r\nUser.Company\r\netc)

            if (AcctInfo != null && AcctInfo.Count > 0)
            {
                // Each pair contributes two lines: the name, then the value. AppendLine uses
                // Environment.NewLine, which is "\r\n" on Windows, matching the comment above.
                StringBuilder sb = new StringBuilder();
                foreach (NamedValue nv in AcctInfo)
                {
                    // A null Name or Value still produces its line, as an empty line, so the
                    // strict name-line, value-line alternation is kept.
                    sb.AppendLine(nv.Name);
                    sb.AppendLine(nv.Value);
                }

                // The text is UTF-8 encoded before base64. For example, one pair Company/X gives
                // the bytes of "Company\r\nX\r\n", and that base64 string becomes the element
                // value.
                byte[] bMsg = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                writer.WriteElementString("AcctInfo", System.Convert.ToBase64String(bMsg));
            }
        }

        /// <summary>
        /// Posts an empty WebLogout element. There are no parameters, so the request depends only
        /// on the endpoint and instance state.
        /// </summary>
        public user.Result User_UserLogout()
        {
            string wcf_uri = UserEndPoint + "weblogout";

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("WebLogout", "http://tempuri.org/");
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    // The fallback and the type passed to HttpPost are LoginResult, while the
                    // method returns it as a plain user.Result.
                    user.LoginResult result = new user.LoginResult();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "WebLogoutResult");

                    writer.Close();

                    // Here the reply is cast to user.Result rather than LoginResult. Any
                    // Result-derived reply passes the check.
                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }

            }
        }

        /// <summary>
        /// Removes a storage entry by name. A null Name sends an empty RemoveStorage element.
        /// </summary>
        public user.Result User_RemoveStorage(string Name)
        {
            string wcf_uri = UserEndPoint + "removestorage";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("RemoveStorage", "http://tempuri.org/");
                if (Name != null)
                {
                    writer.WriteElementString("Name", Name);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "RemoveStorageResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Posts to the namespace service on the same site as the current web request rather than
        /// to UserEndPoint. It therefore only works inside an HTTP request context.
        /// </summary>
        public user.Result User_AddStorageNameSpace(string Name, string Value)
        {
            // The absolute URL of the incoming page request is the base for the namespace address.
            string mycurUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            // This is the first occurrence of "/portal" in the URL. Everything before it is
            // treated as the site root.
            int index = mycurUrl.IndexOf("/portal");
            // For example, if "/portal" starts at index 20, the first 20 characters are kept and
            // "/namespace/n.svc/xmladdstorage" is appended.
            string wcf_uri = mycurUrl.Substring(0, index) + "/namespace/n.svc/xmladdstorage";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                // The root element is "XMLAddStorage", and the expected reply element is
                // "XMLAddStorageResult".
                writer.WriteStartElement("XMLAddStorage", "http://tempuri.org/");
                if (Name != null)
                {
                    writer.WriteElementString("Name", Name);
                }
                if (Value != null)
                {
                    writer.WriteElementString("Value", Value);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "XMLAddStorageResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Adds named storage through the user service with the same optional Name and Value pair
        /// that the namespace variant above sends.
        /// </summary>
        public user.Result User_AddStorage(string Name, string Value)
        {
            string wcf_uri = UserEndPoint + "addstorage";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("AddStorage", "http://tempuri.org/");
                if (Name != null)
                {
                    writer.WriteElementString("Name", Name);
                }
                if (Value != null)
                {
                    writer.WriteElementString("Value", Value);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "AddStorageResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Sends quota and used values, both always present, as decimal strings.
        /// </summary>
        public user.Result User_UpdateQuotaUsed_Namespace(long Quota, long Used)
        {
            string wcf_uri = UserEndPoint + "updatequotaused";


            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UpdateQuotaUsed", "http://tempuri.org/");
                // long.ToString uses the current culture, but plain integers carry no group
                // separators. For example, 1073741824 is sent unchanged.
                writer.WriteElementString("Quota", Quota.ToString());
                writer.WriteElementString("Used", Used.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.Result result = new user.Result();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UpdateQuotaUsedResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Exchanges a ticket and email for a login result with a GET. Both values travel
        /// URL-encoded in the query string.
        /// </summary>
        public user.LoginResult User_PeerGetToken(string Ticket, string UserEmail)
        {
            // Both parameters are always present. HttpUtility.UrlEncode returns null for a null
            // string, and concatenation turns that into nothing, giving for example "t=&e=".
            string wcf_uri = UserEndPoint + "peertoken?t=" + System.Web.HttpUtility.UrlEncode(Ticket) + "&e=" + System.Web.HttpUtility.UrlEncode(UserEmail);

            user.LoginResult result = new user.LoginResult();
            object file_list = HttpGet(wcf_uri, result.GetType(), "PeerGetTokenResult");

            user.LoginResult flist = file_list as user.LoginResult;
            if (flist == null)
            {
                result.Success = false;
                result.Reason = file_list as string;
                return result;
            }

            return flist;
        }

        /// <summary>
        /// Looks up a user by id and returns the LoginResult reply as is.
        /// </summary>
        public user.LoginResult User_GetUserById(string userid)
        {
            string wcf_uri = UserEndPoint + "getuserbyid";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("GetUserById", "http://tempuri.org/");
                // UserId is written unconditionally, so a null id still produces the element, with
                // no value.
                writer.WriteElementString("UserId", userid);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.LoginResult result = new user.LoginResult();

                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "GetUserByIdResult");
                    writer.Close();

                    user.LoginResult aresult = myobj as user.LoginResult;

                    // Unlike most methods here, no fallback is built, so a reply of any other type
                    // returns null to the caller.
                    return aresult;
                }
            }
        }

        /// <summary>
        /// Logs in and then enriches the returned user with product type, edition and storage flags
        /// taken from account info, metadata and app settings. It also stores tokens on this
        /// instance.
        /// </summary>
        public user.LoginResult User_UserLogin(string username, string password)
        {
            string wcf_uri = UserEndPoint + "weblogin";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("WebLogin", "http://tempuri.org/");
                // The element names here are lowercase "username" and "password", unlike the
                // capitalised names used by the other operations.
                if (username != null)
                {
                    writer.WriteElementString("username", username);
                }
                if (password != null)
                {
                    writer.WriteElementString("password", password);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    user.LoginResult result = new user.LoginResult();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "WebLoginResult");

                    writer.Close();

                    user.LoginResult aresult = myobj as user.LoginResult;
                    // All enrichment runs only for a successful login. A failed LoginResult skips
                    // to the null check and the mount-policy block below.
                    if (aresult != null && aresult.Success == true)
                    {
                        // The login cookie is kept on the instance before the follow-up calls.
                        // Every later request in this method goes through the same object.
                        this.x_glad_token = aresult.Cookie;
                        // These are baseline values. All of the storage flags start false and the
                        // product type starts at the fixed default string.
                        aresult.User.ProductType = "GCLOUD"; // Default
                        aresult.User.HasStorage = false;
                        aresult.User.SnapshotBackup = false;
                        aresult.User.MountCloudStorage = false;
                        // Account info is read with a null DomainUser, which sends the
                        // account-info request without naming a user.
                        user.MetaResult mr = User_GetAccountInfo(null);
                        // If account info cannot be read, the login still counts as successful.
                        // The user keeps the baseline flags set above, and only Reason carries the
                        // account-info error.
                        if (mr == null || mr.Success == false)
                        {
                            if (mr != null)
                                aresult.Reason = mr.Reason;

                            return aresult;
                        }

                        // Edition defaults to "team" before the metadata loop. Without an
                        // AccountProdType entry, the edition rules below give all three storage
                        // flags true.
                        aresult.User.Edition = "team";
                        // Names are compared case-insensitively. When a name appears more than
                        // once, the last entry in MetaList wins.
                        foreach (user.NamedValue nv in mr.MetaList)
                        {
                            // ProductType is copied through as stored, with no check that the
                            // value is known.
                            if (String.Compare(nv.Name, "ProductType", true) == 0)
                            {
                                aresult.User.ProductType = nv.Value;
                            }
                            else if (String.Compare(nv.Name, "HasStorage", true) == 0)
                            {
                                // Only a case-insensitive "true" turns storage on here. Any other
                                // value, including an empty string, sets both flags false.
                                if (String.Compare(nv.Value, TRUE, true) == 0)
                                {
                                    aresult.User.HasStorage = true; // default is false
                                    aresult.User.SnapshotBackup = true; // default is false.
                                }
                                else
                                {
                                    aresult.User.HasStorage = false;
                                    aresult.User.SnapshotBackup = false;
                                }
                            }
                            else if (String.Compare(nv.Name, "AutoUpgrade", true) == 0)
                            {
                                // AutoUpgrade only ever clears EnforceQuotaOnClient. When it is
                                // not "true", the value from the login reply is left as it was.
                                if (String.Compare(nv.Value, TRUE, true) == 0)
                                {
                                    aresult.User.EnforceQuotaOnClient = false;
                                }
                            }
                            else if (String.Compare(nv.Name, "AccountProdType", true) == 0)
                            {
                                // AccountProdType replaces the "team" default, and the edition
                                // rules below then turn it into flags.
                                aresult.User.Edition = nv.Value;
                            }
                        }

                        // For non-admin users, the edition is taken from the account metadata,
                        // read under the user's DomainId, when that value is set.
                        if (aresult.User.IsAdmin == false)
                        {
                            // A system token is fetched and stored on the instance before the
                            // metadata read on the next lines.
                            string token_sys = AccessTicket.GetSystemToken("user_registeradmin");
                            this.x_glad_sys_token = token_sys;
                            // The DomainId is sent as its string form in the DomainUser element,
                            // with the name "AccountProdType" and the "acct_info" tag.
                            string ShadowMtEdition = User_GetAcctInfoMeta(aresult.User.DomainId.ToString(), "AccountProdType");
                            // An empty or missing value leaves the edition from the user's own
                            // account info in place.
                            if (!string.IsNullOrEmpty(ShadowMtEdition))
                                aresult.User.Edition = ShadowMtEdition;
                        }

                        // This branch chain sets HasStorage, SnapshotBackup and MountCloudStorage
                        // in every case. For example, an empty edition gives storage and snapshot
                        // true but mount false.
                        if (String.IsNullOrEmpty(aresult.User.Edition))
                        {
                            aresult.User.MountCloudStorage = false;
                            aresult.User.HasStorage = true;
                            aresult.User.SnapshotBackup = true;
                        }
                        else if (string.Compare(aresult.User.Edition, "prem", true) == 0)
                        {
                            // "prem" and "team", compared without regard to case, both turn on all
                            // three features.
                            aresult.User.MountCloudStorage = true;
                            aresult.User.HasStorage = true;
                            aresult.User.SnapshotBackup = true;
                        }
                        else if (string.Compare(aresult.User.Edition, "team", true) == 0)
                        {
                            aresult.User.MountCloudStorage = true;
                            aresult.User.HasStorage = true;
                            aresult.User.SnapshotBackup = true;
                        }
                        else
                        {
                            // Any other edition string turns off storage and snapshot but still
                            // asks to mount cloud storage, which is then checked against policy
                            // below.
                            aresult.User.HasStorage = false;
                            aresult.User.SnapshotBackup = false;
                            aresult.User.MountCloudStorage = true;
                        }
                    }

                    // Reached only when the reply was not a LoginResult. A failed login that did
                    // return a LoginResult bypasses this and is returned at the end.
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    // Every path that left MountCloudStorage true is checked again here against
                    // the brand setting and the user's group policy.
                    if (aresult != null && aresult.User != null && aresult.User.MountCloudStorage == true)
                    {
                        // A system token is set on the instance again for the policy lookup, which
                        // covers admin users who skipped the earlier branch.
                        string token_sys = AccessTicket.GetSystemToken("user_registeradmin");
                        this.x_glad_sys_token = token_sys;
                        // The brand setting comes from appSettings. A missing key is treated the
                        // same as not disabling attachment.
                        string noAttachStorage = ConfigurationManager.AppSettings["Brand_NoAttachStorage"];
                        // Only the value "True", in any letter case, disables mounting. Other
                        // non-empty values fall through to the policy lookup.
                        if (!string.IsNullOrEmpty(noAttachStorage) && string.Compare(noAttachStorage, "True", true) == 0)
                        {
                            aresult.User.MountCloudStorage = false;
                        }
                        else
                        {
                            // The group policy is read as metadata for the user's DomainId, with
                            // the name "AllowAttach@4" and the "group_policy" tag.
                            user.MetaResult mr2 = User_GetMeta(aresult.User.DomainId.ToString(), "AllowAttach@4", "group_policy");

                            // A missing, failed or empty policy result denies mounting. Only a
                            // first value equal to "true", ignoring case, allows it.
                            if (mr2 == null || mr2.Success == false || mr2.MetaList.Count == 0)
                            {
                                aresult.User.MountCloudStorage = false;
                            }
                            else if (string.Compare(mr2.MetaList[0].Value, TRUE, true) == 0)
                                aresult.User.MountCloudStorage = true;
                            else
                                aresult.User.MountCloudStorage = false;
                        }
                    }

                    // The user and flags are returned even when only some of the follow-up lookups
                    // succeeded, since their failures are never reported in Success.
                    return aresult;
                }
            }
        }

        #region xmlpeer
        /// <summary>
        /// Lists peer share ACLs for a path location. The path element is sent even when the path
        /// is null.
        /// </summary>
        public user.PeerACLResult User_PeerEnumShareACL(string PathLocation)
        {
            user.PeerACLResult result = new user.PeerACLResult();
            string wcf_uri = UserEndPoint + "peerenumshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerEnumShareACL", "http://tempuri.org/");
                // PathLocation is written without a null check, so a null path produces the
                // element with no value.
                writer.WriteElementString("PathLocation", PathLocation);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerEnumShareACLResult");

                    writer.Close();

                    user.PeerACLResult aresult = myobj as user.PeerACLResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Lists shares received by the given email. A null email leaves the element out, giving an
        /// empty PeerEnumShareReceived element.
        /// </summary>
        public user.PeerReceivedResult User_PeerEnumShareReceived(string UserEmail)
        {
            user.PeerReceivedResult result = new user.PeerReceivedResult();

            string wcf_uri = UserEndPoint + "peerenumsharereceived";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerEnumShareReceived", "http://tempuri.org/");
                if (UserEmail != null)
                {
                    writer.WriteElementString("UserEmail", UserEmail);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    // The fallback PeerReceivedResult is created before the body is built and
                    // doubles as the type passed to HttpPost.
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerEnumShareReceivedResult");

                    writer.Close();

                    user.PeerReceivedResult aresult = myobj as user.PeerReceivedResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Enumerates share ACLs for a Guid. ByShare and ByUser are both always sent, so the server
        /// receives an explicit value for each.
        /// </summary>
        public user.ACLResult User_EnumShareACL(Guid Uid, bool ByShare, bool ByUser)
        {
            user.ACLResult result = new user.ACLResult();
            string wcf_uri = UserEndPoint + "enumshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("EnumShareACL", "http://tempuri.org/");
                // The Guid is sent in its default hyphenated form without braces, unlike the
                // braced form in SysEnumShareForUser's query string.
                writer.WriteElementString("Uid",Uid.ToString());
                if (ByShare == true)
                {
                    writer.WriteElementString("ByShare", TRUE);
                }
                else
                {
                    writer.WriteElementString("ByShare", FALSE);
                }
                if (ByUser == true)
                {
                    writer.WriteElementString("ByUser", TRUE);
                }
                else
                {
                    writer.WriteElementString("ByUser", FALSE);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "EnumShareACLResult");

                    writer.Close();

                    user.ACLResult aresult = myobj as user.ACLResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Removes a peer's ACL entry from a share. ShareUid and UserEmail are always written.
        /// </summary>
        public user.Result User_PeerRemoveShareACL(Guid ShareUid, string UserEmail)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "peerremoveshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerRemoveShareACL", "http://tempuri.org/");
                writer.WriteElementString("ShareUid", ShareUid.ToString());
                writer.WriteElementString("UserEmail", UserEmail);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerRemoveShareACLResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Removes the ACL entry linking a user Guid to a share Guid. Both identifiers are always
        /// present in the body.
        /// </summary>
        public user.Result User_RemoveShareACL(Guid UserGuid, Guid ShareGuid)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "removeshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("RemoveShareACL", "http://tempuri.org/");
                writer.WriteElementString("UserGuid", UserGuid.ToString());
                writer.WriteElementString("ShareGuid", ShareGuid.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "RemoveShareACLResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Deletes a share by Guid. The ShareGuid element is the only content of the body.
        /// </summary>
        public user.Result User_RemoveShare(Guid ShareGuid)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "removeshare";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("RemoveShare", "http://tempuri.org/");
                writer.WriteElementString("ShareGuid", ShareGuid.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "RemoveShareResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Publishes a peer share and returns its Guid result. Name, PathLocation, IsDir,
        /// WillExpire, Minutes and FileSize are always sent, while Memo and Password are optional.
        /// </summary>
        public user.GuidResult User_PeerAddShare(string Name, string PathLocation, bool IsDir, string Memo, string Password, bool WillExpire, long Minutes = 120, long FileSize = 0)
        {
            user.GuidResult result = new user.GuidResult();

            string wcf_uri = UserEndPoint + "peeraddshare";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerAddShare", "http://tempuri.org/");
                writer.WriteElementString("Name", Name);
                writer.WriteElementString("PathLocation", PathLocation);
                // bool.ToString gives "True" or "False", so ToLower yields "true" or "false",
                // matching the TRUE and FALSE literals used elsewhere.
                writer.WriteElementString("IsDir", IsDir.ToString().ToLower());
                if (Memo != null)
                {
                    writer.WriteElementString("Memo", Memo);
                }
                if (Password != null)
                {
                    writer.WriteElementString("Password", Password);
                }
                writer.WriteElementString("WillExpire", WillExpire.ToString().ToLower());
                // Minutes defaults to 120 and is sent even when WillExpire is false.
                writer.WriteElementString("Minutes", Minutes.ToString());
                // Directories always report size 0. For example, IsDir true with FileSize 4096
                // sends "0".
                if (IsDir == true)
                    FileSize = 0;
                writer.WriteElementString("FileSize", FileSize.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerAddShareResult");

                    writer.Close();

                    user.GuidResult aresult = myobj as user.GuidResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Withdraws a peer share identified by its path location. The path is always written.
        /// </summary>
        public user.Result User_PeerRemoveShare(string PathLocation)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "peerremoveshare";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerRemoveShare", "http://tempuri.org/");
                writer.WriteElementString("PathLocation", PathLocation);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerRemoveShareResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Creates a share for a directory location. WillExpire is sent as a literal and Minutes
        /// defaults to 60, which is half the peer default.
        /// </summary>
        public user.Result User_AddShare(string Name, string DirLocation, bool WillExpire, long Minutes = 60)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "addshare";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("AddShare", "http://tempuri.org/");
                writer.WriteElementString("Name", Name);
                writer.WriteElementString("DirLocation", DirLocation);
                if (WillExpire == true)
                {
                    writer.WriteElementString("WillExpire", TRUE);
                }
                else
                {
                    writer.WriteElementString("WillExpire", FALSE);
                }
                writer.WriteElementString("Minutes", Minutes.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "AddShareResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Grants a peer, identified by email, access to a share. The read, write and delete flags
        /// are all sent, Password is optional and expiry defaults to 120 minutes.
        /// </summary>
        public user.Result User_PeerAddShareACL(string UserEmail, Guid ShareGuid, bool CanRead, bool CanWrite, bool CanDelete, string Password, long ExpireMinutes = 120)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "peeraddshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("PeerAddShareACL", "http://tempuri.org/");
                writer.WriteElementString("UserEmail", UserEmail);
                writer.WriteElementString("ShareGuid", ShareGuid.ToString());
                writer.WriteElementString("CanRead", CanRead.ToString().ToLower());
                writer.WriteElementString("CanWrite", CanWrite.ToString().ToLower());
                writer.WriteElementString("CanDelete", CanDelete.ToString().ToLower());
                if (Password != null)
                    writer.WriteElementString("Password", Password);
                // String.Format with "{0}" gives the plain decimal form of the expiry. For
                // example, 120 becomes "120".
                writer.WriteElementString("ExpireMinutes", String.Format("{0}",ExpireMinutes));
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "PeerAddShareACLResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Adds a user and share ACL with an allow or deny flag plus read and write permissions.
        /// All three flags are always sent.
        /// </summary>
        public user.Result User_AddShareACL(Guid UserGuid, Guid ShareGuid, bool AllowDeny, bool CanRead, bool CanWrite)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "addshareacl";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("AddShareACL", "http://tempuri.org/");
                writer.WriteElementString("UserGuid", UserGuid.ToString());
                writer.WriteElementString("ShareGuid", ShareGuid.ToString());
                if (AllowDeny == true)
                {
                    writer.WriteElementString("AllowDeny", TRUE);
                }
                else
                {
                    writer.WriteElementString("AllowDeny", FALSE);
                }
                if (CanRead == true)
                {
                    writer.WriteElementString("CanRead", TRUE);
                }
                else
                {
                    writer.WriteElementString("CanRead", FALSE);
                }
                if (CanWrite == true)
                {
                    writer.WriteElementString("CanWrite", TRUE);
                }
                else
                {
                    writer.WriteElementString("CanWrite", FALSE);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "AddShareACLResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// GET that lists published peer shares. The path "enumpeershare" differs from the
        /// "PeerEnumPublishedShareResult" element name.
        /// </summary>
        public user.PeerShareResult User_PeerEnumPublishedShare()
        {
            user.PeerShareResult result = new user.PeerShareResult();

            string wcf_uri = UserEndPoint + "enumpeershare";

            object myobj = HttpGet(wcf_uri, result.GetType(), "PeerEnumPublishedShareResult");

            user.PeerShareResult aresult = myobj as user.PeerShareResult;
            if (aresult == null)
            {
                result.Success = false;
                result.Reason = myobj as string;
                return result;
            }

            // This repeats the earlier cast, which has already been checked for null.
            return myobj as user.PeerShareResult;
        }

        /// <summary>
        /// GET that lists the user's published shares from "enumshare" under
        /// "EnumPublishedShareResult".
        /// </summary>
        public user.ShareResult User_EnumPublishedShare()
        {
            user.ShareResult result = new user.ShareResult();

            string wcf_uri = UserEndPoint + "enumshare";

            object myobj = HttpGet(wcf_uri, result.GetType(), "EnumPublishedShareResult");

            user.ShareResult aresult = myobj as user.ShareResult;
            if (aresult == null)
            {
                result.Success = false;
                result.Reason = myobj as string;
                return result;
            }

            return myobj as user.ShareResult;
        }

        /// <summary>
        /// Sets a storage quota. Quota is always sent, while DomainUser is left out when null or
        /// empty.
        /// </summary>
        public user.Result User_SetStorageQuota(string DomainUser, long Quota)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "setquota";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("SetStorageQuota", "http://tempuri.org/");
                if (String.IsNullOrEmpty(DomainUser) == false)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                // The quota goes out as a plain decimal string. For example, 0 is sent as "0".
                writer.WriteElementString("Quota", String.Format("{0}",Quota));
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "SetStorageQuotaResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }
        //UserResetPassword
        public user.Result User_UserResetPassword(string Username, string NewPassword)
        {
            // Sends the username and new password together, both unconditionally, to
            // "resetpassword".
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "resetpassword";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UserResetPassword", "http://tempuri.org/");
                writer.WriteElementString("Username", Username);
                writer.WriteElementString("NewPassword", NewPassword);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UserResetPasswordResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Requests a change-password token for a username. Only the generic Result is expected
        /// back.
        /// </summary>
        public user.Result UserGetChangePasswordToken(string Username)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "getchangepasswordtoken";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UserGetChangePasswordToken", "http://tempuri.org/");
                writer.WriteElementString("Username", Username);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UserGetChangePasswordTokenResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Changes the password using the old and new values. No user is named in the body, only
        /// the two passwords.
        /// </summary>
        public user.Result UserChangePassword(string OldPassword, string NewPassword)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "changepassword";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UserChangePassword", "http://tempuri.org/");
                writer.WriteElementString("OldPassword", OldPassword);
                writer.WriteElementString("NewPassword", NewPassword);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UserChangePasswordResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Changes a user's email. The UserId Guid is sent in its default hyphenated form.
        /// </summary>
        public user.Result UserChangeEmail(Guid UserId, string Email)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "changeemail";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UserChangeEmail", "http://tempuri.org/");
                writer.WriteElementString("UserId", UserId.ToString());
                writer.WriteElementString("Email", Email);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UserChangeEmailResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Changes a user's first and last name. The user id is passed through as a string, unlike
        /// the Guid in UserChangeEmail.
        /// </summary>
        public user.Result UserChangeName(string UserId, string FirstName, string LastName)
        {
            user.Result result = new user.Result();

            string wcf_uri = UserEndPoint + "changename";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("UserChangeName", "http://tempuri.org/");
                writer.WriteElementString("UserId", UserId);
                writer.WriteElementString("FirstName", FirstName);
                writer.WriteElementString("LastName", LastName);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "UserChangeNameResult");

                    writer.Close();

                    user.Result aresult = myobj as user.Result;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Queries user information by Guid. The reply is expected as QueryUserResult under
        /// "QueryUserInformationResult".
        /// </summary>
        public user.QueryUserResult User_QueryUserInformation(Guid UserGuid)
        {
            user.QueryUserResult result = new user.QueryUserResult();

            string wcf_uri = UserEndPoint + "queryuser";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("QueryUserInformation", "http://tempuri.org/");
                writer.WriteElementString("UserGuid", UserGuid.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "QueryUserInformationResult");

                    writer.Close();

                    user.QueryUserResult aresult = myobj as user.QueryUserResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Reads a storage quota. DomainUser is omitted when null or empty, which gives an empty
        /// GetStorageQuota element.
        /// </summary>
        public user.QuotaResult User_GetStorageQuota(string DomainUser)
        {
            user.QuotaResult result = new user.QuotaResult();

            string wcf_uri = UserEndPoint + "getquota";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("GetStorageQuota", "http://tempuri.org/");
                if (string.IsNullOrEmpty(DomainUser) == false)
                {
                    writer.WriteElementString("DomainUser", DomainUser);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "GetStorageQuotaResult");

                    writer.Close();

                    user.QuotaResult aresult = myobj as user.QuotaResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        /// <summary>
        /// Notifies the service of a directory change and returns nothing. The body is handed to
        /// HttpAsyncPost instead of HttpPost.
        /// </summary>
        public void User_ReportDirChange(string path)
        {
            user.Result result = new user.Result();
            string wcf_uri = UserEndPoint + "reportdirchange";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("ReportDirChange", "http://tempuri.org/");
                writer.WriteElementString("path", path);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    // No reply type or result element is given, so no reply from this call reaches
                    // the caller.
                    HttpAsyncPost(wcf_uri, msg);

                    writer.Close();


                }
            }
        }

        /// <summary>
        /// Reports a change with old and new sizes and returns the QuotaResult that the service
        /// sends back.
        /// </summary>
        public user.QuotaResult User_ReportChange(bool AddOrDelete, string path, long OldSize, long NewSize)
        {
            user.QuotaResult result = new user.QuotaResult();

            string wcf_uri = UserEndPoint + "reportchange";
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.WriteStartDocument();
                writer.WriteStartElement("ReportChange", "http://tempuri.org/");
                // AddOrDelete is always present, as "true" or "false".
                if (AddOrDelete == true)
                {
                    writer.WriteElementString("AddOrDelete", TRUE);
                }
                else
                {
                    writer.WriteElementString("AddOrDelete", FALSE);
                }
                writer.WriteElementString("path", path);
                // Both sizes are sent as plain decimal strings. For example, OldSize 0 and NewSize
                // 2048 send "0" and "2048".
                writer.WriteElementString("OldSize", String.Format("{0}", OldSize));
                writer.WriteElementString("NewSize", String.Format("{0}", NewSize));
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    string msg = sr.ReadToEnd();
                    object myobj = HttpPost(wcf_uri, msg, result.GetType(), "ReportChangeResult");

                    writer.Close();

                    user.QuotaResult aresult = myobj as user.QuotaResult;
                    if (aresult == null)
                    {
                        result.Success = false;
                        result.Reason = myobj as string;
                        return result;
                    }

                    return aresult;
                }
            }
        }

        #endregion

        /// <summary>
        /// Moves the account to a yearly recurring plan. It reads account info, prices the plan,
        /// updates the recurring profile, and on an empty response writes the new plan values back
        /// with User_SetAccountInfo.
        /// </summary>
        public bool UpgradeToPremium()
        {
            // -1 means "no plan found". It and an empty profile id both stop the upgrade.
            int iPlan = -1;
            string PaypalProfileId = "";
            string prod_type = "";
            string pr_subtype = "";
            bool IsGcdAcademic = false;

            try
            {
                // Account info is read without naming a user. A failed read returns false before
                // any payment work starts.
                user.MetaResult mr = User_GetAccountInfo(null);
                if (mr == null || mr.Success == false)
                    return false;

                // Names are matched case-insensitively. When a name repeats, the last occurrence
                // wins.
                foreach (user.NamedValue nv in mr.MetaList)
                {
                    if (String.Compare(nv.Name, "UserPlan", true) == 0)
                    {
                        // int.Parse throws on a non-numeric UserPlan. The catch below turns that
                        // into a false return.
                        iPlan = int.Parse(nv.Value);
                    }
                    else if (String.Compare(nv.Name, "PaypalProfileId", true) == 0)
                    {
                        PaypalProfileId = nv.Value;
                    }
                    else if (String.Compare(nv.Name, "AccountProdType", true) == 0)
                    {
                        prod_type = nv.Value;
                    }
                    else if (String.Compare(nv.Name, "AccountProdSubType", true) == 0)
                    {
                        pr_subtype = nv.Value;
                    }
                    else if (String.Compare(nv.Name, "Gcd_AcademicPrice", true) == 0)
                    {
                        // Only "true", ignoring case, selects academic pricing. Any other value
                        // leaves it false.
                        if (String.Compare(nv.Value, TRUE, true) == 0)
                            IsGcdAcademic = true;
                    }
                }

                // Both a plan number and a profile id are required. For example, UserPlan "2" with
                // an empty profile id returns false.
                if (iPlan == -1 || String.IsNullOrEmpty(PaypalProfileId))
                    return false;

                // Pricing uses the ProductEdition member shown, the academic flag and the plan
                // number. RecurringAmount from the result becomes the new recurring charge.
                user.PaymentInfo pi = user.Common.GetPaymentInfo(ProductEdition.GCLOUD, IsGcdAcademic, iPlan, false, false, false, 0);

                // The immediate charge passed along is zero. Only the recurring amount and the end
                // date change.
                double TotalPriceToCharge = 0;
                double deRecurringAmount = pi.RecurringAmount;

                // The end date is one year from the local current time.
                DateTime tt = System.DateTime.Now;
                tt = tt.AddYears(1);

                // The date string is month, day and year with two-digit month and day. For
                // example, month 3, day 7 gives "0307" followed by the four-digit year.
                String end_date = (tt.Month < 10 ? "0" : "") + tt.Month;
                end_date += (tt.Day < 10 ? "0" : "") + tt.Day;
                end_date += tt.Year;

                // The profile update uses the stored profile id, the amounts, the end date and
                // "YEAR" as the period.
                String des_response = GladPayProfileMgr.UpdateRecurringProfile(PaypalProfileId, TotalPriceToCharge, deRecurringAmount, end_date, "YEAR", null);
                // Only a null or empty response counts as success. Any returned text makes the
                // method fall through to return false.
                if (String.IsNullOrEmpty(des_response))
                {
                    // The new account values are collected as name and value pairs and then packed
                    // by AddAcctInfo inside User_SetAccountInfo.
                    List<user.NamedValue> list = new List<NamedValue>();
                    NamedValue nv = new NamedValue();
                    nv.Name = "UserPlan";
                    nv.Value = "" + iPlan;
                    list.Add(nv);

                    nv = new NamedValue();
                    nv.Name = "RecurringAmount";
                    nv.Value = "" + deRecurringAmount;
                    list.Add(nv);

                    nv = new NamedValue();
                    nv.Name = "AccountProdType";
                    // The product type and subtype are stored as ProductEdition member names
                    // produced by the "f" format.
                    nv.Value = "" + ProductEdition.GCLOUD.ToString("f");
                    list.Add(nv);

                    nv = new NamedValue();
                    nv.Name = "AccountProdSubType";
                    nv.Value = "" + ProductEdition.FREE.ToString("f");
                    list.Add(nv);

                    nv = new NamedValue();
                    nv.Name = "StoragePlan";
                    // The storage plan is ten times the plan number. For example, plan 2 stores
                    // "20".
                    nv.Value = "" + (iPlan * 10);
                    list.Add(nv);

                    nv = new NamedValue();
                    nv.Name = "RecurringPeriod";
                    nv.Value = "YEAR";
                    list.Add(nv);

                    // The result of saving account info is ignored, so true is returned once the
                    // profile update has succeeded, whether or not the save worked.
                    User_SetAccountInfo(list);
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, including parse errors and failures in the pricing or profile
                // calls, ends the upgrade with false.
                return false;
            }

            // Reached when the profile update returned text, which counts as a failure.
            return false;
        }

        // ADS User Support
        public user.MetaResult User_EnumADSUsers(string InstanceId, string Filter)
        {
            // Searches directory users with a filter. The request goes to the local storage
            // endpoint of the default load-balancer node, not to UserEndPoint.
            user.LoadbalanceInfo lbi = user.LoadBalancer.GetDefaultLBNode();
            string wcf_uri = lbi.m_LocalStorageEndPoint + "enumadsuser";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                // The finally block closes the writer on every exit, including the early failure
                // return, which skips the Close inside the reader block.
                try
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("EnumADSUser", "http://tempuri.org/");
                    if (InstanceId != null)
                    {
                        writer.WriteElementString("InstanceId", InstanceId);
                    }
                    // Filter is always written, while InstanceId is left out when null.
                    writer.WriteElementString("Filter", Filter);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string msg = sr.ReadToEnd();
                        user.MetaResult result = new user.MetaResult();
                        object myobj = HttpPost(wcf_uri, msg, result.GetType(), "EnumADSUserResult");

                        user.MetaResult aresult = myobj as user.MetaResult;
                        if (aresult == null)
                        {
                            result.Success = false;
                            result.Reason = myobj as string;
                            return result;
                        }

                        writer.Close();

                        return myobj as user.MetaResult;
                    }
                }
                finally
                {
                    // The writer is created before the try block and is never reassigned, so this
                    // check never fails. Calling Close after an earlier Close adds nothing
                    // further.
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
        }

        public user.Result User_AuthADSUsers(string InstanceId, string UserId, string Pwd)
        {
            // Authenticates a directory user against the same default-node local storage endpoint
            // as User_EnumADSUsers. All three fields are always sent.
            user.LoadbalanceInfo lbi = user.LoadBalancer.GetDefaultLBNode();
            string wcf_uri = lbi.m_LocalStorageEndPoint + "authadsuser";

            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding());
                try
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("AuthADSUser", "http://tempuri.org/");
                    writer.WriteElementString("InstanceId", InstanceId);
                    writer.WriteElementString("UserId", UserId);
                    // The password is written into the request body as a plain element value.
                    writer.WriteElementString("Pwd", Pwd);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string msg = sr.ReadToEnd();
                        user.Result result = new user.Result();
                        object myobj = HttpPost(wcf_uri, msg, result.GetType(), "AuthADSUserResult");

                        user.Result aresult = myobj as user.Result;
                        if (aresult == null)
                        {
                            result.Success = false;
                            result.Reason = myobj as string;
                            return result;
                        }

                        writer.Close();

                        return myobj as user.Result;
                    }
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
        }

        //Web Api Interface
        public List<AppNode> App_EnumStorage()
        {
            // Lists storage nodes through a GET. The reply is cast straight to the list with no
            // failure fallback.
            string wcf_uri = UserEndPoint + "enumstorage";

            List<AppNode> result = new List<AppNode>();
            // The new list is used only for its type. The returned data comes from myobj.
            object myobj = HttpGet(wcf_uri, result.GetType(), "EnumStorageResult");

            // Any reply that is not a List of AppNode makes this method return null.
            return myobj as List<AppNode>;
        }

        public AppNode App_GetStorage(Guid Guid)
        {
            // This GET uses AppEndpoint rather than UserEndPoint, and the Guid is placed unbraced
            // in the uid query parameter.
            string wcf_uri = AppEndpoint + "getstorage?uid=" + Guid.ToString();

            AppNode result = new AppNode();
            object myobj = HttpGet(wcf_uri, result.GetType(), "GetStorageResult");

            // Like App_EnumStorage, any unexpected reply type returns null instead of a result
            // with Success false.
            return myobj as AppNode;
        }
    }
}
