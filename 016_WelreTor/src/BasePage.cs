/*
 * Shared page base that adds sign-up, billing and permission helpers on top of GladBasePage.
 * Permission checks pass through a series of gates: MMC access, the read-only cookie, then the
 * admin roles. If none decides, they fall back to an ACL set that is built once per page object
 * and cached in m_Acls for both TestPerm and TestClusterPerm. PrepareAccountInfo turns the plan,
 * reseller, product and trial state into name/value pairs, and it consults CCFreeTrial to decide
 * whether to add a trial end. The static helpers end requests that contain quote, angle or
 * parenthesis characters, answering with a 400 status and a static page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using System.Configuration;
using System.Text;

namespace WelreTor
{
    public class BasePage: GladPageUILib.GladBasePage
    {
        public int GladStorageQuota = 1100;

        /// <summary>
        /// True only when every exclusion passes: not HPCS, not BYOC, Basic edition, no referral or
        /// self reseller, and a commit page that is unset or CommitRegister.aspx (compared ignoring
        /// case). The CCFreeTrial app setting can only switch the trial off: when absent or empty
        /// it counts as on, and any value other than "true" in any case returns false.
        /// </summary>
        public bool CCFreeTrial
        {
            get
            {
                if (PageIsHPCS)
                    return false;

                if (PageBYOC)
                    return false;

                if (PageProductEdition != user.ProductEdition.Basic)
                    return false;

                if (!String.IsNullOrEmpty(PageResellerRefer))
                    return false;

                if (!String.IsNullOrEmpty(CommitPage))
                {
                    if (String.Compare(CommitPage, "CommitRegister.aspx", true) != 0)
                        return false;
                }

                if (!String.IsNullOrEmpty(PageResellerSelf))
                    return false;

                string cc_free_trial_string = System.Configuration.ConfigurationManager.AppSettings["CCFreeTrial"];
                if (!String.IsNullOrEmpty(cc_free_trial_string))
                {
                    if (String.Compare(cc_free_trial_string, "true", true) != 0)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A key bound to the sign-in: a link that deletes carries it and its page checks it, so a
        /// link made on another site deletes nothing.
        /// </summary>
        public string LinkKey
        {
            get
            {
                // Hashes the UTF-8 bytes of LoginToken with SHA-256 and encodes the hash URL-safe,
                // so the key is stable for every request of one sign-in and changes when the token
                // does.
                using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
                    return HttpServerUtility.UrlTokenEncode(sha.ComputeHash(Encoding.UTF8.GetBytes(LoginToken ?? "")));
            }
        }

        /// <summary>
        /// Lazily built ACL set shared by TestPerm and TestClusterPerm for the life of this page
        /// object; once built it is reused by later calls instead of being reloaded.
        /// </summary>
        private user.GladUserAcls m_Acls = null;

        /// <summary>
        /// Fixes adminExcluded to true, so cluster and delegate cluster admins pass and an empty
        /// ACL set is not read as full access.
        /// </summary>
        public bool TestPerm(string ObjectName, UInt32 DesiredAccess)
        {
            return TestPerm(ObjectName, DesiredAccess, true);   
        }

        /// <summary>
        /// Gates run in order and the first that decides wins. No MMC access or a read-only cookie
        /// denies everything, even to admins. The set-permission right also needs the security
        /// option shown. A session admin then passes. Cluster admins pass unless adminExcluded is
        /// false on a Servo host. Anything else is tested against the ACL set, and any exception
        /// while loading or testing it yields false.
        /// </summary>
        public bool TestPerm(string ObjectName, UInt32 DesiredAccess, bool adminExcluded = true)
        {
            if (!AllowMMC())
                return false;

            if (m_ReadOnlyCookie)
                return false;

            if (DesiredAccess == user.GladAclFlags.GLAD_ACL_SETPERMISSION)
            {
                if (!base.ShowSecurityOption())
                    return (false);
            }

            if (base.SessionIsAdmin)
                return true;

            if (!IsServo || adminExcluded)
            {
                if (SessionIsClusterAdmin || SessionIsDelegateClusterAdmin)
                    return true;
            }

            try
            {
                if (m_Acls == null)
                {
                    // The session's "uacl" copy is tried first; an empty value or one that fails
                    // to parse falls back to the database for the session domain and user.
                    // SessionUserId and SessionDomainId must be GUID strings, or the Guid
                    // constructor throws and the catch returns false.
                    string uaclString = this.GetSessionValue("uacl");

                    m_Acls = new user.GladUserAcls();

                    if (String.IsNullOrEmpty(uaclString) ||
                        !m_Acls.InitializeFromString(new Guid(SessionUserId), false, uaclString))
                        m_Acls.InitializeFromDB(new Guid(SessionDomainId), new Guid(SessionUserId));
                }

                // Only with adminExcluded false is an empty ACL set read as unrestricted. If the
                // session user has none and differs from the real signed-in user, the real user's
                // ACLs replace the cached set for this and later calls. Access is then granted
                // when that set is also empty.
                if (!adminExcluded)
                {
                    if (!m_Acls.HasAcls())
                    {
                        //we check as user
                        if (SessionUserId != RealSessionUserId)
                        {
                            m_Acls.InitializeFromDB(new Guid(SessionDomainId), new Guid(RealSessionUserId));
                        }

                        if (!m_Acls.HasAcls())
                            return true;
                    }
                }

                return m_Acls.TestObjectAccessRight(ObjectName, DesiredAccess);
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Narrower check for cluster objects: only MMC access and the cluster admin role are
        /// checked before the ACLs. Session admins, delegate cluster admins and the read-only
        /// cookie are not considered here. m_Acls is built and shared the same way as in TestPerm,
        /// and exceptions yield false.
        /// </summary>
        public bool TestClusterPerm(string ObjectName, UInt32 DesiredAccess)
        {
            if (!AllowMMC())
                return false;

            if (SessionIsClusterAdmin)
                return true;

            try
            {
                if (m_Acls == null)
                {
                    string uaclString = this.GetSessionValue("uacl");

                    m_Acls = new user.GladUserAcls();

                    if (String.IsNullOrEmpty(uaclString) ||
                        !m_Acls.InitializeFromString(new Guid(SessionUserId), false, uaclString))
                        m_Acls.InitializeFromDB(new Guid(SessionDomainId), new Guid(SessionUserId));
                }

                return m_Acls.TestObjectAccessRight(ObjectName, DesiredAccess);
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Value of the y-glad-lsid cookie, or null when the request carries none.
        /// </summary>
        public string LoginClientSessionId
        {
            get
            {
                HttpCookie loginClientSessionString = Request.Cookies["y-glad-lsid"];
                if (loginClientSessionString != null)
                {
                    return loginClientSessionString.Value;
                }

                return null;
            }
        }

        //PayFlow
        public user.RecurringParameter PayPalRecurringParameter
        {
            // Kept in session as the string from RecurringParameter.GetString and rebuilt with
            // GetFromString on each read; null when nothing was stored.
            get
            {
                string profileString = GetSessionValue("PayPalRecurringParameter");
                if (String.IsNullOrEmpty(profileString))
                    return null;

                return user.RecurringParameter.GetFromString(profileString);
            }
            set
            {
                this.AddOrSetValue("PayPalRecurringParameter", value.GetString());
            }
        }

        /// <summary>
        /// Picks the first billing date and formats it as MMDDYYYY. A yearly period (Y or y) waits
        /// a full year for Personal and Pro, and otherwise waits the trial length: 30 days on HPCS,
        /// 14 elsewhere. An N period starts 3000 days out, and any other period uses the trial
        /// length. For example, month 3 day 5 becomes "0305" followed by the four-digit year.
        /// </summary>
        public string SetRecurringStart()
        {
            string paypalTime;
            DateTime newTime = DateTime.Now;

            if (RecurringPeriod.StartsWith("Y") || RecurringPeriod.StartsWith("y"))
            {
                if (PageProductEdition == user.ProductEdition.Personal ||
                    PageProductEdition == user.ProductEdition.Pro)
                {
                    newTime = newTime.AddYears(1);
                }
                else
                {
                    if (PageIsHPCS)
                    {
                        newTime = newTime.AddDays(30);
                    }
                    else
                    {
                        newTime = newTime.AddDays(14);
                    }
                }
            }
            else if (RecurringPeriod.StartsWith("N") || RecurringPeriod.StartsWith("n"))
            {
                newTime = newTime.AddDays(3000);
            }
            else
            {
                if (PageIsHPCS)
                {
                    newTime = newTime.AddDays(30);
                }
                else
                {
                    newTime = newTime.AddDays(14);
                }
            }

            // Month and day are zero-padded by hand so the result is eight characters when the
            // year has four digits.
            if (newTime.Month < 10)
            {
                paypalTime = "0";
            }
            else
            {
                paypalTime = "";
            }

            paypalTime = paypalTime + newTime.Month;

            if (newTime.Day < 10)
            {
                paypalTime = paypalTime + "0";
            }

            paypalTime = paypalTime + newTime.Day;
            paypalTime = paypalTime + newTime.Year;

            return paypalTime;
        }

        /// <summary>
        /// Same MMDDYYYY format as the parameterless form, but the start is now plus the given
        /// number of days, which CommitCheckOut supplies for GCD products.
        /// </summary>
        public string SetRecurringStart(int days)
        {
            string paypalTime;
            DateTime newTime = DateTime.Now;

            newTime = newTime.AddDays(days);

            if (newTime.Month < 10)
            {
                paypalTime = "0";
            }
            else
            {
                paypalTime = "";
            }

            paypalTime = paypalTime + newTime.Month;

            if (newTime.Day < 10)
            {
                paypalTime = paypalTime + "0";
            }

            paypalTime = paypalTime + newTime.Day;
            paypalTime = paypalTime + newTime.Year;

            return paypalTime;
        }

        /// <summary>
        /// Collects the page's sign-up and billing state into name/value pairs. UserPlan,
        /// StorageProvider, RecurringAmount, RecurringPeriod, Gcd_AcademicPrice, StoragePlan, InvNo
        /// and BYOC are added on every call. The rest appear only when their source value is set or
        /// their flag is true, so a missing name means unset.
        /// </summary>
        public List<user.NamedValue> PrepareAccountInfo()
        {
            List<user.NamedValue> NamedValueList = new List<user.NamedValue>();

            //From User Selector
            user.NamedValue holder = new user.NamedValue();
            holder.Name = "UserPlan";
            holder.Value = PageUserPlan;
            NamedValueList.Add(holder);

            holder = new user.NamedValue();
            holder.Name = "StorageProvider";
            holder.Value = PageStorageProvider;
            NamedValueList.Add(holder);

            if (!String.IsNullOrEmpty(PageStorageProviderId))
            {
                holder = new user.NamedValue();
                holder.Name = "StorageProviderId";
                holder.Value = PageStorageProviderId;
                NamedValueList.Add(holder);
            }

            holder = new user.NamedValue();
            holder.Name = "RecurringAmount";
            holder.Value = RecurringAmount;
            NamedValueList.Add(holder);

            holder = new user.NamedValue();
            holder.Name = "RecurringPeriod";
            holder.Value = RecurringPeriod;
            NamedValueList.Add(holder);

            if (PagePersonalAccount)
            {
                holder = new user.NamedValue();
                holder.Name = "PersonalAccount";
                holder.Value = "Yes";
                NamedValueList.Add(holder);
            }

            if (PageBizAccount)
            {
                holder = new user.NamedValue();
                holder.Name = "BizAccount";
                holder.Value = "Yes";
                NamedValueList.Add(holder);
            }

            if (!String.IsNullOrEmpty(ProductType))
            {
                holder = new user.NamedValue();
                holder.Name = "ProductType";
                holder.Value = ProductType;
                NamedValueList.Add(holder);
            }

            if (!String.IsNullOrEmpty(PageRecurringProfileName))
            {
                holder = new user.NamedValue();
                holder.Name = "RecurringName";
                holder.Value = PageRecurringProfileName;
                NamedValueList.Add(holder);
            }

            if (PageAutoUpgrade)
            {
                holder = new user.NamedValue();
                holder.Name = "AutoUpgrade";
                holder.Value = "true";
                NamedValueList.Add(holder);
            }

            // AccountStartDate is stamped only when AccountEmail is empty, in server local time
            // and current-culture format.
            if (String.IsNullOrEmpty(AccountEmail))
            {
                holder = new user.NamedValue();
                holder.Name = "AccountStartDate";
                holder.Value = DateTime.Now.ToString();
                NamedValueList.Add(holder);
            }

            if (!String.IsNullOrEmpty(PageCCInfo))
            {
                holder = new user.NamedValue();
                holder.Name = "AccountBi";
                holder.Value = PageCCInfo;
                NamedValueList.Add(holder);
            }

            // hasResellerRefLink notes that any reseller link was used and gates ResellerDiscount;
            // hasResellerSuppliedDiscount notes that ResellerGuid and ResaleType were written, so
            // they are added only once.
            bool hasResellerRefLink = false;
            bool hasResellerSuppliedDiscount = false;

            // A referral link wins over a self-reseller link. ResellerGuid and ResaleType come
            // from PageResellerRefer with ResellerShortLink, and the self block below then adds
            // only its ResellerSelf entry.
            if (!String.IsNullOrEmpty(PageResellerRefer))
            {
                holder = new user.NamedValue();
                holder.Name = "ResellerRefer";
                holder.Value = PageResellerRefer;
                NamedValueList.Add(holder);
                hasResellerRefLink = true;

                holder = new user.NamedValue();
                holder.Name = "ResellerGuid";
                holder.Value = PageResellerRefer;
                NamedValueList.Add(holder);

                holder = new user.NamedValue();
                holder.Name = "ResaleType";
                holder.Value = ((int)user.ResaleType.ResellerShortLink).ToString();
                NamedValueList.Add(holder);

                hasResellerSuppliedDiscount = true;
            }

            if (!String.IsNullOrEmpty(PageResellerSelf))
            {
                holder = new user.NamedValue();
                holder.Name = "ResellerSelf";
                holder.Value = PageResellerSelf;
                NamedValueList.Add(holder);

                hasResellerRefLink = true;

                if (!hasResellerSuppliedDiscount)
                {
                    holder = new user.NamedValue();
                    holder.Name = "ResellerGuid";
                    holder.Value = PageResellerSelf;
                    NamedValueList.Add(holder);
                    holder = new user.NamedValue();
                    holder.Name = "ResaleType";
                    holder.Value = ((int)user.ResaleType.ResellerDirect).ToString();
                    NamedValueList.Add(holder);
                    hasResellerSuppliedDiscount = true;
                }
            }

            // ResellerCompany is added only when a reseller GUID was written and the name is not
            // null; an empty name is still added.
            if (hasResellerSuppliedDiscount)
            {
                if (PageResellerCompanyName != null)
                {
                    holder = new user.NamedValue();
                    holder.Name = "ResellerCompany";
                    holder.Value = PageResellerCompanyName;
                    NamedValueList.Add(holder);
                }
            }

            if (hasResellerRefLink && (!String.IsNullOrEmpty(PageResellerDiscount)))
            {
                holder = new user.NamedValue();
                holder.Name = "ResellerDiscount";
                holder.Value = PageResellerDiscount;
                NamedValueList.Add(holder);
            }
            
            // Only an exact, case-sensitive "GCD" gets storage and product-type entries. Personal
            // without premium is Personal with no storage, and Personal with premium becomes Pro
            // with sub type Personal. Pro gets Pro with sub type Pro, and every other edition gets
            // storage, snapshots and its own enum name with no sub type.
            if (ProductType == "GCD")
            {
                switch (PageProductEdition)
                {
                    case user.ProductEdition.Personal:
                        if (!PageUserSelectPremium)
                        {
                            holder = new user.NamedValue();
                            holder.Name = "AccountProdType";
                            holder.Value = user.ProductEdition.Personal.ToString("f");
                            NamedValueList.Add(holder);

                            holder = new user.NamedValue();
                            holder.Name = "HasStorage";
                            holder.Value = "false";
                            NamedValueList.Add(holder);
                        }
                        else
                        {
                            holder = new user.NamedValue();
                            holder.Name = "HasStorage";
                            holder.Value = "true";
                            NamedValueList.Add(holder);

                            holder = new user.NamedValue();
                            holder.Name = "SnapshotBackup";
                            holder.Value = "enabled";
                            NamedValueList.Add(holder);

                            holder = new user.NamedValue();
                            holder.Name = "AccountProdType";
                            holder.Value = user.ProductEdition.Pro.ToString("f");
                            NamedValueList.Add(holder);

                            holder = new user.NamedValue();
                            holder.Name = "AccountProdSubType";
                            holder.Value = user.ProductEdition.Personal.ToString("f");
                            NamedValueList.Add(holder);
                        }

                        break;
                    case user.ProductEdition.Pro:
                        holder = new user.NamedValue();
                        holder.Name = "HasStorage";
                        holder.Value = "true";
                        NamedValueList.Add(holder);

                        holder = new user.NamedValue();
                        holder.Name = "SnapshotBackup";
                        holder.Value = "enabled";
                        NamedValueList.Add(holder);

                        holder = new user.NamedValue();
                        holder.Name = "AccountProdType";
                        holder.Value = PageProductEdition.ToString("f");
                        NamedValueList.Add(holder);

                        holder = new user.NamedValue();
                        holder.Name = "AccountProdSubType";
                        holder.Value = user.ProductEdition.Pro.ToString("f");
                        NamedValueList.Add(holder);
                        break;
                    default:
                        holder = new user.NamedValue();
                        holder.Name = "HasStorage";
                        holder.Value = "true";
                        NamedValueList.Add(holder);

                        holder = new user.NamedValue();
                        holder.Name = "SnapshotBackup";
                        holder.Value = "enabled";
                        NamedValueList.Add(holder);

                        holder = new user.NamedValue();
                        holder.Name = "AccountProdType";
                        holder.Value = PageProductEdition.ToString("f");
                        NamedValueList.Add(holder);
                        break;

                }
            }
            else
            {
            }
            

            holder = new user.NamedValue();
            holder.Name = "Gcd_AcademicPrice";
            holder.Value = PageAcademicPrice.ToString();
            NamedValueList.Add(holder);

            holder = new user.NamedValue();
            holder.Name = "StoragePlan";

            // BYOC accounts record storage plan "0" whatever PageStoragePlan holds.
            if (PageBYOC)
            {
                holder.Value = "0";
            }
            else
            {
                holder.Value = PageStoragePlan;
            }

            NamedValueList.Add(holder);

            //PaypalProfileId 
            if (!String.IsNullOrEmpty(PaypalProfileId))
            {
                holder = new user.NamedValue();
                holder.Name = "PaypalProfileId";
                holder.Value = PaypalProfileId;
                NamedValueList.Add(holder);
            }

            //Tialterm
            if (CCFreeTrial)
            {
                // CCFreeTrial already excludes HPCS, so a fixed 14-day trial end from local time
                // matches the non-HPCS trial length used by SetRecurringStart.
                DateTime trialEndTime = DateTime.Now.AddDays(14);
                holder = new user.NamedValue();
                holder.Name = "TrialEndTime";
                holder.Value = trialEndTime.ToString();
                NamedValueList.Add(holder);
            }

            holder = new user.NamedValue();
            holder.Name = "InvNo";
            holder.Value = InvNo;
            NamedValueList.Add(holder);

            holder = new user.NamedValue();
            holder.Name = "BYOC";
            holder.Value = PageBYOC.ToString();
            NamedValueList.Add(holder);

            try
            {
                // The yp cookie's promo code is cut to its first 16 characters, so a 20-character
                // code keeps characters 0 to 15. Errors reading the cookie are ignored and the
                // list is still returned.
                HttpCookie promoHttpCookie = Request.Cookies["yp"];
                if (promoHttpCookie != null)
                {
                    String promoCode = promoHttpCookie.Value;
                    if (!String.IsNullOrEmpty(promoCode))
                    {
                        if (promoCode.Length > 16)
                            promoCode = promoCode.Substring(0, 16);
                        holder = new user.NamedValue();
                        holder.Name = "Promo";
                        holder.Value = promoCode;
                        NamedValueList.Add(holder);
                    }
                }
            }
            catch (Exception e1)
            {
            }
            
            return NamedValueList;
        }

        /// <summary>
        /// Returns true after redirecting an http request to the same URL with https. Hosts
        /// containing either listed name, localhost and requests already on https are left alone
        /// and return false.
        /// </summary>
        public bool RedirectToSsl()
        {
            Uri currUri = Request.Url;
            if (currUri.Host.ToLower().Contains("filespace.example") ||
                currUri.Host.ToLower().Contains("cloudsync.example"))
            {
                return false;
            }

            if (currUri.Host.ToLower() != "localhost" &&
                currUri.Scheme.ToLower() != "https")
            {
                // Redirect to https
                // We use get re-direct here

                string redirectUrl = currUri.AbsoluteUri;
                Response.Redirect(redirectUrl.Replace("http://", "https://"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// URL decoding and then HTML decoding run before the check, so encoded forms such as %3C
        /// or &amp;lt; are matched as &lt;. Null or empty input is ignored, and a match ends the
        /// request through AbortBadRequest.
        /// </summary>
        public static void AbortRequestIfXSS(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                str = HttpContext.Current.Server.UrlDecode(str);
                str = HttpUtility.HtmlDecode(str);

                if (str.Contains("\"") ||
                    str.Contains("'") ||
                    str.Contains("<") ||
                    str.Contains(">") ||
                    str.Contains("(") ||
                    str.Contains(")"))
                {
                    //Reject request
                    AbortBadRequest();
                }
            }
        }

        /// <summary>
        /// Sets a 400 status with sub status 6 and a description, then serves the static index page
        /// through Server.Transfer and ends the response, so code after the call does not run.
        /// </summary>
        public static void AbortBadRequest()
        {
            //Reject request
            HttpContext.Current.Response.Status = "400 Bad Request";
            HttpContext.Current.Response.StatusCode = 400;
            HttpContext.Current.Response.StatusDescription = "A potential XSS attack has been detected and the request was aborted.";
            HttpContext.Current.Response.SubStatusCode = 6;
            HttpContext.Current.Server.Transfer("/namespace/index.htm");
            HttpContext.Current.Response.End();
        }
    }

}
