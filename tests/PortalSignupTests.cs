/*
 * Drives the portal's sign-up, checkout, team and account pages over plain HTTP, then checks both
 * the replies and the records those pages leave behind. Each test fills a cookie jar through
 * Session, putting into y-glad-state the values that earlier pages would have gathered. It fetches
 * a page with Send and replays that page's form with PostBack, which copies the hidden fields and
 * adds the chosen inputs. Redirects are not followed, so tests read the Location header.
 * Afterwards, results are checked directly in the user store, the cluster settings and the storage
 * service, and several tests clear the install-wide trial setting before they start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The portal's sign-up and purchase pages (G1) at http://localhost/portal/, against the billing
    /// stand-in (every payment refused) and an install with no licence. The sign-up pages before these
    /// (plan and account forms) are not in the project: a test gives their session values in y-glad-state.
    /// </summary>
    public class PortalSignupTests
    {
        /// <summary>
        /// Base URL for every request; cookies are added under this Uri, and Cookie reads them back
        /// from the same Uri.
        /// </summary>
        const string Portal = "http://localhost/portal/";
        /// <summary>
        /// Prefix for server control names under MainContent; PostBack puts it before field names
        /// not starting with "__", so "CardNo" is sent as "ctl00$MainContent$CardNo".
        /// </summary>
        const string M = "ctl00$MainContent$";

        /// <summary>
        /// What a test inspects of a response; Location is null when the page did not redirect.
        /// </summary>
        class Reply { public HttpStatusCode Status; public string Body, Location; }

        /// <summary>
        /// Sends a GET, or a form-encoded POST when form is non-null; the jar is shared, so cookies
        /// the page sets or expires are seen by later requests and by Cookie.
        /// </summary>
        static Reply Send(string page, CookieContainer jar, string form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            // A redirect stays a 302 reply, so tests can assert on its target instead of on the
            // page it points to.
            req.AllowAutoRedirect = false;
            req.CookieContainer = jar;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] b = Encoding.UTF8.GetBytes(form);
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            HttpWebResponse resp;
            // GetResponse throws WebException for 4xx/5xx statuses; taking e.Response turns those
            // into ordinary replies, while failures with no response, such as a refused
            // connection, still throw.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                return new Reply { Status = resp.StatusCode, Location = resp.Headers["Location"], Body = r.ReadToEnd() };
        }

        /// <summary>Posts a page's form back as a browser does: its hidden fields, the given fields (names under MainContent).</summary>
        static Reply PostBack(string page, CookieContainer jar, Reply shown, params string[] fields)
        {
            var sb = new StringBuilder();
            // Matches hidden inputs only when the attributes come in type, name, id, value order.
            // Values are HTML-decoded, then URL-encoded for the post. A hidden field whose name
            // the caller also passes (as given, e.g. "__EVENTTARGET") is skipped, so the caller's
            // value is the one sent.
            foreach (Match m in Regex.Matches(shown.Body, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                if (!fields.Contains(m.Groups[1].Value))
                    sb.Append(m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)) + "&");
            // fields alternates name and value; an odd count makes fields[i + 1] throw. Every
            // pair, like every hidden field, ends with '&', which leaves one trailing '&' on the
            // body.
            for (int i = 0; i < fields.Length; i += 2)
                sb.Append(HttpUtility.UrlEncode(fields[i].StartsWith("__") ? fields[i] : M + fields[i]) + "=" + HttpUtility.UrlEncode(fields[i + 1]) + "&");
            return Send(page, jar, sb.ToString());
        }

        /// <summary>A session holding what the earlier sign-up pages gather (key, value, …).</summary>
        static CookieContainer Session(params string[] pairs)
        {
            var text = new StringBuilder();
            for (int i = 0; i < pairs.Length; i += 2) text.Append(pairs[i] + "\t" + pairs[i + 1] + "\n");
            var jar = new CookieContainer();
            // TrimEnd drops only the final newline: ("a","1","b","2") gives "a\t1\nb\t2".
            jar.Add(new Uri(Portal), new Cookie("y-glad-state", Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString().TrimEnd('\n'))), "/"));
            return jar;
        }

        /// <summary>
        /// Returns null when the cookie is absent, which lets tests check that a page did not set,
        /// or did clear, a cookie.
        /// </summary>
        static string Cookie(CookieContainer jar, string name)
        {
            Cookie c = jar.GetCookies(new Uri(Portal))[name];
            return c == null ? null : c.Value;
        }

        /// <summary>
        /// Name/value pairs for the card and billing fields of a checkout form; month and year are
        /// passed in, so each test chooses how far off the expiry is.
        /// </summary>
        static string[] Card(string month, string year)
        {
            return new[] { "NameOnCard", "Ann Lee", "CardNo", "4111 1111 1111 1111", "ExpMonth", month, "ExpYear", year, "CVNo", "123",
                "AddrLine1", "1 Main St", "AddrCity", "Springfield", "AddrState", "IL", "ZipCode", "62701", "CountryList", "US", "PhoneNo", "555" };
        }

        /// <summary>
        /// Text of the ErrorMsg span, HTML-decoded; with no such span, or with markup inside it,
        /// the match fails and Groups[1].Value is "", so tests compare against "" for no error.
        /// </summary>
        static string Error(Reply r)
        {
            return HttpUtility.HtmlDecode(Regex.Match(r.Body, "id=\"ctl00_MainContent_ErrorMsg\" class=\"error\">([^<]*)<").Groups[1].Value);
        }

        /// <summary>
        /// Two-digit year: the year minus 2000, e.g. year 2000+31 gives "31"; only years 2000–2099
        /// give two digits.
        /// </summary>
        static string Yy(DateTime d) { return (d.Year - 2000).ToString(); }

        [Fact]
        public void G1_SignUpMakesAnAccountThatSignsInAndListsItsStorage()
        {
            // An empty jar carries no session values; SelectPlan only redirects, and the test
            // checks where to.
            Assert.EndsWith("/portal/GcloudPlan.aspx", Send("SelectPlan.aspx", new CookieContainer()).Location);   // as written

            string email = UserMgmtTests.NewEmail("signup");
            // Every value the commit page reads comes from this cookie session alone; PagePassword
            // is the one used to sign in below.
            CookieContainer jar = Session("PageEmail", email, "PageFirstName", "Ann", "PageLastName", "Lee", "PagePassword", "pw1",
                "PageOrgName", "Acme", "PageUserPlan", "5", "PageStoragePlan", "10", "RecurringAmount", "9.99", "RecurringPeriod", "MONT",
                "ProductType", "GCLOUD", "PageProductEdition", "Basic");
            Reply done = Send("CommitRegister.aspx", jar);
            // Body as the message, so a failure shows the page's own output.
            Assert.True(done.Status == HttpStatusCode.Found, done.Body);
            Assert.EndsWith("/portal/WebAppPage.aspx", done.Location);
            // A successful commit leaves a token cookie in the jar; it is used as the storage
            // credential below.
            string token = Cookie(jar, "y-glad-token");
            Assert.False(string.IsNullOrEmpty(token));

            // The account signs in; its home storage is gladstor's, made by signupservice.
            var admin = new UserMgmtLib(UserMgmtTests.Rest);
            Assert.True(admin.User_UserLogin(email, "pw1").Success);
            // The test expects exactly one home-storage meta entry (Single throws otherwise),
            // holding the descriptor XML.
            MetaResult meta = admin.User_GetMeta(null, Common.HomeStorageServiceString, "service_storage");
            Assert.True(meta.Success, meta.Reason);
            var home = new VelteZoDescriptor();
            home.fromXml(meta.MetaList.Single().Value);
            Assert.Equal("http://localhost:8080/gladstor/g.svc/", home.Endpoint);
            // The new account's storage root is expected to list exactly Documents and Pictures,
            // in that order.
            Assert.Equal(new[] { "Documents", "Pictures" }, new WcfClientLibStorage(token, home.toXml()).Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));

            // The order record: the plan, and the 14-day card-free trial of a Basic account.
            Guid domain = DB.xaf_get_user_by_name(email).DomainId;
            Assert.Equal("5", ClusterSettings.GetSingleUserSetting(domain, "UserPlan", "acct_info"));
            DateTime trialEnd = DateTime.Parse(ClusterSettings.GetSingleUserSetting(domain, "TrialEndTime", "acct_info"));
            // The trial end must lie within 0.1 day (2.4 hours) below 14 days from this check;
            // parsing follows the current culture.
            Assert.InRange(trialEnd, DateTime.Now.AddDays(13.9), DateTime.Now.AddDays(14));
        }

        [Fact]
        public void G1_CardCheckoutIsRefused()
        {
            // No password or plan fields: the checkout page needs only the name, the recurring
            // amount and period, and the cart text.
            string[] order = { "PageEmail", UserMgmtTests.NewEmail("buyer"), "PageFirstName", "Ann", "PageLastName", "Lee",
                "RecurringAmount", "9.99", "RecurringPeriod", "MONT", "CartTotalPriceDesc", "US$9.99/month" };
            CookieContainer jar = Session(order);
            Reply form = Send("Default.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, form.Status);
            Assert.Contains("Free for 14 days, then", form.Body);
            // The name field is prefilled as first and last name joined by a space.
            Assert.Contains("value=\"Ann Lee\"", form.Body);

            // An expiry a year ahead is well past the expiry check below, so the order reaches the
            // payment call.
            DateTime next = DateTime.Now.AddYears(1);
            // Setting __EVENTTARGET to the full control name makes the post act as a click on
            // LinkButton1; "__" names go unprefixed.
            Reply paid = PostBack("Default.aspx", jar, form, Card(next.Month.ToString("00"), Yy(next)).Concat(new[] { "__EVENTTARGET", M + "LinkButton1" }).ToArray());
            Assert.Equal(HttpStatusCode.OK, paid.Status);
            Assert.Equal("Declined: the payment service is not available", Error(paid));
            // A refused payment must not sign anyone in.
            Assert.Null(Cookie(jar, "y-glad-token"));

            // Reposts the first form, not the refused one, with LinkButton2 as target; it leads to
            // account creation.
            Assert.EndsWith("/portal/CreateAccount.aspx", PostBack("Default.aspx", jar, form, "__EVENTTARGET", M + "LinkButton2").Location);
        }

        [Fact]
        public void G1_CardsExpiringWithinTwoMonthsAndHpcsTrialLength()
        {
            // PageIsHPCS set to yes switches the trial text from 14 to 30 days.
            CookieContainer jar = Session("PageEmail", UserMgmtTests.NewEmail("buyer"), "RecurringAmount", "9.99", "RecurringPeriod", "MONT", "PageIsHPCS", "yes");
            Reply form = Send("Default.aspx", jar);
            Assert.Contains("Free for 30 days, then", form.Body);

            // One month ahead is refused as too soon; two months ahead passes the check and
            // reaches payment, which then declines.
            DateTime soon = DateTime.Now.AddMonths(1), enough = DateTime.Now.AddMonths(2);
            // Button1 is a submit button, so it is posted as name=value under the MainContent
            // prefix.
            Assert.Equal("The credit card will expire soon.", Error(PostBack("Default.aspx", jar, form, Card(soon.Month.ToString("00"), Yy(soon)).Concat(new[] { "Button1", "Place order" }).ToArray())));
            Assert.StartsWith("Declined", Error(PostBack("Default.aspx", jar, form, Card(enough.Month.ToString("00"), Yy(enough)).Concat(new[] { "Button1", "Place order" }).ToArray())));
        }

        [Fact]
        public void G1_EnterprisePlanCheckoutAndTrial()
        {
            // Removes any trial time left by another test, so InTrial starts false.
            ClusterSettings.DeleteSetting(Common.StarTrialTime, Common.GroupPolicyTag);
            int left;
            Assert.False(GladEntProfile.InTrial(out left));

            // The plan page: terms first; the prices are the billing service's, not reachable here.
            CookieContainer jar = Session("PageEmail", UserMgmtTests.NewEmail("ent"));
            Reply plan = Send("GCEPlan.aspx", jar);
            // Without CheckBoxTerm the plan page renders again with the terms prompt instead of
            // redirecting.
            Assert.Contains("Please check the terms", PostBack("GCEPlan.aspx", jar, plan, "UserCount", "2", "Button1", "Continue").Body);
            Assert.EndsWith("/portal/CompactCheckout.aspx", PostBack("GCEPlan.aspx", jar, plan, "UserCount", "2", "CheckBoxTerm", "on", "Button1", "Continue").Location);
            // A session with no prices sends the checkout back to the plan page.
            Assert.EndsWith("/portal/GCEPlan.aspx", Send("CompactCheckout.aspx", jar).Location);

            // With prices (as the plan page keeps them) the checkout shows the order and refuses the card.
            jar = Session("PageEmail", UserMgmtTests.NewEmail("ent"), "PageFirstName", "Ann", "PageLastName", "Lee",
                "PageUserPrice", "10", "PageSupportPrice", "2", "PageUserPlan", "5");
            Reply form = Send("CompactCheckout.aspx", jar);
            Assert.Contains("5 User License", form.Body);
            Assert.Contains("US$60", form.Body);
            DateTime next = DateTime.Now.AddYears(1);
            Reply paid = PostBack("CompactCheckout.aspx", jar, form, Card(next.Month.ToString("00"), Yy(next)).Concat(new[] { "__EVENTTARGET", M + "LinkButton1" }).ToArray());
            Assert.StartsWith("Failed to validate:Declined", Error(paid));
            // After the decline, no enterprise profile id is stored.
            Assert.True(string.IsNullOrEmpty(ClusterSettings.GetSingleSetting(Common.EntProfileId, Common.GroupPolicyTag)));
            Assert.EndsWith("/portal/GCEPlan.aspx", PostBack("CompactCheckout.aspx", jar, form, "__EVENTTARGET", M + "LinkButton3").Location);
            Assert.EndsWith("/portal/WebAppPage.aspx", PostBack("CompactCheckout.aspx", jar, form, "__EVENTTARGET", M + "LinkButton2").Location);

            // Start trial: the install is in trial from now on, for 14 days.
            Assert.EndsWith("/portal/CommitPage.aspx", PostBack("CompactCheckout.aspx", jar, form, "Button2", "Start trial").Location);
            Assert.True(GladEntProfile.InTrial(out left));
            // Right after the trial starts, InTrial reports 13 days left.
            Assert.Equal(13, left);
            // Clears the trial time, so later tests start outside the trial.
            ClusterSettings.DeleteSetting(Common.StarTrialTime, Common.GroupPolicyTag);
        }

        /// <summary>
        /// Session for a team with its own storage endpoint. Tabs and newlines are stripped from
        /// the SignupInfo XML because Session uses them as separators. A default company gives an
        /// empty resellerid.
        /// </summary>
        static CookieContainer NewTeam(out string email, string plan, Guid company = default(Guid))
        {
            email = UserMgmtTests.NewEmail("team");
            var info = new SignupInfo();
            return Session("PageEmail", email, "PageFirstName", "Tom", "PageLastName", "Tenant", "PagePassword", "pw1", "PageOrgName", "Team",
                "PageUserPlan", plan, "PageStoragePlan", "100", "PageBYOC", "yes", "PageStorageReady", "yes",
                "PageSignupInfo", info.toXml().Replace("\n", "").Replace("\r", "").Replace("\t", ""), "PageBYOCEndPoint", "http://localhost:8080/gladstor/g.svc/",
                "resellerid", company == Guid.Empty ? "" : company.ToString());
        }

        [Fact]
        public void G1_CommitAddTeamMakesATenantFromTheUserPool()
        {
            ClusterSettings.DeleteSetting(Common.StarTrialTime, Common.GroupPolicyTag);
            // Pool of 10 user seats; the team below asks for 4, so 6 are expected to remain.
            TallanorCloud.SetLeftOverUserPlan(10);
            string email;
            CookieContainer jar = NewTeam(out email, "4");
            Reply done = Send("CommitAddTeam.aspx", jar);
            Assert.True(done.Status == HttpStatusCode.Found, done.Body);
            Assert.EndsWith("/portal/TeamsMgrPage.aspx", done.Location);
            Assert.Equal(6, TallanorCloud.GetLeftOverUserPlan());

            var admin = new UserMgmtLib(UserMgmtTests.Rest);
            LoginResult login = admin.User_UserLogin(email, "pw1");
            Assert.True(login.Success, login.Reason);
            // The team's first user is created as its admin.
            Assert.True(login.User.IsAdmin);
            MetaResult meta = admin.User_GetMeta(null, Common.HomeStorageServiceString, "service_storage");
            Assert.True(meta.Success, meta.Reason);
            // Here the meta value is passed straight to the storage client as the descriptor XML,
            // with the login cookie as token.
            Assert.Equal(new[] { "Documents", "Pictures" }, new WcfClientLibStorage(login.Cookie, meta.MetaList.Single().Value).Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));
        }

        [Fact]
        public void G1_SeatsBeyondThePoolWithoutLicenceAreBilledAndRefused()
        {
            ClusterSettings.DeleteSetting(Common.StarTrialTime, Common.GroupPolicyTag);
            // With no licence installed, a shortfall cannot be covered by one.
            Assert.Equal(0, TallanorCloud.GetInstalledLic().UserLine);       // no licence installed
            TallanorCloud.SetLeftOverUserPlan(2);
            string email;
            // Three seats against a pool of 2 leaves a shortfall of 1.
            Reply refused = Send("CommitAddTeam.aspx", NewTeam(out email, "3"));
            Assert.Equal("Failed to retrieve price info.", Error(refused));   // the shortfall goes to billing, which answers no
            // The refusal leaves no user and does not change the pool.
            Assert.Null(DB.xaf_get_user_by_name(email));
            Assert.Equal(2, TallanorCloud.GetLeftOverUserPlan());

            // In trial the pool is not checked, and goes below zero.
            ClusterSettings.AddOrUpdateSetting(Common.StarTrialTime, AccessTicket.Encrypt(DateTime.Now.ToString("s"), 1), Common.GroupPolicyTag);
            Assert.EndsWith("/portal/TeamsMgrPage.aspx", Send("CommitAddTeam.aspx", NewTeam(out email, "3")).Location);
            // In trial, 2 − 3 = −1 seats remain.
            Assert.Equal(-1, TallanorCloud.GetLeftOverUserPlan());
            ClusterSettings.DeleteSetting(Common.StarTrialTime, Common.GroupPolicyTag);
        }

        [Fact]
        public void G1_ResellersTenantsStayWithinItsUserCreditLine()
        {
            Guid company = Guid.NewGuid();
            // Creates a reseller row with a user credit line of 5 directly in the user database.
            using (var conn = new Npgsql.NpgsqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            using (var cmd = new Npgsql.NpgsqlCommand(@"INSERT INTO dbo.""xaf_Resellers"" (""CompanyId"", ""CompanyName"", ""CreateDate"", ""IsApproved"", ""ResellerLevel"", ""UserLine"", ""StorageLine"") VALUES (@p0, 'Resale Co', now(), true, 1, 5, 0)", conn))
            {
                cmd.Parameters.AddWithValue("p0", company);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            string email;
            // Each run gives seats and the expected error: the first 3 seats fit within 5; another
            // 3 would make 6 and are refused.
            foreach (string[] run in new[] { new[] { "3", "" }, new[] { "3", "You don't have enough user credit line." } })
            {
                CookieContainer jar = NewTeam(out email, run[0], company);
                // A partner token for the company, in y-glad-rtoken, lets the commit act as that
                // reseller.
                jar.Add(new Uri(Portal), new Cookie("y-glad-rtoken", AccessTicket.GetPartnerToken(company), "/"));
                Reply team = Send("CommitAddTeam.aspx", jar);
                Assert.Equal(run[1], Error(team));
                // A user exists only for the run with no error.
                Assert.Equal(run[1] == "", DB.xaf_get_user_by_name(email) != null);
            }
            // Only the accepted run counts: 3 of the 5 are used.
            Assert.Equal("3", ClusterSettings.GetSingleUserSetting(company, "UserLineUsed", "reseller_credit"));
        }

        /// <summary>
        /// Only the token is set; the first page visited builds y-glad-state from it.
        /// </summary>
        static CookieContainer SignedIn(out Guid domain)
        {
            string email;
            UserMgmtLib lib = UserMgmtTests.NewTenant(out email);
            domain = DB.xaf_get_user_by_name(email).DomainId;
            var jar = new CookieContainer();
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", lib.x_glad_token, "/"));    // the first page makes the session
            return jar;
        }

        [Fact]
        public void G5_InvoiceShowsNoPaymentHistory()
        {
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            // A profile id and period stored for the tenant; the invoice shows them but lists no
            // payments for them.
            ClusterSettings.AddOrUpdateUserSetting(domain, "PaypalProfileId", "RP0000001", "acct_info");
            ClusterSettings.AddOrUpdateUserSetting(domain, "RecurringPeriod", "MONT", "acct_info");
            Reply invoice = Send("TallanorInvoice.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, invoice.Status);
            Assert.Contains("Users: 3,", invoice.Body);
            Assert.Contains("profile: RP0000001", invoice.Body);
            // Total and payment count are both 0.
            Assert.Contains("<span id=\"total\">0</span>, payments: <span id=\"count\">0</span>", invoice.Body);
            Assert.Equal("", Error(invoice));
        }

        [Fact]
        public void G5_CloseAccountNeedsACommentAndAnEndedProfile()
        {
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            Reply form = Send("CloseAccount.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, form.Status);
            // Empty Feedback is refused before any close is tried.
            Assert.Equal("Please fill in your comments.", Error(PostBack("CloseAccount.aspx", jar, form, "Feedback", "", "AddUserAclNow", "Close my account")));
            Reply closing = PostBack("CloseAccount.aspx", jar, form, "Feedback", "too slow", "AddUserAclNow", "Close my account");
            Assert.Equal(HttpStatusCode.OK, closing.Status);                  // the billing stand-in ends no profile
            Assert.Equal("Failed to close the account.", Error(closing));
            // Without a session the page redirects.
            Assert.Equal(HttpStatusCode.Found, Send("CloseAccount.aspx", new CookieContainer()).Status);
        }
    }
}
