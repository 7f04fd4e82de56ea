/*
 * Tests the file-server storage service through its HTTP endpoints, then checks the real folder on
 * disk through Local. It also tests the ticket-based upload and download URLs the service hands
 * out. Each test instance gets its own folder name, created in the constructor under the shared
 * Root. The descriptor from Store points the service at Root with that Folder, so a service path
 * like "A/Sub" is Root/folder/A/Sub on disk. Call sends the descriptor with each request and reads
 * the reply through the shared Parse helper; some checks go through WcfClientLibStorage with the
 * same descriptor. The E1 test builds tickets by hand with AccessTicket.Encrypt to show which ones
 * the /storage handlers refuse.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;
using static Enterprise.Tests.GladstorTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// C005: the file-server storage service (005) over HTTP at :8080/gladfilesvr/f.svc/, on a folder of
    /// this machine, and E1: the upload and download by ticket it hands out, served by the /storage app
    /// (008). Each test works in a folder of its own under the temp folder.
    /// </summary>
    public class FileServerTests
    {
        /// <summary>
        /// Ops are appended straight after it, so it must end in a slash.
        /// </summary>
        const string F = "http://localhost:8080/gladfilesvr/f.svc/";

        /// <summary>
        /// Shared by every test and not deleted here; isolation comes from the per-instance folder
        /// under it.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "gladfilesvr");

        /// <summary>
        /// "t" plus a GUID without dashes, new for each test because xUnit builds a new instance
        /// per test.
        /// </summary>
        readonly string folder = "t" + Guid.NewGuid().ToString("N");

        // A descriptor as the portal writes one (AccessPoint, UserName, sealed SecretKey), with a Folder.
        string Store => new VelteZoDescriptor { AccessPoint = Root, Folder = folder, UserName = "svc", SecretKey = AccessTicket.Encrypt("pw", 1), Endpoint = F }.toXml();

        /// <summary>
        /// Maps a service path to its file on disk, using the same Root and folder the descriptor
        /// carries.
        /// </summary>
        string Local(string path) => Path.Combine(Root, folder, path);

        /// <summary>A call with the descriptor; a JSON reply is read as XML of the same names.</summary>
        XElement Call(string method, string op, params string[] headers)
        {
            // Store is a property, so each call builds the descriptor anew.
            return Parse(Raw(method, F + op, Store, null, headers).body);
        }

        public FileServerTests()
        {
            // The service works relative to this folder, so it must exist before any call.
            Directory.CreateDirectory(Path.Combine(Root, folder));
        }

        [Fact]
        public void C005_Hello()
        {
            Assert.Contains("IVelteZo(File Server) @ 127.0.0.1", Raw("GET", F + "helloworld", null).body);
            Assert.Contains("Hello World2", Raw("GET", F + "helloworld2", null).body);
            Assert.Contains("You entered: a/b, True", Raw("GET", F + "echo/a/b?folder=true", null).body);
        }

        [Fact]
        public void C005_DirMkdirRmdir()
        {
            var lib = new WcfClientLibStorage(null, Store);
            // One MkDir of a two-level path also makes the intermediate folder A.
            Assert.True(lib.Storage_MkDir("A/Sub").Success);
            Assert.True(Directory.Exists(Local("A/Sub")));
            File.WriteAllText(Local("A/f.txt"), "four");

            // Folders first, then files with their size.
            DirResult dir = lib.Storage_Dir("A", null, 0, false);
            // Folders come before files whatever their names, and the file reports its size. At
            // the test folder's top, jsondir/ lists A first.
            Assert.Equal(new[] { "Sub", "f.txt" }, dir.Contents.Select(n => n.Key));
            Assert.Equal(new[] { true, false }, dir.Contents.Select(n => n.IsFolder));
            Assert.Equal(4, dir.Contents[1].Size);
            Assert.Equal("A", Field(Call("GET", "jsondir/"), "Key"));
            // Listing a folder that does not exist fails with FILE_NOT_EXIST instead of returning
            // an empty list.
            Assert.Equal(FAILED_REASON.FILE_NOT_EXIST.ToString(), lib.Storage_Dir("None", null, 0, false).Reason);

            // A folder with contents stays; an empty one goes; a missing one answers not found; the root is refused.
            Assert.Equal("false", Field(Call("DELETE", "dir/A"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "jsondir/A/Sub"), "Success"));
            Assert.False(Directory.Exists(Local("A/Sub")));
            Assert.Equal(FAILED_REASON.FILE_NOT_EXIST.ToString(), Field(Call("DELETE", "dir/A/Sub"), "Reason"));
            Assert.Equal(FAILED_REASON.FILE_PERMISION_DENIED.ToString(), Field(XElement.Parse(Raw("DELETE", F + "dir/", Store).body), "Reason"));
        }

        [Fact]
        public void C005_DeleteAndRename()
        {
            Directory.CreateDirectory(Local("D"));
            File.WriteAllText(Local("D/a.txt"), "a");
            File.WriteAllText(Local("D/b.txt"), "b");

            // A rename onto a name that exists fails and leaves both; then the file, then the folder.
            Assert.Equal("false", Field(Call("PUT", "rename/D/a.txt?name=b.txt"), "Success"));
            // The failed rename left a.txt in place with its content, so b.txt was not
            // overwritten.
            Assert.Equal("a", File.ReadAllText(Local("D/a.txt")));
            Assert.Equal("true", Field(Call("PUT", "rename/D/a.txt?name=c.txt"), "Success"));
            // jsonrename takes the new name from the x-glad-newname header rather than the query,
            // and moves folder D with both files to E.
            Assert.Equal("true", Field(Call("PUT", "jsonrename/D", "x-glad-newname", "E"), "Success"));
            // Sorted because Directory.GetFiles does not promise an order.
            Assert.Equal(new[] { "b.txt", "c.txt" }, Directory.GetFiles(Local("E")).Select(Path.GetFileName).OrderBy(n => n));

            Assert.Equal("true", Field(Call("DELETE", "file/E/b.txt"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "jsonfile/E/c.txt"), "Success"));
            Assert.Empty(Directory.GetFiles(Local("E")));
            // A second delete of the same file reports FILE_NOT_EXIST.
            Assert.Equal(FAILED_REASON.FILE_NOT_EXIST.ToString(), Field(Call("DELETE", "file/E/c.txt"), "Reason"));
        }

        [Fact]
        public void C005_UploadThenDownloadByTicket()
        {
            // 70000 random bytes from a fixed seed, so the content is the same on every run.
            byte[] bytes = new byte[70000];
            new Random(5).NextBytes(bytes);
            // Creating an upload session needs no existing file. It returns a filesvr.up URL with
            // the ticket in t, and the json session and file ops hand out the same kind of URL.
            UploadResult up = new WcfClientLibStorage(null, Store).Storage_CreateUploadSession("U/data.bin", null);
            Assert.StartsWith("http://localhost/storage/filesvr.up?t=", up.Url);
            foreach (string op in new[] { "jsonsession/U/data.bin", "file/U/data.bin" })
                Assert.Contains("/storage/filesvr.up?t=", Field(Call("PUT", op), "Url"));

            using (var http = new HttpClient())
            {
                // The ticket URL is used with no descriptor. The test never made folder U, yet the
                // PUT body lands at U/data.bin byte for byte.
                Assert.True(http.PutAsync(up.Url, new ByteArrayContent(bytes)).Result.IsSuccessStatusCode);
                Assert.Equal(bytes, File.ReadAllBytes(Local("U/data.bin")));

                // The download session for an existing file returns a filesvr.dn ticket URL. The
                // content type follows the extension: application/octet-stream for .bin and
                // text/html for .html.
                string url = Field(Call("GET", "session/U/data.bin"), "Url");
                Assert.StartsWith("http://localhost/storage/filesvr.dn?t=", url);
                HttpResponseMessage down = http.GetAsync(url).Result;
                Assert.Equal(bytes, down.Content.ReadAsByteArrayAsync().Result);
                Assert.Equal("application/octet-stream", down.Content.Headers.ContentType.MediaType);

                File.WriteAllText(Local("U/page.html"), "<p/>");
                Assert.Equal("text/html", http.GetAsync(Field(Call("GET", "jsonsession/U/page.html"), "Url")).Result.Content.Headers.ContentType.MediaType);
            }

            // A missing file has no download; old browsers are refused.
            Assert.Equal(FAILED_REASON.FILE_NOT_EXIST.ToString(), Field(Call("GET", "session/U/none.bin"), "Reason"));
            // The browser check reads the x-glad-useragent header.
            Assert.Equal(FAILED_REASON.BROWSER_NOTSUPPORTED.ToString(), Field(Call("GET", "session/U/data.bin", "x-glad-useragent", "html4browser"), "Reason"));
        }

        [Fact]
        public void C005_FileInfo()
        {
            // "info" is 4 bytes, hence the expected Size of "4".
            File.WriteAllText(Local("i.txt"), "info");
            XElement info = Call("GET", "fileinfo/i.txt");
            Assert.Equal("true", Field(info, "FileExist"));
            Assert.Equal("4", Field(info, "Size"));
            Assert.NotEmpty(Field(info, "ETag"));
            // A missing file answers FileExist false rather than a failure reason.
            Assert.Equal("false", Field(Call("GET", "fileinfo/none.txt"), "FileExist"));
        }

        [Fact]
        public void E1_StaleForgedOrMissingTicketRefused()
        {
            // A path in the test folder that is never written, so any accepted upload would show
            // up as the file existing.
            string path = Local("x.txt");
            // A ticket is path, account, password and a sortable timestamp joined by newlines,
            // then sealed. The stale one is stamped an hour back.
            string stale = AccessTicket.Encrypt(path + "\nsvc\npw\n" + DateTime.Now.AddHours(-1).ToString("s"), 1);
            string fresh = AccessTicket.Encrypt(path + "\nsvc\npw\n" + DateTime.Now.ToString("s"), 1);
            // Replaces the last two characters with "11" if they were "00", and with "00"
            // otherwise, so the result always differs from the fresh ticket.
            string forged = fresh.Substring(0, fresh.Length - 2) + (fresh.EndsWith("00") ? "11" : "00");
            foreach (string t in new[] { stale, forged, "00" })
            {
                // Every bad ticket, the short "00" included, makes the upload answer 500 and the
                // download 403.
                Assert.Equal(HttpStatusCode.InternalServerError, Raw("PUT", "http://localhost/storage/filesvr.up?t=" + t, null, "body").status);
                Assert.Equal(HttpStatusCode.Forbidden, Raw("GET", "http://localhost/storage/filesvr.dn?t=" + t, null).status);
            }
            Assert.False(File.Exists(path));
            // An upload with no t parameter at all answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, Raw("PUT", "http://localhost/storage/filesvr.up", null, "body").status);
            // The fresh ticket is accepted, so the download gets as far as the file and answers
            // 404 because x.txt was never written.
            Assert.Equal(HttpStatusCode.NotFound, Raw("GET", "http://localhost/storage/filesvr.dn?t=" + fresh, null).status);
        }

        [Fact]
        public void C005_SignupOwnFolder()
        {
            string email;
            UserMgmtLib user = UserMgmtTests.NewTenant(out email);
            // The folder, account and sealed password that the portal's AddLocalStorage puts in its descriptor.
            string sealedPw = AccessTicket.Encrypt("pw", 1);
            // BringOwnAccount with the test folder as AuthUrl, the account and the sealed
            // password. The descriptor that comes back carries them as AccessPoint and SecretKey
            // unchanged.
            var signup = new SignupInfo { BringOwnAccount = true, AuthUrl = Path.Combine(Root, folder), AccessKeyId = "svc", SecretKey = sealedPw };

            // For this service a forged system token fails with FILE_PERMISION_DENIED.
            Assert.Equal(FAILED_REASON.FILE_PERMISION_DENIED.ToString(), Field(Signup(F, signup,
                "x-glad-token", user.x_glad_token, "x-glad-systok", "forged"), "Reason"));

            XElement result = Signup(F, signup, "x-glad-token", user.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage"));
            Assert.Equal("true", Field(result, "Success"));
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(Field(result, "Context"));
            Assert.Equal(F, descriptor.Endpoint);
            Assert.Equal(Path.Combine(Root, folder), descriptor.AccessPoint);
            Assert.Equal(sealedPw, descriptor.SecretKey);
            // Listing through the returned descriptor shows the two folders signup made; it is
            // sorted before comparing.
            Assert.Equal(new[] { "Documents", "Pictures" },
                new WcfClientLibStorage(null, descriptor.toXml()).Storage_Dir("", null, 0, false).Contents.Select(n => n.Key).OrderBy(n => n));
        }
    }
}
