/*
 * Exercises the two S3-speaking storage services over HTTP, one derived class per service, each
 * supplying its app name, bucket and server-account sentinel. Each test instance gets its own
 * folder, and Store holds the descriptor XML the requests carry; changing Store redirects every
 * later call through Lib or Request. Call builds a request with Request, sends it, and uses Read
 * to pick one XML element of the answer and deserialize it. Upload opens an upload session with
 * Call, then PUTs the bytes itself to the URL the session returns, as a client would. The sign-up
 * test switches Store to null, so no descriptor headers are sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The storage services that speak S3, 002 (googlestor, Google.S3) and 014 (glads3clone, S3Clone.S3),
    /// over HTTP at :8080/&lt;app&gt;/g.svc/ against the host and the s3rver stand-in that scripts/start.sh
    /// bring up. The jobs both offer run once per service (one class each below); each test works in a
    /// folder of its own in the app's local bucket.
    /// </summary>
    public abstract class S3StorageServiceTests
    {
        /// <summary>
        /// Address of the S3 server the descriptors point at, also expected as the form-post action
        /// in the HTML4 test.
        /// </summary>
        protected const string S3 = "http://127.0.0.1:4568";
        protected static readonly byte[] Data = Encoding.UTF8.GetBytes("some file content");
        /// <summary>
        /// Set per instance; xUnit makes a new instance for each test, so each test works in a
        /// folder of its own.
        /// </summary>
        protected readonly string Folder = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Descriptor XML sent with every request; when null, Request adds no store headers.
        /// </summary>
        protected string Store;

        protected abstract string App { get; }
        protected abstract string Bucket { get; }
        protected string EndPoint { get { return "http://localhost:8080/" + App + "/g.svc/"; } }

        protected S3StorageServiceTests()
        {
            // Calls the derived class's Bucket, so it must not depend on fields set in the derived
            // constructor.
            Store = Descriptor(Bucket).toXml();
        }

        /// <summary>The stand-in's account, a bucket and the test's folder.</summary>
        protected VelteZoDescriptor Descriptor(string bucket)
        {
            // Every descriptor uses the same account, access point, folder and service endpoint;
            // only the bucket varies.
            return new VelteZoDescriptor { AccessKeyId = "S3RVER", SecretKey = "S3RVER", Bucket = bucket, Folder = Folder, AccessPoint = S3, Endpoint = EndPoint };
        }

        /// <summary>
        /// A new client on each access, so it always uses the current Store.
        /// </summary>
        protected WcfClientLibStorage Lib { get { return new WcfClientLibStorage(null, Store); } }

        protected List<string> List(string path)
        {
            DirResult dir = Lib.Storage_Dir(path, null, 0, false);
            Assert.True(dir.Success, dir.Reason);
            // Folders get a trailing "/" and entries are sorted, so listings can be compared with
            // fixed arrays.
            return dir.Contents.Select(n => n.Key + (n.IsFolder ? "/" : "")).OrderBy(k => k).ToList();
        }

        protected HttpWebRequest Request(string method, string url, params string[] headers)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.AllowAutoRedirect = false;
            if (Store != null)
            {
                // The descriptor goes in a header together with a system token, as
                // WcfClientLibStorage would send them.
                req.Headers["x-glad-storeconfig"] = Store;
                req.Headers["x-glad-systok"] = AccessTicket.GetSystemToken("WcfClientLibStorage");
            }
            // Extra headers come as pairs of name and value.
            for (int i = 0; i < headers.Length; i += 2) req.Headers[headers[i]] = headers[i + 1];
            // A PUT with no body still needs Content-Length 0 to be sent.
            if (method == "PUT") req.ContentLength = 0;
            return req;
        }

        /// <summary>Calls an operation of the service and reads the element tag of its XML answer.</summary>
        protected T Call<T>(string method, string op, string tag, params string[] headers)
        {
            return Read<T>(Request(method, EndPoint + op, headers), tag);
        }

        static T Read<T>(HttpWebRequest request, string tag)
        {
            using (WebResponse resp = request.GetResponse())
            using (XmlReader reader = XmlReader.Create(resp.GetResponseStream()))
            {
                // Skips ahead to the first element named tag; if there is none, the reader ends
                // and deserializing throws.
                while (reader.Read() && !(reader.NodeType == XmlNodeType.Element && reader.LocalName == tag)) { }
                // The serializer's root name and namespace are taken from the element found, so
                // any answer namespace works.
                return (T)new DataContractSerializer(typeof(T), tag, reader.NamespaceURI).ReadObject(reader);
            }
        }

        /// <summary>Uploads through the upload session: the client PUTs the bytes to its URL with its headers.</summary>
        protected void Upload(string path, byte[] data)
        {
            // Opens an upload session; the service answers with the URL, method and headers of the
            // direct upload.
            UploadResult session = Call<UploadResult>("PUT", "session/" + path, "UploadResult", "x-glad-contenttype", "text/plain");
            Assert.True(session.Success, session.Reason);
            var put = (HttpWebRequest)WebRequest.Create(session.Url);
            put.Method = session.Method;
            // Headers with empty values are skipped.
            foreach (NamedValue header in session.Meta.Where(h => h.Value != ""))
            {
                // Content-Type must be set through the property, since HttpWebRequest refuses it
                // in Headers.
                if (header.Name == "Content-Type") put.ContentType = header.Value;
                else put.Headers[header.Name] = header.Value;
            }
            using (Stream body = put.GetRequestStream()) body.Write(data, 0, data.Length);
            // Closing the response ends the upload; a failed PUT throws here.
            put.GetResponse().Close();
        }

        protected BasicFileInfo Info(string path)
        {
            // Answers come wrapped in GetBasicFileInfoResult.
            return Call<BasicFileInfo>("GET", "fileinfo/" + path, "GetBasicFileInfoResult");
        }

        [Fact]
        public void Hello()
        {
            using (var web = new WebClient())
            {
                // The hello page repeats its own URL, and echo returns the path and the folder
                // flag it was given.
                Assert.Contains("Hello World @" + EndPoint + "helloworld", web.DownloadString(EndPoint + "helloworld"));
                Assert.Contains("Hello World2", web.DownloadString(EndPoint + "helloworld2"));
                Assert.Contains("You entered: a/b, True", web.DownloadString(EndPoint + "echo/a/b?folder=true"));
            }
        }

        [Fact]
        public void MkDirAndRmDir()
        {
            Assert.True(Lib.Storage_MkDir("a").Success);
            Assert.True(Lib.Storage_MkDir("a/b").Success);
            // Making a folder that already exists fails.
            Assert.False(Lib.Storage_MkDir("a").Success);
            Assert.Equal(new[] { "b/" }, List("a"));
            // A folder with a subfolder stays; an empty one goes.
            Assert.False(Call<Result>("DELETE", "dir/a", "RmDirResult").Success);
            Assert.True(Call<Result>("DELETE", "dir/a/b", "RmDirResult").Success);
            Assert.True(Call<Result>("DELETE", "dir/a", "RmDirResult").Success);
            Assert.Empty(List(""));
        }

        [Fact]
        public void UploadAndListWithSize()
        {
            Upload("a.txt", Data);
            // Single also proves the upload left nothing else in the folder.
            FileNode node = Lib.Storage_Dir("", null, 0, false).Contents.Single();
            Assert.Equal("a.txt", node.Key);
            Assert.Equal(Data.Length, node.Size);
        }

        [Fact]
        public void FileInfo()
        {
            Upload("a.txt", Data);
            BasicFileInfo info = Info("a.txt");
            Assert.True(info.Success && info.FileExist, info.Reason);
            Assert.Equal(Data.Length, info.Size);
            // Both the ETag and the modification time must be filled in.
            Assert.False(string.IsNullOrEmpty(info.ETag) || string.IsNullOrEmpty(info.LastModified));
            info = Info("none.txt");
            // A missing file is a successful lookup with FileExist false.
            Assert.True(info.Success && !info.FileExist);
        }

        [Fact]
        public void DownloadUrls()
        {
            Upload("a.txt", Data);
            // A download session answers with a URL the client fetches directly.
            DownloadResult session = Call<DownloadResult>("GET", "session/a.txt", "DownloadResult");
            Assert.True(session.Success, session.Reason);
            using (var web = new WebClient())
            {
                Assert.Equal(Data, web.DownloadData(session.Url));
                // GET on file/ answers with an AlternateUrl header; since redirects are off, the
                // header is read rather than followed.
                using (WebResponse file = Request("GET", EndPoint + "file/a.txt").GetResponse())
                    Assert.Equal(Data, web.DownloadData(file.Headers["AlternateUrl"]));
            }
            // A plain HTML4 browser gets no download session.
            Assert.False(Call<DownloadResult>("GET", "session/a.txt", "DownloadResult", "x-glad-useragent", "html4browser").Success);
        }

        [Fact]
        public void RenameFileAndFolder()
        {
            Upload("a.txt", Data);
            Upload("c.txt", Data);
            Assert.True(Lib.Storage_MkDir("d").Success);
            Assert.True(Call<Result>("PUT", "rename/a.txt?name=b.txt", "RenameResult").Success);
            // The x-glad-newname header wins over the name in the query: the folder becomes "e",
            // not "x".
            Assert.True(Call<Result>("PUT", "rename/d?name=x", "RenameResult", "x-glad-newname", "e").Success);
            Assert.Equal(new[] { "b.txt", "c.txt", "e/" }, List(""));
            // The new name must be free.
            Assert.False(Call<Result>("PUT", "rename/c.txt?name=b.txt", "RenameResult").Success);
        }

        [Fact]
        public void DeleteFile()
        {
            Upload("a.txt", Data);
            Assert.True(Call<Result>("DELETE", "file/a.txt", "DeleteFileResult").Success);
            Assert.False(Info("a.txt").FileExist);
        }

        /// <summary>Google's "&lt;name&gt;_$folder$" marker objects list as folders, once beside a real folder of that name.</summary>
        [Fact]
        public void FolderMarkersListAsFolders()
        {
            Assert.True(Lib.Storage_MkDir("x").Success);
            // Empty marker objects; "x" lists once beside the real folder, and "y" lists as a
            // folder too.
            Upload("x_$folder$", new byte[0]);
            Upload("y_$folder$", new byte[0]);
            Assert.Equal(new[] { "x/", "y/" }, List(""));
        }

        VelteZoDescriptor Signup(string systemToken, string token, SignupInfo info)
        {
            XNamespace t = "http://tempuri.org/";
            // The body carries an empty DomainUser, the sign-up info as XML, and the
            // user-management endpoint.
            var body = new XElement(t + "SignupService", new XElement(t + "DomainUser"), new XElement(t + "Descriptor", info.toXml()),
                new XElement(t + "WcfEndPoint", UserMgmtTests.Rest));
            // Sign-up needs the system token as well as the user's token; Store must be null so no
            // descriptor headers go along.
            HttpWebRequest req = Request("POST", EndPoint + "signupservice", "x-glad-systok", systemToken, "x-glad-token", token);
            req.ContentType = "application/xml; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            Result result = Read<Result>(req, "SignupServiceResult");
            // A failed sign-up gives null, which the last assertion of the test relies on.
            if (!result.Success) return null;
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(result.Context);
            return descriptor;
        }

        /// <summary>
        /// Sign-up, with the system token: on the user's own account (Documents and Pictures in its folder)
        /// or on the server's (a new folder; the descriptor names the server's account by its sentinel).
        /// </summary>
        [Fact]
        public void SignupCreatesDocumentsAndPictures()
        {
            string email;
            string token = UserMgmtTests.NewTenant(out email).x_glad_token;
            string systemToken = AccessTicket.GetSystemToken("initstorage");
            // Cleared so the sign-up request carries no descriptor.
            Store = null;
            // The user's own account, using this test's bucket and folder.
            var own = new SignupInfo { BringOwnAccount = true, AccessKeyId = "S3RVER", SecretKey = "S3RVER", Bucket = Bucket, Folder = Folder, AuthUrl = S3 };
            VelteZoDescriptor descriptor = Signup(systemToken, token, own);
            Assert.Equal(EndPoint, descriptor.Endpoint);
            // The returned descriptor must serve the Documents and Pictures folders sign-up made.
            Store = descriptor.toXml();
            Assert.Equal(new[] { "Documents/", "Pictures/" }, List(""));

            Store = null;
            // Empty sign-up info asks for the server's account.
            descriptor = Signup(systemToken, token, new SignupInfo());
            Assert.Equal(ServerAccount, descriptor.AccessKeyId);
            Store = descriptor.toXml();
            Assert.Equal(new[] { "Documents/", "Pictures/" }, List(""));

            // A system token with its first two characters dropped must be refused.
            Assert.Null(Signup(AccessTicket.GetSystemToken("initstorage").Substring(2), token, own));
        }

        /// <summary>The sentinel a managed sign-up's descriptor names the server's account by.</summary>
        protected abstract string ServerAccount { get; }
    }

    public class GooglestorTests : S3StorageServiceTests
    {
        protected override string App { get { return "googlestor"; } }
        protected override string Bucket { get { return "googlestor"; } }
        /// <summary>
        /// The sentinel a managed sign-up here writes in AccessKeyId.
        /// </summary>
        protected override string ServerAccount { get { return "*gcs2"; } }

        [Fact]
        public void MoveAndCopy()
        {
            Upload("a.txt", Data);
            // With copy-only set, a.txt stays and c.txt is added; the next move then renames a.txt
            // to b.txt.
            Assert.True(Call<Result>("PUT", "movefile/a.txt", "MoveFileResult", "x-glad-newname", "c.txt", "x-glad-copyonly", "true").Success);
            Assert.True(Call<Result>("PUT", "movefile/a.txt", "MoveFileResult", "x-glad-newname", "b.txt").Success);
            Assert.Equal(new[] { "b.txt", "c.txt" }, List(""));
            // A folder's files, into another folder; a move needs its target.
            Upload("s/x.txt", Data);
            // The folder's files move into d, and s no longer lists.
            Assert.True(Call<Result>("PUT", "movefolderfiles/s", "MoveFolderFilesResult", "x-glad-newname", "d").Success);
            Assert.Equal(new[] { "x.txt" }, List("d"));
            Assert.Equal(new[] { "b.txt", "c.txt", "d/" }, List(""));
            // A move without the x-glad-newname header fails.
            Assert.False(Call<Result>("PUT", "movefile/b.txt", "MoveFileResult").Success);
            // The plugin info reports that this service can move files.
            Assert.True(Call<StoragePluginInfo>("GET", "storageplugininfo", "GetStoragePluginInfoResult").FileMove);
        }

        /// <summary>*gcs: the server's keys and its GCSBucket; *gcs2: the server's keys on the descriptor's bucket.</summary>
        [Fact]
        public void ServerAccountSentinels()
        {
            // With *gcs the bucket comes from the server's settings; the listings below expect it
            // to be googlestor.
            Store = new VelteZoDescriptor { AccessKeyId = "*gcs", Folder = Folder, Endpoint = EndPoint }.toXml();
            Assert.True(Lib.Storage_MkDir("one").Success);
            // With *gcs2 the server's keys are used on the bucket the descriptor names.
            Store = new VelteZoDescriptor { AccessKeyId = "*gcs2", Bucket = "googlestor2", Folder = Folder, Endpoint = EndPoint }.toXml();
            Assert.True(Lib.Storage_MkDir("two").Success);
            Store = Descriptor("googlestor").toXml();
            Assert.Equal(new[] { "one/" }, List(""));
            Store = Descriptor("googlestor2").toXml();
            Assert.Equal(new[] { "two/" }, List(""));
        }

        /// <summary>An HTML4 browser gets the fields of a form post to the bucket, signed by the policy.</summary>
        [Fact]
        public void Html4BrowserFormUpload()
        {
            // The u=html4browser query asks for a form post instead of a direct upload.
            UploadResult form = Call<UploadResult>("PUT", "session/a.txt?u=html4browser", "UploadResult");
            Assert.Equal("formupload", form.NextStep);
            Dictionary<string, string> fields = form.Para.ToDictionary(p => p.Name, p => p.Value);
            // The form posts to the bucket's URL on the S3 server, under the test's folder.
            Assert.Equal(S3 + "/googlestor", fields["action"]);
            Assert.Equal(Folder + "/a.txt", fields["key"]);
            // The policy field is Base64 JSON; it must pin the bucket, the key and a private ACL.
            string policy = Encoding.UTF8.GetString(Convert.FromBase64String(fields["policy"]));
            Assert.Contains("{\"bucket\":\"googlestor\"},{\"key\":\"" + Folder + "/a.txt\"},{\"acl\":\"private\"}", policy);
            // The signature must be the Base64 HMAC-SHA1 of the Base64 policy, keyed with the
            // account's secret.
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("S3RVER")))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(fields["policy"]))), fields["signature"]);

            // The browser posts the fields, then the file.
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            // Every field but action becomes a form part, and the file part comes last, as S3 form
            // posts require.
            byte[] head = Encoding.UTF8.GetBytes(string.Concat(form.Para.Where(p => p.Name != "action").Select(p =>
                "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Name + "\"\r\n\r\n" + p.Value + "\r\n"))
                + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"a.txt\"\r\n\r\n");
            body.Write(head, 0, head.Length);
            body.Write(Data, 0, Data.Length);
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            HttpWebRequest post = Request("POST", fields["action"]);
            post.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream s = post.GetRequestStream()) body.WriteTo(s);
            using (var resp = (HttpWebResponse)post.GetResponse())
                Assert.StartsWith(S3UploadPolicy.success_redirect + "?bucket=googlestor&key=", resp.Headers["Location"]);
            // The service then sees the uploaded file at its full size.
            Assert.Equal(Data.Length, Info("a.txt").Size);
        }
    }

    public class GladS3CloneTests : S3StorageServiceTests
    {
        protected override string App { get { return "glads3clone"; } }
        protected override string Bucket { get { return "glads3clone"; } }
        /// <summary>
        /// Sign-up here names the server's account by "*".
        /// </summary>
        protected override string ServerAccount { get { return "*"; } }

        /// <summary>This service has no form post for HTML4 browsers.</summary>
        [Fact]
        public void Html4BrowserUploadRefused()
        {
            UploadResult form = Call<UploadResult>("PUT", "session/a.txt?u=html4browser", "UploadResult");
            Assert.False(form.Success);
            // The refusal carries its own reason code.
            Assert.Equal(FAILED_REASON.HTML4_SESSION_NOT_SUPPORTED.ToString(), form.Reason);
        }
    }
}
