using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The Amazon S3 storage service (013) over HTTP at :8080/gladstor/g.svc/, against s3rver, each test
    /// in its own folder of the local bucket named by the descriptor in x-glad-storeconfig.
    /// </summary>
    public class GladstorTests
    {
        internal const string G = "http://localhost:8080/gladstor/g.svc/";

        readonly string store = new VelteZoDescriptor { AccessKeyId = "S3RVER", SecretKey = "S3RVER", Bucket = "gladstor", Folder = "t" + Guid.NewGuid().ToString("N"), Endpoint = G }.toXml();

        /// <summary>A raw call with the descriptor (and a system token, as WcfClientLibStorage sends) and the given headers; returns the status and body.</summary>
        internal static (HttpStatusCode status, string body, WebHeaderCollection headers) Raw(string method, string url, string storeConfig, string body = null, params string[] headers)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            if (storeConfig != null)
            {
                req.Headers["x-glad-storeconfig"] = storeConfig;
                req.Headers["x-glad-systok"] = AccessTicket.GetSystemToken("WcfClientLibStorage");
            }
            for (int i = 0; i < headers.Length; i += 2) req.Headers[headers[i]] = headers[i + 1];
            if (body != null || method == "PUT" || method == "POST")
            {
                if (body != null) req.ContentType = "application/xml; charset=utf-8";
                byte[] b = Encoding.UTF8.GetBytes(body ?? "");
                req.ContentLength = b.Length;
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var reader = new StreamReader(resp.GetResponseStream()))
                return (resp.StatusCode, reader.ReadToEnd(), resp.Headers);
        }

        /// <summary>A call with the descriptor; a JSON reply is read as XML of the same names.</summary>
        XElement Call(string method, string op, params string[] headers)
        {
            return Parse(Raw(method, G + op, store, null, headers).body);
        }

        /// <summary>A signupservice call to the storage app at EndPoint, Info as its descriptor, with the given headers; the reply.</summary>
        internal static XElement Signup(string EndPoint, SignupInfo Info, params string[] headers) =>
            XElement.Parse(Raw("POST", EndPoint + "signupservice", null, new XElement(XName.Get("SignupService", "http://tempuri.org/"),
                new XElement(XName.Get("Descriptor", "http://tempuri.org/"), Info.toXml()),
                new XElement(XName.Get("WcfEndPoint", "http://tempuri.org/"), UserMgmtTests.Rest)).ToString(), headers).body);

        /// <summary>A reply; a JSON one is read as XML of the same names.</summary>
        internal static XElement Parse(string body) => body.StartsWith("{") ? XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max)) : XElement.Parse(body);

        internal static string Field(XElement x, string name) => x.Descendants().First(e => e.Name.LocalName == name).Value;

        internal static string Para(XElement x, string name) =>
            x.Descendants().First(e => e.Elements().Any(c => c.Name.LocalName == "Name" && c.Value == name)).Elements().First(e => e.Name.LocalName == "Value").Value;

        /// <summary>Asks for an upload session and PUTs the bytes to the URL it hands back.</summary>
        string Upload(string path, string text)
        {
            XElement session = Call("PUT", "session/" + path);
            Assert.Equal("alternateurl", Field(session, "NextStep"));
            using (var http = new HttpClient())
                Assert.True(http.PutAsync(Para(session, "url"), new StringContent(text)).Result.IsSuccessStatusCode);
            return text;
        }

        [Fact]
        public void C013_Hello()
        {
            Assert.Contains("IVelteZo(gladstor) @ 127.0.0.1", Raw("GET", G + "helloworld", null).body);
            Assert.Contains("Hello World2", Raw("GET", G + "helloworld2", null).body);
            Assert.Contains("You entered: a/b, True", Raw("GET", G + "echo/a/b?folder=true", null).body);
        }

        [Fact]
        public void C013_DirMkdirRmdirWithPaging()
        {
            var lib = new WcfClientLibStorage(null, store);
            Assert.True(lib.Storage_MkDir("A").Success);
            Assert.True(lib.Storage_MkDir("A/Sub").Success);
            Assert.Equal(FAILED_REASON.dir_exist.ToString(), lib.Storage_MkDir("A").Reason);
            foreach (string name in new[] { "1.txt", "2.txt", "3.txt" }) Upload("A/" + name, name);

            // Pages of two keys: the marker of the first page gives the rest.
            DirResult page = lib.Storage_Dir("A", null, 2, false);
            Assert.True(page.IsTruncated);
            DirResult rest = lib.Storage_Dir("A", HttpUtility.UrlDecode(page.Marker), 2, false);
            Assert.False(rest.IsTruncated);
            Assert.Equal(new[] { "1.txt", "2.txt", "3.txt" }, page.Contents.Concat(rest.Contents).Where(n => !n.IsFolder).Select(n => n.Key));
            Assert.Equal(5, rest.Contents.Last().Size);
            Assert.Equal(new[] { "Sub" }, lib.Storage_Dir("A", null, 0, true).Contents.Select(n => n.Key));
            Assert.Equal("Sub", Field(Call("GET", "jsondir/A"), "Key"));

            // A folder with sub-folders stays; an empty one and one of files go.
            Assert.Equal(FAILED_REASON.unempty_folder.ToString(), Field(Call("DELETE", "dir/A"), "Reason"));
            Assert.Equal("true", Field(Call("DELETE", "jsondir/A/Sub"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "dir/A"), "Success"));
            Assert.Empty(lib.Storage_Dir("", null, 0, false).Contents);
        }

        /// <summary>
        /// The server's own account (a "*" marker) serves only a caller with a system token, as the
        /// namespace service is: without one, each storage service answers as for a missing descriptor.
        /// </summary>
        [Theory, InlineData("gladstor", "*", "bad_store_config"), InlineData("googlestor", "*gcs", "AuthNotAvailableFromClient"),
            InlineData("glads3clone", "*", "INVALID_CALL"), InlineData("gladopens", "*", "InvalidCredentials"),
            InlineData("gladhp", "*hpcloud", "MISSING_STORAGE_INFORMATION"), InlineData("gladazure", "*azure", "CREDENTIALS_MISSING"),
            InlineData("gladatmos2", "*atmos2", "INFO_MISSING"), InlineData("gladbrasavex", "*brasavex", "AccessKeyInvalid")]
        public void ServerAccountOnlyWithASystemToken(string app, string marker, string reason)
        {
            string shared = new VelteZoDescriptor { AccessKeyId = marker, Folder = "t" + Guid.NewGuid().ToString("N") }.toXml();
            XElement dir = Parse(Raw("GET", "http://localhost:8080/" + app + "/g.svc/dir/?f=false", null, null, "x-glad-storeconfig", shared).body);
            Assert.Equal("false", Field(dir, "Success"));
            Assert.Equal(reason, Field(dir, "Reason"));
        }

        [Fact]
        public void C013_UploadSessionsAndForm()
        {
            // Each upload entry point hands out a signed PUT URL for the path.
            Upload("a.txt", "hello");
            foreach (string op in new[] { "jsonsession/b.txt", "file/b.txt" })
                Assert.Contains("/gladstor/", Para(Call("PUT", op), "url"));

            // The default account with a checksum asks the quota service for a copy; without one it uploads as usual.
            string defaultStore = new VelteZoDescriptor { AccessKeyId = "*", Folder = "t" + Guid.NewGuid().ToString("N") }.toXml();
            XElement dedup = XElement.Parse(Raw("PUT", G + "session/c.txt", defaultStore, null, "x-glad-etag", "\"00\"", "x-glad-size", "5").body);
            Assert.Equal("alternateurl", Field(dedup, "NextStep"));

            // html4browser: the fields of an S3 form POST, which the store accepts.
            XElement form = Call("PUT", "session/form.txt?u=html4browser");
            Assert.Equal("formupload", Field(form, "NextStep"));
            Assert.Equal("http://127.0.0.1:4568/gladstor", Para(form, "action"));
            Assert.EndsWith("/form.txt", Para(form, "key"));
            var fields = new MultipartFormDataContent();
            foreach (string name in new[] { "key", "AWSAccessKeyId", "acl", "success_action_redirect", "policy", "signature" })
                fields.Add(new StringContent(Para(form, name)), name);
            fields.Add(new StringContent("form body"), "file", "form.txt");
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                Assert.Equal(HttpStatusCode.SeeOther, http.PostAsync(Para(form, "action"), fields).Result.StatusCode);
            Assert.Equal("9", Field(Call("GET", "fileinfo/form.txt"), "Size"));

            // Multipart: start, one part, complete, each signed by the service.
            XElement start = Call("PUT", "session/big.bin", "x-glad-uploadcap", "s3multipart");
            string uploadId = Field(XElement.Parse(S3(start, null)), "UploadId");
            XElement part = Call("PUT", "session/big.bin", "x-glad-uploadcap", "s3multipart", "x-glad-uploadpara", "1;x;" + uploadId);
            string etag = S3(part, "part one");
            XElement complete = Call("PUT", "session/big.bin", "x-glad-uploadcap", "s3partcomplete", "x-glad-uploadpara", uploadId);
            S3(complete, "<CompleteMultipartUpload><Part><PartNumber>1</PartNumber><ETag>" + etag + "</ETag></Part></CompleteMultipartUpload>");
            Assert.Equal("8", Field(Call("GET", "fileinfo/big.bin"), "Size"));
        }

        /// <summary>Sends a multipart step to the URL with the method and signed headers it came with; returns the body, or the part's ETag.</summary>
        static string S3(XElement step, string body)
        {
            var req = new HttpRequestMessage(new HttpMethod(Field(step, "Method")), Field(step, "Url"));
            req.Headers.TryAddWithoutValidation("Date", Para(step, "Date"));
            req.Headers.TryAddWithoutValidation("Authorization", Para(step, "Authorization"));
            if (body != null) req.Content = new StringContent(body);
            using (var http = new HttpClient())
            {
                HttpResponseMessage resp = http.SendAsync(req).Result;
                Assert.True(resp.IsSuccessStatusCode, resp.ReasonPhrase);
                return resp.Headers.ETag?.Tag ?? resp.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void C013_DownloadSessionAndDirectUrl()
        {
            string text = Upload("d.txt", "some bytes");
            using (var http = new HttpClient())
            {
                Assert.Equal(text, http.GetStringAsync(Field(Call("GET", "session/d.txt"), "Url")).Result);
                Assert.Equal(text, http.GetStringAsync(Field(Call("GET", "jsonsession/d.txt"), "Url")).Result);
                string direct = Raw("GET", G + "file/d.txt", store).headers["AlternateUrl"];
                Assert.Equal(text, http.GetStringAsync(direct).Result);
                // The path may come in the alternate path header, as every other operation takes it.
                direct = Raw("GET", G + "file/other.txt", store, null, "x-glad-altpath", "/d.txt").headers["AlternateUrl"];
                Assert.Equal(text, http.GetStringAsync(direct).Result);
            }
        }

        [Fact]
        public void C013_FileInfo()
        {
            Upload("i.txt", "info");
            XElement info = Call("GET", "fileinfo/i.txt");
            Assert.Equal("true", Field(info, "FileExist"));
            Assert.Equal("4", Field(info, "Size"));
            Assert.NotEmpty(Field(info, "ETag"));
            Assert.Equal("false", Field(Call("GET", "fileinfo/none.txt"), "FileExist"));
        }

        [Fact]
        public void C013_DeleteRenameMove()
        {
            var lib = new WcfClientLibStorage(null, store);
            Assert.True(lib.Storage_MkDir("F").Success);
            Upload("F/a.txt", "a");
            Upload("F/b.txt", "b");

            // Rename a file, not onto a name that exists; then the folder.
            Assert.Equal("destination not available", Field(Call("PUT", "rename/F/a.txt?name=b.txt"), "Reason"));
            Assert.Equal("true", Field(Call("PUT", "rename/F/a.txt?name=c.txt"), "Success"));
            Assert.Equal("true", Field(Call("PUT", "jsonrename/F", "x-glad-newname", "G"), "Success"));
            Assert.Equal(new[] { "b.txt", "c.txt" }, lib.Storage_Dir("G", null, 0, false).Contents.Select(n => n.Key));

            // Copy a file, move a folder's files (the folder stays), and say so in the plugin info.
            Assert.True(lib.Storage_MkDir("H").Success);
            Assert.Equal("true", Field(Call("PUT", "movefile/G/c.txt", "x-glad-newname", "H/c.txt", "x-glad-copyonly", "true"), "Success"));
            Assert.Equal(new[] { "b.txt", "c.txt" }, lib.Storage_Dir("G", null, 0, false).Contents.Select(n => n.Key));
            Assert.Equal("true", Field(Call("PUT", "movefolderfiles/G", "x-glad-newname", "H"), "Success"));
            Assert.Equal(new[] { "b.txt", "c.txt" }, lib.Storage_Dir("H", null, 0, false).Contents.Select(n => n.Key));
            Assert.Equal(new[] { "G", "H" }, lib.Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));
            Assert.Equal("true", Field(Call("GET", "storageplugininfo"), "FileMove"));

            Assert.Equal("true", Field(Call("DELETE", "file/H/c.txt"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "jsonfile/H/b.txt"), "Success"));
            Assert.Empty(lib.Storage_Dir("H", null, 0, false).Contents);
        }

        [Fact]
        public void C013_Signup()
        {
            string email;
            UserMgmtLib user = UserMgmtTests.NewTenant(out email);
            // Without the system token, or with a forged one, nothing is made.
            foreach (string[] headers in new[] { new[] { "x-glad-token", user.x_glad_token }, new[] { "x-glad-token", user.x_glad_token, "x-glad-systok", "forged" } })
                Assert.Equal(FAILED_REASON.system_token_wrong.ToString(), Field(Signup(G, new SignupInfo(), headers), "Reason"));

            XElement result = Signup(G, new SignupInfo(), "x-glad-token", user.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage"));
            Assert.Equal("true", Field(result, "Success"));
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(Field(result, "Context"));
            Assert.Equal(G, descriptor.Endpoint);
            Assert.Equal("*2", descriptor.AccessKeyId);
            Assert.Equal(new[] { "Documents", "Pictures" },
                new WcfClientLibStorage(null, descriptor.toXml()).Storage_Dir("", null, 0, false).Contents.Select(n => n.Key));
        }
    }
}
