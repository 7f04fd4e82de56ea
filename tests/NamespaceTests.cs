/*
 * Drives the namespace service over HTTP in several ways: XML-wrapped POSTs for login, tickets,
 * storage entries and quota, a storage client for directory and file operations, and form, PUT and
 * proxied uploads. Each test first builds a fresh tenant with NewHomeUser, which creates the
 * tenant, signs up home storage at the gladstor endpoint, stores the returned descriptor as the
 * user's home-storage metadata, and only then logs in for a namespace token. Replies are read with
 * Field, which matches elements by local name only, so the reply's XML namespace is never checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The namespace service (019) over HTTP at /namespace/n.svc/ (and :8080/localstor/n.svc/): users
    /// made through :8080/rest/, each with the gladstor home storage its sign-up gives.
    /// </summary>
    public class NamespaceTests
    {
        internal const string NS = "http://localhost/namespace/n.svc/";
        const string G = "http://localhost:8080/gladstor/g.svc/";
        /// <summary>
        /// XML namespace given to every request wrapper and to each of its field elements.
        /// </summary>
        static readonly XNamespace T = "http://tempuri.org/";

        /// <summary>A wrapped POST to the namespace; returns the reply.</summary>
        internal static XElement Post(string op, string wrapper, string token, params string[] fields)
        {
            var body = new XElement(T + wrapper);
            // fields are name/value pairs, so ("username", e, "password", p) gives two child
            // elements; the array must have an even length, or fields[i + 1] runs past its end.
            for (int i = 0; i < fields.Length; i += 2) body.Add(new XElement(T + fields[i], fields[i + 1]));
            var req = (HttpWebRequest)WebRequest.Create(NS + op);
            req.Method = "POST";
            req.ContentType = "application/xml; charset=utf-8";
            // A null token sends no header, as login and the ticket calls do.
            if (token != null) req.Headers["x-glad-token"] = token;
            byte[] b = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            // GetResponse throws on an error status, so a failed call ends the test here rather
            // than in Field.
            using (var resp = req.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream()))
                return XElement.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// Searches descendants, not x itself, and takes the first match; First throws when no
        /// element has that name.
        /// </summary>
        internal static string Field(XElement x, string name) => x.Descendants().First(e => e.Name.LocalName == name).Value;

        /// <summary>
        /// The reply's Cookie field is the token that the other calls pass as x-glad-token.
        /// </summary>
        internal static string Login(string email, string password) => Field(Post("xmllogin", "XMLLogin", null, "username", email, "password", password), "Cookie");

        /// <summary>A new tenant whose home storage is signed up at gladstor, as the portal's registration does; its namespace token.</summary>
        internal static string NewHomeUser(out UserMgmtLib admin, out string email)
        {
            admin = UserMgmtTests.NewTenant(out email);
            // The signup is authorised by both the tenant's token and a system token for
            // "initstorage"; the Context field of its reply is the storage descriptor.
            string descriptor = Field(GladstorTests.Signup(G, new SignupInfo(), "x-glad-token", admin.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage")), "Context");
            // Stored under HomeStorageServiceString in "service_storage"; the login that follows
            // runs only after this has succeeded.
            Assert.True(admin.User_PutMeta(null, Common.HomeStorageServiceString, descriptor, "service_storage").Success);
            return Login(email, "pw1");
        }

        internal static WcfClientLibStorage Client(string token) => new WcfClientLibStorage { UserEndPoint = NS, x_glad_token = token };

        /// <summary>Uploads through 019's upload.up form handler (cookie y-glad-token, field key).</summary>
        internal static HttpResponseMessage FormUpload(string token, string key, string text)
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(key), "key");
            // The file part carries only the last path segment, so "Work/a.txt" is sent as
            // "a.txt"; the key field holds the full path.
            form.Add(new StringContent(text), "file", Path.GetFileName(key));
            var msg = new HttpRequestMessage(HttpMethod.Post, "http://localhost/namespace/upload.up") { Content = form };
            // UseCookies is off so that this hand-set Cookie header is sent as written, and
            // redirects are not followed so that callers can check the 302.
            msg.Headers.Add("Cookie", "y-glad-token=" + token);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }))
                return http.SendAsync(msg).Result;
        }

        /// <summary>
        /// The reply's Reason becomes the failure message.
        /// </summary>
        internal static void Ok(Result r) => Assert.True(r.Success, r.Reason);

        /// <summary>
        /// Opens a download session and then fetches its URL with a plain client that sends no
        /// token header.
        /// </summary>
        internal static string Download(WcfClientLibStorage ns, string path)
        {
            DownloadResult dr = ns.Storage_CreateDownloadSession(path);
            Assert.True(dr.Success, dr.Reason);
            using (var http = new HttpClient()) return http.GetStringAsync(dr.Url).Result;
        }

        [Fact]
        public void D_HelloOnBothApps()
        {
            Assert.Contains("INameSpace", new WebClient().DownloadString("http://localhost:8080/localstor/n.svc/helloworld"));
            Assert.Contains("INameSpace", new WebClient().DownloadString(NS + "helloworld"));
        }

        [Fact]
        public void D1_D2_D3_FilesAndQuotaInHomeStorage()
        {
            UserMgmtLib admin;
            string email;
            WcfClientLibStorage ns = Client(NewHomeUser(out admin, out email));

            // A freshly signed-up home storage lists exactly these two folders, in this order.
            Assert.Equal(new[] { "Documents", "Pictures" }, ns.Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));
            Ok(ns.Storage_MkDir("Work"));

            HttpResponseMessage up = FormUpload(ns.x_glad_token, "Work/a.txt", "hello namespace");
            Assert.True(HttpStatusCode.Found == up.StatusCode, up.ReasonPhrase);
            Assert.Equal("a.txt", ns.Storage_Dir("Work", null, 0, false).Contents.Single().Key);
            Assert.Equal("hello namespace", Download(ns, "Work/a.txt"));
            // 15 is the byte length of "hello namespace": 5 + 1 + 9.
            Assert.Equal(15, ns.Storage_GetBasicFileInfo("Work/a.txt").Size);

            // The uploader reports the new file; the quota follows.
            Ok(ns.ReportChange(true, "Work/a.txt", 0, 15));
            // The quota call sends only the token, with an empty GetStorageQuota wrapper; Used
            // equals the 15 bytes reported above.
            Assert.Equal(15, long.Parse(Field(Post("getstoragequota", "GetStorageQuota", ns.x_glad_token), "Used")));

            // The new name is given without a folder, yet the file stays in Work as Work/b.txt.
            Ok(ns.Storage_Rename("Work/a.txt", "b.txt"));
            // The file/ address serves the content directly when the token is given as a header.
            Assert.Equal("hello namespace", new WebClient { Headers = { ["x-glad-token"] = ns.x_glad_token } }.DownloadString(NS + "file/Work/b.txt"));
            Ok(ns.Storage_DeleteFile("Work/b.txt"));
            Assert.Empty(ns.Storage_Dir("Work", null, 0, false).Contents);
            // The file is deleted before the folder is removed.
            Ok(ns.Storage_RmDir("Work"));
        }

        [Fact]
        public void D3_LoginAndTokensRefused()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // A wrong password is answered with a Success field of "false", not with an HTTP
            // error, because Post would throw on an error status.
            Assert.Equal("false", Field(Post("xmllogin", "XMLLogin", null, "username", email, "password", "wrong"), "Success"));
            Assert.Equal(FAILED_REASON.TOKEN_NULL.ToString(), Client(null).Storage_Dir("", null, 0, false).Reason);
            // Replacing the token's first two characters keeps its length but makes it unusable.
            Assert.Equal(FAILED_REASON.INVALID_TOKEN.ToString(), Client("00" + token.Substring(2)).Storage_MkDir("x").Reason);

            // A raw ticket turns back into a login token for the same user.
            string ticket = Field(Post("getrawticket", "GetRawTicket", token, "Uri", "Documents"), "Context");
            // Ticket info and the token exchange need no token; the ticket alone identifies the
            // user and the path.
            Assert.Equal("Documents", Field(Post("getticketinfo", "GetTicketInfo", null, "Ticket", ticket), "Context"));
            string again = Field(Post("getlogintokenfromticket", "GetLoginTokenFromTicket", null, "Ticket", ticket), "Cookie");
            Assert.True(Client(again).Storage_Dir("Documents", null, 0, false).Success);

            var wc = new WebClient { Headers = { ["x-glad-token"] = again, ["Content-Type"] = "application/xml; charset=utf-8" } };
            // The JSON endpoints still take an XML-wrapped body; the reply is checked as raw JSON
            // text.
            Assert.Contains("\"Success\":true", wc.UploadString(NS + "jsonlogout", new XElement(T + "JsonLogout").ToString()));
        }

        [Fact]
        public void D4_D5_StorageConfigAndUserQuery()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // The descriptor's XML is passed as the text of the Value element, which XElement
            // escapes, so it travels as a string.
            string gsd = new VelteZoDescriptor { Endpoint = G, AccessKeyId = "*", Folder = "byo" }.toXml();
            Assert.Equal("true", Field(Post("addstorage", "AddStorage", token, "Name", "mine", "Value", gsd), "Success"));
            // xmladdstorage, as UserMgmtLib posts it; a name already there is refused.
            Assert.Equal(FAILED_REASON.FAILED_STORAGENAMEEXISTS.ToString(), Field(Post("xmladdstorage", "XMLAddStorage", token, "Name", "mine", "Value", gsd), "Reason"));
            Assert.Equal("true", Field(Post("removestorage", "RemoveStorage", token, "Name", "mine"), "Success"));
            // Once the entry is removed, the same name can be added again.
            Assert.Equal("true", Field(Post("xmladdstorage", "XMLAddStorage", token, "Name", "mine", "Value", gsd), "Success"));

            // The user's Guid comes from a REST login with the same credentials.
            Guid me = admin.User_UserLogin(email, "pw1").User.UserGuid;
            var wc = new WebClient { Headers = { ["x-glad-token"] = token, ["Content-Type"] = "application/xml; charset=utf-8" } };
            Assert.Contains("\"FirstName\":\"Ada\"", wc.UploadString(NS + "jsonqueryuserinformation",
                new XElement(T + "JsonQueryUserInformation", new XElement(T + "UserGuid", me)).ToString()));
        }

        [Fact]
        public void D1_PathResolvesToHomeTeamFolderAndShare()
        {
            UserMgmtLib admin;
            string email;
            string adminToken = NewHomeUser(out admin, out email);
            string subEmail = UserMgmtTests.NewEmail("sub");
            // Context in the reply holds the new user's Guid.
            Result sub = admin.User_CreateUserEx("Bo", "Sub", subEmail, "pw2", false, true, null, null);
            Assert.True(sub.Success, sub.Reason);
            Guid subId = new Guid(sub.Context);
            WcfClientLibStorage subNs = Client(Login(subEmail, "pw2"));

            // The sub-user's home is its folder in the domain's storage.
            Assert.Equal(new[] { "Documents", "Pictures" }, subNs.Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));

            // A team folder over the admin's Documents, readable and writable by the sub-user.
            Guid team = new Guid(Field(Post("addshare", "AddShare", adminToken, "Name", "Team", "PathLocation", "Documents"), "Guid"));
            Assert.Equal("true", Field(Post("addshareacl", "AddShareACL", adminToken, "UserGuid", subId.ToString(), "ShareGuid", team.ToString(), "CanRead", "true", "CanWrite", "true"), "Success"));
            Assert.Contains("Team", subNs.Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));
            // Writing under Team lands in the admin's Documents folder, which the share covers, as
            // the next line reads back.
            Assert.Equal(HttpStatusCode.Found, FormUpload(subNs.x_glad_token, "Team/t.txt", "team file").StatusCode);
            Assert.Equal("team file", Download(Client(adminToken), "Documents/t.txt"));

            // A folder another tenant shares with the sub-user, read only.
            UserMgmtLib other;
            string otherEmail;
            string otherToken = NewHomeUser(out other, out otherEmail);
            Guid shared = new Guid(Field(Post("addshare", "AddShare", otherToken, "Name", "Outside", "PathLocation", "Pictures"), "Guid"));
            Assert.Equal("true", Field(Post("addshareacl", "AddShareACL", otherToken, "UserGuid", subId.ToString(), "ShareGuid", shared.ToString(), "CanRead", "true", "CanWrite", "false"), "Success"));
            // The folder is made after the share exists and still shows up through it.
            Assert.True(Client(otherToken).Storage_MkDir("Pictures/Trip").Success);
            Assert.Equal(new[] { "Trip" }, subNs.Storage_Dir("Outside", null, 0, false).Contents.Select(n => n.Key));
            // The read-only grant lets the sub-user list the folder but refuses a write with
            // ACCESS_DENIED_WRITE.
            Assert.Equal(FAILED_REASON.ACCESS_DENIED_WRITE.ToString(), subNs.Storage_MkDir("Outside/New").Reason);
        }

        [Fact]
        public void D13_DuplicateBigUploadRefused()
        {
            UserMgmtLib admin;
            string email;
            WcfClientLibStorage ns = Client(NewHomeUser(out admin, out email));
            // The declared size travels as a string: 2 * 1024 * 1024 = 2097152 bytes.
            ns.x_glad_size = (2 * 1024 * 1024).ToString();
            Ok(ns.Storage_CreateUploadSession("big.bin", null));
            // The same new file of 1 MB or more while the first is pending; a small one passes.
            Assert.Equal(FAILED_REASON.OPERATION_NOT_ALLOWED.ToString(), ns.Storage_CreateUploadSession("big.bin", null).Reason);
            ns.x_glad_size = "10";
            Ok(ns.Storage_CreateUploadSession("small.bin", null));
            // A second session for the same 10-byte file is accepted.
            Ok(ns.Storage_CreateUploadSession("small.bin", null));
        }

        [Fact]
        public void D13_ProxiedPutAndPostUploads()
        {
            UserMgmtLib admin;
            string email;
            WcfClientLibStorage ns = Client(NewHomeUser(out admin, out email));
            using (var http = new HttpClient())
            {
                // Without x-glad-token the proxied PUT gets 401.
                var put = new HttpRequestMessage(HttpMethod.Put, "http://localhost/namespace/proxiedputupload.up") { Content = new StringContent("put body") };
                put.Headers.Add("x-glad-altpath", "Documents/p.txt");
                Assert.Equal(HttpStatusCode.Unauthorized, http.SendAsync(put).Result.StatusCode);
                // A new message is built because an HttpRequestMessage cannot be sent twice.
                put = new HttpRequestMessage(HttpMethod.Put, put.RequestUri) { Content = new StringContent("put body") };
                put.Headers.Add("x-glad-altpath", "Documents/p.txt");
                put.Headers.Add("x-glad-token", ns.x_glad_token);
                Assert.Equal(HttpStatusCode.OK, http.SendAsync(put).Result.StatusCode);
                Assert.Equal("put body", Download(ns, "Documents/p.txt"));

                var form = new MultipartFormDataContent();
                // The proxied POST takes its token and target path as form fields instead of
                // headers.
                form.Add(new StringContent(ns.x_glad_token), "x_glad_token");
                form.Add(new StringContent("Documents/q.txt"), "x_glad_altpath");
                form.Add(new StringContent("post body"), "file", "q.txt");
                HttpResponseMessage post = http.PostAsync("http://localhost/namespace/proxiedpostupload.up", form).Result;
                Assert.True(post.IsSuccessStatusCode, post.ReasonPhrase);
                Assert.Equal("post body", Download(ns, "Documents/q.txt"));
            }
        }

        /// <summary>A call with the token and the given headers, redirects not followed.</summary>
        static HttpResponseMessage Send(string method, string url, string token, params string[] headers)
        {
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
            // A PUT gets an empty body.
            if (method == "PUT") msg.Content = new ByteArrayContent(new byte[0]);
            msg.Headers.Add("x-glad-token", token);
            // headers holds name/value pairs, as fields does in Post.
            for (int i = 0; i < headers.Length; i += 2) msg.Headers.Add(headers[i], headers[i + 1]);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                return http.SendAsync(msg).Result;
        }

        [Fact]
        public void D1_MovePluginInfoEchoPathAndRedirect()
        {
            UserMgmtLib admin;
            string email;
            WcfClientLibStorage ns = Client(NewHomeUser(out admin, out email));
            Assert.Equal(HttpStatusCode.Found, FormUpload(ns.x_glad_token, "Documents/m.txt", "move me").StatusCode);
            // x-glad-newname gives the full target path, so the file moves from Documents to
            // Pictures.
            Assert.Contains("\"Success\":true", Send("PUT", NS + "jsonmovefile/Documents/m.txt", ns.x_glad_token, "x-glad-newname", "Pictures/m.txt").Content.ReadAsStringAsync().Result);
            Assert.Empty(ns.Storage_Dir("Documents", null, 0, false).Contents);
            Assert.Equal("true", Field(XElement.Parse(Send("GET", NS + "storageplugininfo/Pictures", ns.x_glad_token).Content.ReadAsStringAsync().Result), "FileMove"));
            // Only the path is checked in the echo; the query string may or may not be repeated.
            Assert.Contains("/echopath/a/b", Send("GET", NS + "echopath/a/b?folder=x", null).Content.ReadAsStringAsync().Result);

            // The token in the address: a redirect to the file's URL.
            HttpResponseMessage redirect = Send("GET", NS + "redirectdownload/Pictures/m.txt?t=" + ns.x_glad_token, null);
            Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
            // The Location is fetched without a token.
            using (var http = new HttpClient()) Assert.Equal("move me", http.GetStringAsync(redirect.Headers.Location).Result);
        }
    }
}
