/*
 * Drives the portal's storage pages over plain HTTP, the way a browser would, and checks what each
 * page leaves behind. Send fetches a page, or posts its last form back with one control's event
 * plus overriding values, and returns the next form's fields. The sign-up wizards hand their
 * result to the session state cookie; Wizard reads it and signs a new tenant up. Update seeds a
 * tenant's home storage before running an update page, then reads back what Save stored. Admin
 * prepares a signed-in tenant admin for the StorageMgr and AddLocalStorage pages. Every resulting
 * descriptor is proved usable by listing it through its storage service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// G2 and G6 storage pages of the portal at http://localhost/portal/: each wizard run as a browser would
    /// (the form posted back) against its provider's stand-in, its Finish handed to the sign-up (the storage
    /// service's signupservice makes the descriptor from what the wizard left in the session), each update
    /// page's Save into the tenant's home storage, and the attached-storage pages; every descriptor is then
    /// listed by its storage service.
    /// </summary>
    public class PortalStorageTests
    {
        /// <summary>
        /// Base URL of every page Send requests; Cookie and State also use it to find the session
        /// cookies.
        /// </summary>
        const string Portal = "http://localhost/portal/";
        /// <summary>
        /// Secret paired with the devstoreaccount1 account name in the Azure wizard and update
        /// tests; the update's home descriptor also holds it as its old secret.
        /// </summary>
        const string AzureKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        /// <summary>
        /// Endpoint of the gladatmos2 service, given as the home storage in the Atmos2 update;
        /// Update asserts that the saved descriptor keeps it.
        /// </summary>
        const string Atmos = "http://localhost:8080/gladatmos2/g.svc/";

        /// <summary>
        /// One page answer: status, body and Location header, plus the form fields a browser would
        /// post back next, keyed by their full names.
        /// </summary>
        class Form { public HttpStatusCode Status; public string Body, Location; public Dictionary<string, string> Fields = new Dictionary<string, string>(); }

        /// <summary>
        /// Reads an attribute only when it is written as a space, the name and a double-quoted
        /// value; returns it HTML-decoded, or null when it is absent.
        /// </summary>
        static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Fetches a page, or posts its form back with the given control's event (a button, else as
        /// __EVENTTARGET) and values (by control ID); reads the fields of the form it answers with.
        /// </summary>
        static Form Send(string page, CookieContainer jar, Form form = null, string control = null, params string[] values)
        {
            // Redirects are not followed, so the tests can assert on the Location a Save or Finish
            // answers with.
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            req.AllowAutoRedirect = false;
            // The jar carries the session and state cookies from call to call, and collects the
            // ones the portal sets.
            req.CookieContainer = jar;
            if (form != null)
            {
                // Maps a short control ID to its full posted name, found in the form body: for
                // example "TxtAccessKey" becomes "ctl00$Main$TxtAccessKey" when the body contains
                // that name followed by a quote or an ampersand.
                Func<string, string> full = id => Regex.Match(form.Body, @"[\w$]*\$" + id + "(?=[\"'&])").Value;
                // Starts from a copy of the previous form's fields so hidden state such as the
                // view state goes back unchanged, and the previous Form is not altered.
                var fields = new Dictionary<string, string>(form.Fields);
                // Values come as pairs of a control ID and its value; an odd count throws on the
                // missing value.
                for (int i = 0; i < values.Length; i += 2) fields[full(values[i])] = values[i + 1];
                string name = full(control);
                // A submit button is clicked by posting its own name; any other control, such as a
                // link button or a drop-down, is raised through __EVENTTARGET.
                if (form.Body.Contains("type=\"submit\" name=\"" + name + "\"")) fields[name] = "x"; else fields["__EVENTTARGET"] = name;
                // Each key and value is URL-escaped; a null value is sent as empty.
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            HttpWebResponse resp;
            // Error statuses still yield a response, so pages answering 4xx or 5xx can be checked;
            // a failure with no response at all propagates.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            var reply = new Form { Status = resp.StatusCode, Location = resp.Headers["Location"] };
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                reply.Body = r.ReadToEnd();
            // Collects every input as a browser would submit it: no submit buttons, so only the
            // clicked one is posted, and radio buttons or checkboxes only when checked. A missing
            // value attribute counts as empty.
            foreach (Match m in Regex.Matches(reply.Body, "<input [^>]*>"))
            {
                string type = Attr(m.Value, "type"), name = Attr(m.Value, "name");
                if (name != null && type != "submit" && ((type != "radio" && type != "checkbox") || m.Value.Contains("checked")))
                    reply.Fields[name] = Attr(m.Value, "value") ?? "";
            }
            // For each select, the option written as selected="selected" followed by value wins;
            // otherwise the first option's value is taken, as a browser would.
            foreach (Match m in Regex.Matches(reply.Body, "<select [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!o.Success) o = Regex.Match(m.Groups[2].Value, "<option [^>]*value=\"([^\"]*)\"");
                if (o.Success) reply.Fields[m.Groups[1].Value] = WebUtility.HtmlDecode(o.Groups[1].Value);
            }
            return reply;
        }

        /// <summary>
        /// Null when the jar holds no cookie of that name for the portal.
        /// </summary>
        static string Cookie(CookieContainer jar, string name) => jar.GetCookies(new Uri(Portal))[name]?.Value;

        /// <summary>
        /// The state cookie is Base64 of UTF-8 lines, each a key, a tab and a value; a line without
        /// a tab, or a repeated key, makes this throw.
        /// </summary>
        static Dictionary<string, string> State(CookieContainer jar) =>
            Encoding.UTF8.GetString(Convert.FromBase64String(Cookie(jar, "y-glad-state"))).Split('\n').Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]);

        /// <summary>
        /// Keys of the entries at the given path, listed through the storage service the descriptor
        /// names.
        /// </summary>
        static string[] Names(string descriptor, string path = "") =>
            new WcfClientLibStorage(null, descriptor).Storage_Dir(path, null, 0, false).Contents.Select(n => n.Key).ToArray();

        /// <summary>The sign-up's call: the storage service makes the tenant's descriptor from the sign-up info.</summary>
        static string Signup(string endpoint, SignupInfo info, UserMgmtLib tenant)
        {
            // Posts both the tenant's token and a system token made for "initstorage"; the
            // endpoint is the storage service the wizard chose.
            XElement result = GladstorTests.Signup(endpoint, info, "x-glad-token", tenant.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage"));
            Assert.Equal("true", GladstorTests.Field(result, "Success"));
            // Context holds the descriptor's XML, which callers load with fromXml.
            return GladstorTests.Field(result, "Context");
        }

        /// <summary>
        /// Runs a wizard for a visitor whose sign-up goes on at CommitRegister: tests the keys, creates a
        /// bucket, finishes; then signs a new tenant up on the storage service the wizard chose, with the
        /// keys it kept, and returns the descriptor the service made.
        /// </summary>
        static VelteZoDescriptor Wizard(string page, params string[] keys)
        {
            var jar = new CookieContainer();
            // Seeds the state cookie in the same format State reads, so the wizard's Finish
            // redirects to CommitRegister.aspx.
            jar.Add(new Uri(Portal), new Cookie("y-glad-state", Convert.ToBase64String(Encoding.UTF8.GetBytes("StorageConfigNextPage\t/portal/CommitRegister.aspx")), "/"));
            Form f = Send(page, jar);
            // The connection test posts the keys; the "{Create New " option appears only once they
            // are accepted.
            f = Send(page, jar, f, "BtnTestConnection", keys);
            Assert.Contains("{Create New ", f.Body);
            // A fresh bucket name, "w" plus 12 hex digits, so runs never collide.
            string bucket = "w" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Each step posts the keys again, so they go along whether or not the page echoes them
            // back in its fields.
            f = Send(page, jar, f, "BtnCreateBucket", keys.Concat(new[] { "TxtNewBucket", bucket }).ToArray());
            // Creating the bucket also selects it in the list.
            Assert.Contains("<option selected=\"selected\" value=\"" + bucket + "\">", f.Body);
            f = Send(page, jar, f, "LinkButtonNext", keys);
            Assert.EndsWith("/portal/CommitRegister.aspx", f.Location);

            // After Finish, the state cookie holds the readiness flag, the sign-up info as XML,
            // and the storage service's endpoint.
            Dictionary<string, string> state = State(jar);
            Assert.Equal("yes", state["PageStorageReady"]);
            var info = new SignupInfo();
            info.fromXml(state["PageSignupInfo"]);
            Assert.Equal(bucket, info.Bucket);
            string email;
            var descriptor = new VelteZoDescriptor();
            // A brand-new tenant is signed up, so the descriptor comes from this wizard run alone.
            descriptor.fromXml(Signup(state["PageBYOCEndPoint"], info, UserMgmtTests.NewTenant(out email)));
            Assert.Equal(bucket, descriptor.Bucket);
            // Listing the root through the new descriptor proves the service accepts it.
            Assert.True(new WcfClientLibStorage(null, descriptor.toXml()).Storage_Dir("", null, 0, false).Success);
            return descriptor;
        }

        [Fact]
        public void G2_AmazonS3() => Wizard("StorageConfig/AmazonS3.aspx", "TxtAccessKey", "S3RVER", "TxtSecretKey", "S3RVER");

        /// <summary>
        /// The S3-compatible wizard must carry the typed access point through to the descriptor.
        /// </summary>
        [Fact]
        public void G2_AmazonS3Others() =>
            Assert.Equal("http://127.0.0.1:4568", Wizard("StorageConfig/AmazonS3Others.aspx", "TextBoxAccessPoint", "http://127.0.0.1:4568", "TxtAccessKey", "S3RVER", "TxtSecretKey", "S3RVER").AccessPoint);

        [Fact]
        public void G2_Google() => Wizard("StorageConfig/Google.aspx", "TxtAccessKey", "S3RVER", "TxtSecretKey", "S3RVER");

        [Fact]
        public void G2_AzureBlob() => Wizard("StorageConfig/AzureBlob.aspx", "TxtAccessKey", "devstoreaccount1", "TxtSecretKey", AzureKey);

        /// <summary>
        /// The query string picks the custom flavour, which takes its endpoint from
        /// TextBoxEndPoint.
        /// </summary>
        [Fact]
        public void G2_OpenStack() => Wizard("StorageConfig/OpenStack.aspx?f=Custom", "TextBoxEndPoint", "http://127.0.0.1:8093/auth/v1.0", "TxtAccessKey", "opens", "TxtSecretKey", "opens-key");

        [Fact]
        public void G2_HPCloud() => Wizard("StorageConfig/HPCloud.aspx", "TextBoxEndPoint", "http://127.0.0.1:8093/v2.0/", "TxtRegion", "region-a",
            "TxtAccessKey", "gladhp", "TxtUsername", "hp", "TxtSecretKey", "hp-secret");

        [Fact]
        public void G2_WizardsReachOnlyTheTypedAccessPoint()
        {
            // A custom OpenStack flavour signs in at the typed endpoint, not at the named clouds' address.
            var jar = new CookieContainer();
            // A fresh jar with no state cookie; only the connection test runs here, never Finish.
            Form f = Send("StorageConfig/OpenStack.aspx?f=Custom", jar);
            // The typed endpoint is not the working address at port 8093, so the test must fail
            // even though the keys are right.
            f = Send("StorageConfig/OpenStack.aspx?f=Custom", jar, f, "BtnTestConnection", "TextBoxEndPoint", "http://127.0.0.1:1/auth/v1.0", "TxtAccessKey", "opens", "TxtSecretKey", "opens-key");
            Assert.DoesNotContain("{Create New ", f.Body);

            // An S3-compatible bucket chosen after the access point was cleared asks for it again.
            string[] keys = { "TextBoxAccessPoint", "http://127.0.0.1:4568", "TxtAccessKey", "S3RVER", "TxtSecretKey", "S3RVER" };
            f = Send("StorageConfig/AmazonS3Others.aspx", jar);
            f = Send("StorageConfig/AmazonS3Others.aspx", jar, f, "BtnTestConnection", keys);
            // Changing the bucket drop-down raises its postback, and this post also clears the
            // access point.
            f = Send("StorageConfig/AmazonS3Others.aspx", jar, f, "DropDownListBuckets", "TextBoxAccessPoint", "", "DropDownListBuckets", "glads3clone");
            // The page answers normally and shows its own message rather than failing.
            Assert.Equal(HttpStatusCode.OK, f.Status);
            Assert.Contains("Missing Access Point", f.Body);
        }

        [Fact]
        public void G2_GoogleDriveKeepsOnlyTheProvider()
        {
            var jar = new CookieContainer();
            // Seeds the same state as Wizard, so Button1 redirects to CommitRegister.aspx.
            jar.Add(new Uri(Portal), new Cookie("y-glad-state", Convert.ToBase64String(Encoding.UTF8.GetBytes("StorageConfigNextPage\t/portal/CommitRegister.aspx")), "/"));
            Form f = Send("StorageConfig/GoogleDrive.aspx", jar);
            // The Google Drive page needs no keys; its button finishes at once.
            Assert.EndsWith("/portal/CommitRegister.aspx", Send("StorageConfig/GoogleDrive.aspx", jar, f, "Button1").Location);
            var info = new SignupInfo();
            info.fromXml(State(jar)["PageSignupInfo"]);
            // Only the provider's name is kept, in AccessKeyId.
            Assert.Equal("GoogleDrive", info.AccessKeyId);
            // The sign-up is routed to the googlestor service.
            Assert.Equal("http://localhost:8080/googlestor/g.svc/", State(jar)["PageBYOCEndPoint"]);
        }

        /// <summary>
        /// A tenant whose home storage is the given descriptor, signed in: runs an update page (test the keys,
        /// then the page's own steps), saves, and returns the home descriptor it saved.
        /// </summary>
        static VelteZoDescriptor Update(string page, VelteZoDescriptor home, string[] keys, Func<Form, CookieContainer, Form> steps)
        {
            string email;
            UserMgmtLib tenant = UserMgmtTests.NewTenant(out email);
            // The given descriptor becomes the tenant's home storage before the page is opened.
            Assert.True(tenant.User_PutMeta(null, Common.HomeStorageServiceString, home.toXml(), "service_storage").Success);
            var jar = new CookieContainer();
            // The token cookie signs the tenant in to the portal.
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", tenant.x_glad_token, "/"));
            // The namespace holds the tenant, with its old storage.
            Assert.Equal("true", NamespaceTests.Field(NamespaceTests.Post("getfolderacl", "GetFolderAcl", tenant.x_glad_token, "Path", ""), "Success"));
            Form f = Send(page, jar);
            // The connection test runs first; steps then receives its answer and the jar, and must
            // end with the page's Save.
            f = steps(Send(page, jar, f, "BtnTestConnection", keys), jar);
            // Save redirects to the account page.
            Assert.EndsWith("/portal/MyAccountPage.aspx", f.Location);
            var saved = new VelteZoDescriptor();
            // Reads the home storage the page saved in place of the seeded one.
            saved.fromXml(tenant.User_GetMeta(null, Common.HomeStorageServiceString, "service_storage").MetaList[0].Value);
            // The page keeps the storage service and changes only its keys and bucket.
            Assert.Equal(home.Endpoint, saved.Endpoint);
            // A namespace client with the tenant's token lists the root, so it must already reach
            // the saved storage.
            DirResult dr = NamespaceTests.Client(tenant.x_glad_token).Storage_Dir("", null, 0, false);
            Assert.True(dr.Success, dr.Reason);                             // and takes the saved storage at once
            return saved;
        }

        /// <summary>The bucket steps of an update page: choose to create, create a bucket (which picks it), then save.</summary>
        static Func<Form, CookieContainer, Form> NewBucket(string page, string bucket, string[] keys) => (f, jar) =>
        {
            // Takes the full value of the "{Create New ..." option from the page, since the
            // drop-down posts it back as shown.
            string create = Regex.Match(f.Body, "value=\"(\\{Create New [^\"]*)\"").Groups[1].Value;
            // Choosing that option posts back the drop-down's event, which opens the new-bucket
            // box.
            f = Send(page, jar, f, "DropDownListBuckets", keys.Concat(new[] { "DropDownListBuckets", create }).ToArray());
            f = Send(page, jar, f, "BtnCreateBucket", keys.Concat(new[] { "TxtNewBucket", bucket }).ToArray());
            Assert.Contains("<option selected=\"selected\" value=\"" + bucket + "\">", f.Body);
            // Update pages end either with a Next link or with a Finish button, whichever the page
            // has.
            return Send(page, jar, f, f.Body.Contains("LinkButtonNext") ? "LinkButtonNext" : "ButtonFinish", keys);
        };

        static void UpdateBucket(string page, VelteZoDescriptor home, params string[] keys)
        {
            // A fresh bucket name, "u" plus 12 hex digits.
            string bucket = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            VelteZoDescriptor saved = Update(page, home, keys, NewBucket(page, bucket, keys));
            Assert.Equal(bucket, saved.Bucket);
            // A newly created bucket must list as empty.
            Assert.Empty(Names(saved.toXml()));      // the service serves the new, empty bucket
        }

        [Fact]
        public void G2_GoogleUpdate() => UpdateBucket("StorageConfig/GoogleUpdate.aspx",
            new VelteZoDescriptor { AccessKeyId = "old", SecretKey = "old", Bucket = "googlestor", Endpoint = "http://localhost:8080/googlestor/g.svc/" },
            "TxtAccessKey", "S3RVER", "TxtSecretKey", "S3RVER");

        [Fact]
        public void G2_AzureBlobUpdate() => UpdateBucket("StorageConfig/AzureBlobUpdate.aspx",
            new VelteZoDescriptor { AccessKeyId = "old", SecretKey = AzureKey, Bucket = "gladazure", Endpoint = "http://localhost:8080/gladazure/g.svc/" },
            "TxtAccessKey", "devstoreaccount1", "TxtSecretKey", AzureKey);

        [Fact]
        public void G2_OpenStackUpdate() => UpdateBucket("StorageConfig/OpenStackUpdate.aspx",
            new VelteZoDescriptor { AccessKeyId = "old", SecretKey = "old", Bucket = "gladopens", AccessPoint = "http://127.0.0.1:8093/auth/v1.0", Endpoint = "http://localhost:8080/gladopens/g.svc/" },
            "TextBoxEndPoint", "http://127.0.0.1:8093/auth/v1.0", "TxtAccessKey", "opens", "TxtSecretKey", "opens-key");

        [Fact]
        public void G2_KeyStoneUpdate() => UpdateBucket("StorageConfig/KeyStoneUpdate.aspx",
            new VelteZoDescriptor { AccessKeyId = "old", UserName = "old", SecretKey = "old", Bucket = "gladhp", AccessPoint = "http://127.0.0.1:8093/v2.0/", StorageRegion = "region-a", Endpoint = "http://localhost:8080/gladhp/g.svc/" },
            "TextBoxEndPoint", "http://127.0.0.1:8093/v2.0/", "TxtRegion", "region-a", "TxtAccessKey", "gladhp", "TxtUsername", "hp", "TxtSecretKey", "hp-secret");

        [Fact]
        public void G2_Atmos2Update()
        {
            // Reads the gladatmos2 app's web.config, three folders up from the test's base
            // directory, for the Atmos account the service is set up with.
            XElement config = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../root/gladatmos2/web.config"));
            // Value of the appSettings entry with that key; a missing or repeated key throws.
            Func<string, string> setting = key => config.Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;
            string[] keys = { "TextBoxEndPoint", setting("Atmos2AccessPoint"), "TxtSubtenant", setting("Atmos2Subtenant"), "TxtUID", setting("Atmos2UserID"), "TxtSecretKey", setting("Atmos2Secret") };
            // This page has no bucket steps: after the connection test, Next saves.
            VelteZoDescriptor saved = Update("StorageConfig/Atmos2Update.aspx", new VelteZoDescriptor { AccessKeyId = "old", SecretKey = "b2xk", Bucket = "old", Endpoint = Atmos }, keys, (f, jar) =>
            {
                Assert.Contains("2.0.0", f.Body);        // the service's Atmos version
                return Send("StorageConfig/Atmos2Update.aspx", jar, f, "LinkButtonNext", keys);
            });
            // The subtenant becomes the descriptor's AccessKeyId.
            Assert.Equal(setting("Atmos2Subtenant"), saved.AccessKeyId);
            // A fresh folder, so the listing below can hold only the folder made here.
            saved.Folder = "t" + Guid.NewGuid().ToString("N");
            Assert.True(new WcfClientLibStorage(null, saved.toXml()).Storage_MkDir("a").Success);
            Assert.Equal(new[] { "a" }, Names(saved.toXml()));
        }

        /// <summary>A tenant's admin (home storage at gladstor) at StorageMgr, which makes the session; domain is the tenant.</summary>
        static CookieContainer Admin(out Guid domain, out Form mgr)
        {
            string email;
            UserMgmtLib tenant = UserMgmtTests.NewTenant(out email);
            // The tenant's domain ID, looked up by its email; the attached-storage settings are
            // kept per domain.
            domain = DB.xaf_get_user_by_name(email).DomainId;
            // The tenant's home storage is made by a gladstor sign-up with empty sign-up info.
            Assert.True(tenant.User_PutMeta(null, Common.HomeStorageServiceString, Signup(GladstorTests.G, new SignupInfo(), tenant), "service_storage").Success);
            var jar = new CookieContainer();
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", tenant.x_glad_token, "/"));
            // The first visit to StorageMgr.aspx sets up the session; its form is returned for
            // later postbacks.
            mgr = Send("StorageMgr.aspx", jar);
            return jar;
        }

        [Fact]
        public void G6_StorageMgrListsDeletesAndChoosesTheSubUserStorage()
        {
            Guid domain;
            Form f;
            CookieContainer jar = Admin(out domain, out f);
            // Attaches a storage named "Att#1" directly in the domain's settings, so the page has
            // one to list.
            ClusterSettings.AddOrUpdateUserSetting(domain, "Att#1", new VelteZoDescriptor { Name = "Att#1", Endpoint = "http://localhost:8080/gladfilesvr/f.svc/" }.toXml(), "service_storage");
            // Raises the AllPubs postback, which lists the attached storages beside the local one.
            f = Send("StorageMgr.aspx", jar, f, "AllPubs");
            Assert.Contains("<td class=\"name\">Att#1</td>", f.Body);
            Assert.Contains("Local Storage", f.Body);

            // Choosing the sub-user storage is stored for the domain, and the page shows the
            // label.
            f = Send("StorageMgr.aspx", jar, f, "SetSubUserStorage", "StorageName", "Att#1");
            Assert.Equal("Att#1", GladCloudDomain.GetDomainSubUserStorageName(domain));
            Assert.Contains("Sub-user storage", f.Body);

            // The page's Delete link deletes; the same link without its key, as a link made elsewhere, does not.
            string delete = WebUtility.HtmlDecode(Regex.Match(f.Body, "StorageMgr\\.aspx\\?op=delete&amp;id=Att\\|1[^\"]*").Value);
            // The same link cut off before its "&k=" parameter must leave the setting in place.
            Send(delete.Substring(0, delete.IndexOf("&k=")), jar);
            Assert.NotNull(ClusterSettings.GetSingleUserSetting(domain, "Att#1", "service_storage"));
            // Only the full link deletes it.
            f = Send(delete, jar);
            Assert.DoesNotContain("Att#1", f.Body);
            Assert.Null(ClusterSettings.GetSingleUserSetting(domain, "Att#1", "service_storage"));
        }

        [Fact]
        public void G6_AddLocalStorageAttachesAnExistingFolderUnderANewName()
        {
            Guid domain;
            Form f;
            CookieContainer jar = Admin(out domain, out f);
            // A unique name, with a folder of that name under the temp path that does not exist
            // yet.
            string name = "L" + Guid.NewGuid().ToString("N").Substring(0, 8), dir = Path.Combine(Path.GetTempPath(), name);
            string[] values = { "StorageName", name, "StorageLocation", dir, "StorageUser", "svc", "StoragePassword", "pw" };
            f = Send("AddLocalStorage.aspx", jar);
            // LinkButton3 submits the form; the missing folder is refused, and nothing is saved.
            f = Send("AddLocalStorage.aspx", jar, f, "LinkButton3", values);
            Assert.Contains("Specified location does not exist.", f.Body);
            Assert.Null(ClusterSettings.GetSingleUserSetting(domain, name, "service_storage"));

            // The same values under the name "Documents" are refused because that name is taken.
            f = Send("AddLocalStorage.aspx", jar, f, "LinkButton3", values.Select(v => v == name ? "Documents" : v).ToArray());
            Assert.Contains("folder with the same name already exists.", f.Body);   // a folder of the tenant's namespace root

            // Once the folder exists, with one subfolder, the add succeeds.
            Directory.CreateDirectory(Path.Combine(dir, "inside"));
            // On success the page redirects to CloseWin.htm.
            Assert.Equal("/portal/CloseWin.htm", Send("AddLocalStorage.aspx", jar, f, "LinkButton3", values).Location);
            var saved = new VelteZoDescriptor();
            saved.fromXml(ClusterSettings.GetSingleUserSetting(domain, name, "service_storage"));
            // The saved descriptor points at the folder's path.
            Assert.Equal(dir, saved.AccessPoint);
            // Listing through the descriptor shows the existing subfolder, so the folder was
            // attached as it is.
            Assert.Equal(new[] { "inside" }, Names(saved.toXml()));
        }
    }
}
