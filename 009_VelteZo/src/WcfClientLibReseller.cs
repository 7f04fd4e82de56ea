/*
 * Client for reseller account operations against the user service: signing in, selling accounts,
 * listing sales, and changing a sold account's storage, plan, state and extra account info. Every
 * operation follows one pattern. It writes a small XML document whose root element is named after
 * the operation in a fixed namespace, and posts it to UserEndPoint plus a fixed path. It returns
 * the reply when it has the expected result type, and otherwise returns a failed result whose
 * Reason holds the reply text. Optional string arguments that are null are left out of the body,
 * while numeric and boolean arguments are always written. When x_glad_rtoken is set, it is sent as
 * an extra request header on top of the base headers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using System.Web;
using System.Net;
using System.Xml.Serialization;
using user;


namespace VelteZo
{
    public class WcfClientLibReseller : WcfClientLibBase
    {
        /// <summary>
        /// The xs:boolean form is lowercase "true"/"false", while bool.ToString() gives
        /// "True"/"False", so booleans are written through these constants.
        /// </summary>
        protected const string TRUE = "true";
        protected const string FALSE = "false";

        string _x_glad_rtoken = null;

        /// <summary>
        /// AddHeaders sends this value as x-glad-rtoken only when it is not null.
        /// </summary>
        public string x_glad_rtoken
        {
            get { return _x_glad_rtoken; }
            set { _x_glad_rtoken = value; }
        }

        protected override void AddHeaders(WebRequest webRequest)
        {
            // Base headers are added first; the indexer assignment below then replaces any
            // x-glad-rtoken value already present.
            base.AddHeaders(webRequest);
            if (x_glad_rtoken != null)
            {
                webRequest.Headers["x-glad-rtoken"] = x_glad_rtoken;                
            }
        }


        /// <summary>
        /// Joins a fixed marker line and the four values into one newline-separated UTF-8 text and
        /// returns it Base64-encoded. The key comes before the name, which is the reverse of the
        /// parameter order. For example, key "k", name "n", user "u" and password "p" give the five
        /// lines BRASAVEX, k, n, u, p, each ended by Environment.NewLine, before encoding. A null
        /// argument becomes an empty line, and a value that contains a line break adds lines and
        /// shifts every field after it.
        /// </summary>
        public static string PackBrasavexStrings(string ApplicationName, string ApplicationKey, string UserName, string Password)
        {
            StringBuilder newString = new StringBuilder();
            newString.AppendLine("BRASAVEX");
            newString.AppendLine(ApplicationKey);
            newString.AppendLine(ApplicationName);
            newString.AppendLine(UserName);
            newString.AppendLine(Password);           

            byte[] array = Encoding.UTF8.GetBytes(newString.ToString());
            return Convert.ToBase64String(array);
        }

        public user.PartnerLoginResult Login(string username, string password)
        {
            string iurl = UserEndPoint + "login";

            using (MemoryStream memInput = new MemoryStream())
            {
                // new UTF8Encoding() emits no byte-order mark, so the memory stream holds only the
                // XML text, and the declaration written by WriteStartDocument names utf-8.
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Login", "http://tempuri.org/");

                    // A null username or password leaves its element out rather than sending it
                    // empty.
                    if (username != null)
                    {
                        // WriteElementString escapes the text, so characters such as < and & in a
                        // username or password can't break the XML.
                        textWriter.WriteElementString("username", username);
                    }
                    if (password != null)
                    {
                        textWriter.WriteElementString("password", password);
                    }
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    // Flush pushes the writer's buffered output into memInput; without it, the
                    // read below could see an incomplete document.
                    textWriter.Flush();

                    // Writing left the position at the end, so without this rewind ReadToEnd would
                    // return an empty string.
                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.PartnerLoginResult ilogin = new user.PartnerLoginResult();
                        // The body is passed together with the expected reply type and the name
                        // LoginResult, and whatever comes back is checked by type below.
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "LoginResult");
                        // The payload is already a string, so closing the writer here, which also
                        // closes memInput, does not affect the request. The using blocks later
                        // dispose the already closed objects again.
                        textWriter.Close();
                        user.PartnerLoginResult res = (outp as user.PartnerLoginResult);
                        // A reply that isn't a PartnerLoginResult becomes a failed one. Its Reason
                        // gets the reply when that is a string and is null otherwise; a null
                        // reply, for example, gives Success false with Reason null.
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a sold account from the given details. Every null string argument is left out of
        /// the body, while both plan numbers are always sent.
        /// </summary>
        public user.Result SellToUser(string Company, string FirstName, string LastName, string Email, int UserPlan, int StoragePlan, string Edition, string Memo,
            string Password, string StorageConfig)
        {
            string iurl = UserEndPoint + "selltouser";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("SellToUser", "http://tempuri.org/");
                    if (Company != null)
                    {
                        textWriter.WriteElementString("Company", Company);
                    }
                    if (FirstName != null)
                    {
                        textWriter.WriteElementString("FirstName", FirstName);
                    }

                    if (LastName != null)
                    {
                        textWriter.WriteElementString("LastName", LastName);
                    }

                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }

                    // These are written unconditionally as decimal text, so 0 is sent as "0" and a
                    // caller can't omit either plan.
                    textWriter.WriteElementString("UserPlan", UserPlan.ToString());
                    textWriter.WriteElementString("StoragePlan", StoragePlan.ToString());

                    if (Edition != null)
                    {
                        textWriter.WriteElementString("Edition", Edition);
                    }
                    if (Memo != null)
                    {
                        textWriter.WriteElementString("Memo", Memo);
                    }
                    if (Password != null)
                    {
                        textWriter.WriteElementString("Password", Password);
                    }

                    if (StorageConfig != null)
                    {
                        // StorageConfig is written as element text, so any XML inside it is
                        // escaped and arrives as text, not as child elements.
                        textWriter.WriteElementString("StorageConfig", StorageConfig);
                    }
                    
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        // Reply handling is the same as in Login, using user.Result and the
                        // element name SellToUserResult.
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "SellToUserResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Lists sales. All four fields are always sent, including Active and BeforeExpireDate when
        /// their Filter flags are false. RoundtripKind keeps the date's Kind: a UTC value ends in
        /// Z, a local one carries its offset, and an unspecified one has neither.
        /// </summary>
        public user.ResellerSaleListResult EnumSellToUsers(bool FilterActive, bool Active, bool FilterExpireDate, DateTime BeforeExpireDate)
        {
            string iurl = UserEndPoint + "enumselltouser";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("EnumSellToUsers", "http://tempuri.org/");
                    // For example, FilterActive true and Active false write
                    // <FilterActive>true</FilterActive> and <Active>false</Active>.
                    textWriter.WriteElementString("FilterActive", FilterActive ? TRUE : FALSE);

                    textWriter.WriteElementString("Active", Active ? TRUE : FALSE);
                    textWriter.WriteElementString("FilterExpireDate", FilterExpireDate ? TRUE : FALSE);
                    // The date is written in XML dateTime form, so the text sent does not
                    // depend on the machine's culture settings.
                    textWriter.WriteElementString("BeforeExpireDate", XmlConvert.ToString(BeforeExpireDate, XmlDateTimeSerializationMode.RoundtripKind));

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.ResellerSaleListResult ilogin = new user.ResellerSaleListResult();
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "EnumSellToUsersResult");
                        textWriter.Close();
                        // A reply of another type yields a new ResellerSaleListResult with Success
                        // false, and its Reason is filled as in Login.
                        user.ResellerSaleListResult res = (outp as user.ResellerSaleListResult);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        //Pack account info into a good vibe string
        private static string PackAccountInfo(List<user.NamedValue> AcctInfo)
        {
            // A null list and an empty list both return null, which AddAccountInfo treats as
            // sending no AccountInfo. Otherwise each pair adds two lines, the name and then the
            // value, and the UTF-8 text is Base64-encoded. For example, one pair ("plan","gold")
            // packs "plan" and "gold", each followed by Environment.NewLine. A line break inside a
            // name or value can't be told apart from the separators.
            if (AcctInfo != null && AcctInfo.Count > 0)
            {
                StringBuilder newString = new StringBuilder();
                foreach (user.NamedValue v in AcctInfo)
                {
                    newString.AppendLine(v.Name);
                    newString.AppendLine(v.Value);           
                }
                byte[] array = Encoding.UTF8.GetBytes(newString.ToString());
                return Convert.ToBase64String(array);
            }

            return null;
                
        }

        /// <summary>
        /// Sends extra details for the account with this Email. The list travels as one packed
        /// AccountInfo element rather than as separate elements, and is left out when the list is
        /// null or empty.
        /// </summary>
        public user.Result AddAccountInfo(string Email , List<user.NamedValue> AcctInfos)
        {
            string iurl = UserEndPoint + "addacctinfo";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("AddAccountInfo", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }
                    if (AcctInfos != null)
                    {
                        string AcctInfoPack = PackAccountInfo(AcctInfos);
                        if (AcctInfoPack != null)
                        {
                            textWriter.WriteElementString("AccountInfo", AcctInfoPack);
                        }
                    }                    

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        // Reply handling is the same as in Login, with the element name
                        // AddAccountInfoResult.
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "AddAccountInfoResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the storage configuration of the account with this Email. As in SellToUser,
        /// StorageConfig is sent escaped as text, and a null value leaves its element out.
        /// </summary>
        public user.Result UpdateStorageConfig(string Email,  string StorageConfig)
        {
            string iurl = UserEndPoint + "updatestorage";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("UpdateStorageConfig", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }
                   
                    if (StorageConfig != null)
                    {
                        textWriter.WriteElementString("StorageConfig", StorageConfig);
                    }

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        // A reply that isn't a user.Result becomes a failed Result, with Reason
                        // filled as in Login.
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "UpdateStorageConfigResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Terminate, ResumeTenant and SuspendTenant each send only an Email element to their own
        /// path. A null Email sends a root element with no children.
        /// </summary>
        public user.Result Terminate(string Email)
        {
            string iurl = UserEndPoint + "terminate";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Terminate", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }                    

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        // The expected reply element is TerminateResult; any other outcome becomes
                        // a failed user.Result.
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "TerminateResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Posts to the "resume" path with root element ResumeTenant and expects a reply named
        /// ResumeTenantResult.
        /// </summary>
        public user.Result ResumeTenant(string Email)
        {
            string iurl = UserEndPoint + "resume";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("ResumeTenant", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "ResumeTenantResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// The body has the same shape as in ResumeTenant, posted to "suspend" with root element
        /// SuspendTenant.
        /// </summary>
        public user.Result SuspendTenant(string Email)
        {
            string iurl = UserEndPoint + "suspend";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("SuspendTenant", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }
                   
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "SuspendTenantResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Both plan numbers are always sent; there is no way to send only one of them.
        /// </summary>
        public user.Result ChangePlan(string Email, int UserPlan, int StoragePlan)
        {
            string iurl = UserEndPoint + "changeplan";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("ChangePlan", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }

                    // As in SellToUser, each int is written as plain decimal text, for example 12
                    // as "12".
                    textWriter.WriteElementString("UserPlan", UserPlan.ToString());
                    textWriter.WriteElementString("StoragePlan", StoragePlan.ToString());

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.Result ilogin = new user.Result();
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "ChangePlanResult");
                        textWriter.Close();
                        user.Result res = (outp as user.Result);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other Email-only calls, the reply is a user.MetaResult. A failed reply
        /// therefore falls back to a MetaResult too, with Success false and Reason filled as in
        /// Login.
        /// </summary>
        public user.MetaResult GetAccountInfo(string Email)
        {
            string iurl = UserEndPoint + "getacctinfo";
            using (MemoryStream memInput = new MemoryStream())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(memInput, new UTF8Encoding()))
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("GetAccountInfo", "http://tempuri.org/");
                    if (Email != null)
                    {
                        textWriter.WriteElementString("Email", Email);
                    }
                   
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Flush();

                    memInput.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(memInput))
                    {
                        string payload = reader.ReadToEnd();

                        user.MetaResult ilogin = new user.MetaResult();
                        object outp = this.HttpPost(iurl, payload, ilogin.GetType(), "GetAccountInfoResult");
                        textWriter.Close();
                        user.MetaResult res = (outp as user.MetaResult);
                        if (res == null)
                        {
                            ilogin.Success = false;
                            ilogin.Reason = outp as string;
                            return ilogin;
                        }
                        return res;
                    }
                }
            }
        }


    }
}
