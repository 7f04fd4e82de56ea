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
    /// The Azure Blob storage service (010) over HTTP at :8080/gladazure/g.svc/ and its upload.up
    /// handler, against azurite, each test in its own folder of the container named by the descriptor.
    /// </summary>
    public class AzureStorageTests
    {
        const string G = "http://localhost:8080/gladazure/g.svc/";
        const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        string store = new VelteZoDescriptor { AccessKeyId = "devstoreaccount1", SecretKey = Key, Bucket = "gladazure", Folder = "t" + Guid.NewGuid().ToString("N"), Endpoint = G }.toXml();

        /// <summary>A call with the descriptor; a JSON reply is read as XML of the same names.</summary>
        XElement Call(string method, string op, params string[] headers)
        {
            return Parse(Raw(method, G + op, store, null, headers).body);
        }

        /// <summary>Asks for an upload session and PUTs the text to upload.up with the headers it names; returns the status.</summary>
        HttpStatusCode Upload(string op, string text, string storeHeader = null)
        {
            XElement session = Call("PUT", op);
            Assert.Equal("HTTP_UPLOAD_FILE", Field(session, "NextStep"));
            Assert.Equal("http://localhost:8080/gladazure/upload.up", Field(session, "Url"));
            return Raw(Field(session, "Method"), Field(session, "Url"), storeHeader ?? Para(session, "x-glad-storeconfig"), text,
                "x-glad-altpath", Para(session, "x-glad-altpath")).status;
        }

        string[] Names(string path, bool folderOnly = false) => new WcfClientLibStorage(null, store).Storage_Dir(path, null, 0, folderOnly).Contents.Select(n => n.Key).ToArray();

        [Fact]
        public void C010_Hello()
        {
            Assert.Contains("IVelteZo(azure stor) @ 127.0.0.1", Raw("GET", G + "helloworld", null).body);
            Assert.Contains("Hello World2", Raw("GET", G + "helloworld2", null).body);
            Assert.Contains("You entered: a/b, True", Raw("GET", G + "echo/a/b?folder=true", null).body);
        }

        [Fact]
        public void C010_DirMkdirRmdir()
        {
            var lib = new WcfClientLibStorage(null, store);
            Assert.True(lib.Storage_MkDir("A").Success);
            Assert.True(lib.Storage_MkDir("A/Sub").Success);
            Assert.Equal(FAILED_REASON.ALREADY_EXIST.ToString(), lib.Storage_MkDir("A").Reason);
            Assert.Equal(HttpStatusCode.OK, Upload("session/A/1.txt", "one"));
            Assert.Equal(new[] { "Sub", "1.txt" }, Names("A"));
            Assert.Equal(new[] { "Sub" }, Names("A", true));
            Assert.Equal("Sub", Field(Call("GET", "jsondir/A"), "Key"));

            // A folder with sub-folders stays; an empty one and one of files go.
            Assert.Equal(FAILED_REASON.FOLDER_STRUCTURE_NOT_SUPPORTED.ToString(), Field(Call("DELETE", "dir/A"), "Reason"));
            Assert.Equal("true", Field(Call("DELETE", "jsondir/A/Sub"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "dir/A"), "Success"));
            Assert.Empty(Names(""));
        }

        [Fact]
        public void C010_UploadThroughUploadUpAndDownload()
        {
            // Each upload entry point hands out upload.up; what it takes, the download session gives back.
            Assert.Equal(HttpStatusCode.OK, Upload("session/u.txt", "uploaded"));
            Assert.Equal(HttpStatusCode.OK, Upload("jsonsession/v.txt", "json"));
            Assert.Equal(HttpStatusCode.OK, Upload("file/w.txt", "file"));
            using (var http = new HttpClient())
            {
                Assert.Equal("uploaded", http.GetStringAsync(Field(Call("GET", "session/u.txt"), "Url")).Result);
                Assert.Equal("json", http.GetStringAsync(Field(Call("GET", "jsonsession/v.txt"), "Url")).Result);
            }

            // upload.up takes no descriptor it did not seal; html4 forms are not offered.
            Assert.Equal(HttpStatusCode.BadRequest, Upload("session/x.txt", "x", store));
            Assert.Equal("false", Field(Call("GET", "fileinfo/x.txt"), "FileExist"));
            Assert.Equal(FAILED_REASON.REQUEST_STEP_NOT_SUPPORTED.ToString(), Field(Call("PUT", "session/y.txt?u=html4browser"), "Reason"));
        }

        [Fact]
        public void C010_FileInfo()
        {
            Upload("session/i.txt", "info");
            XElement info = Call("GET", "fileinfo/i.txt");
            Assert.Equal("true", Field(info, "FileExist"));
            Assert.Equal("4", Field(info, "Size"));
            Assert.NotEmpty(Field(info, "ETag"));
            Assert.Equal("false", Field(Call("GET", "fileinfo/none.txt"), "FileExist"));
        }

        [Fact]
        public void C010_DeleteRenameMove()
        {
            var lib = new WcfClientLibStorage(null, store);
            Assert.True(lib.Storage_MkDir("F").Success);
            Upload("session/F/a.txt", "a");
            Upload("session/F/b.txt", "b");

            // A file is renamed, not onto a name that exists; a folder only while it holds no files.
            Assert.Equal(FAILED_REASON.ALREADY_EXIST.ToString(), Field(Call("PUT", "rename/F/a.txt?name=b.txt"), "Reason"));
            Assert.Equal("true", Field(Call("PUT", "rename/F/a.txt?name=c.txt"), "Success"));
            Assert.Equal(FAILED_REASON.TARGET_ALREADY_EXIST.ToString(), Field(Call("PUT", "jsonrename/F", "x-glad-newname", "G"), "Reason"));
            Assert.True(lib.Storage_MkDir("E").Success);
            Assert.Equal("true", Field(Call("PUT", "rename/E?name=H"), "Success"));
            Assert.Equal(new[] { "F", "H" }, Names(""));

            // Copy a file, move a folder's files, and say so in the plugin info.
            Assert.Equal("true", Field(Call("PUT", "movefile/F/c.txt", "x-glad-newname", "H/c.txt", "x-glad-copyonly", "true"), "Success"));
            Assert.Equal(new[] { "b.txt", "c.txt" }, Names("F"));
            Assert.Equal("true", Field(Call("PUT", "movefolderfiles/F", "x-glad-newname", "H"), "Success"));
            Assert.Empty(Names("F"));
            Assert.Equal(new[] { "b.txt", "c.txt" }, Names("H"));
            Assert.Equal("true", Field(Call("GET", "storageplugininfo"), "FileMove"));

            Assert.Equal("true", Field(Call("DELETE", "file/H/c.txt"), "Success"));
            Assert.Equal("true", Field(Call("DELETE", "jsonfile/H/b.txt"), "Success"));
            Assert.Empty(Names("H"));
        }

        [Fact]
        public void C010_SignupAndDefaultAccountFolder()
        {
            string email;
            UserMgmtLib user = UserMgmtTests.NewTenant(out email);
            // Without the system token, or with a forged one, nothing is made.
            foreach (string[] headers in new[] { new[] { "x-glad-token", user.x_glad_token }, new[] { "x-glad-token", user.x_glad_token, "x-glad-systok", "forged" } })
                Assert.Equal(FAILED_REASON.SYSTEMTOKEN_INVALID.ToString(), Field(Signup(G, new SignupInfo(), headers), "Reason"));

            XElement result = Signup(G, new SignupInfo(), "x-glad-token", user.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage"));
            Assert.Equal("true", Field(result, "Success"));
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(Field(result, "Context"));
            Assert.Equal(G, descriptor.Endpoint);
            Assert.Equal("*azure", descriptor.AccessKeyId);

            // The default account sees only its own folder, for listing, upload and file info alike.
            store = descriptor.toXml();
            Assert.Equal(new[] { "Documents", "Pictures" }, Names(""));
            Assert.Equal(HttpStatusCode.OK, Upload("session/Documents/d.txt", "default"));
            Assert.Equal(new[] { "d.txt" }, Names("Documents"));
            Assert.Equal("7", Field(Call("GET", "fileinfo/Documents/d.txt"), "Size"));
            store = new VelteZoDescriptor { AccessKeyId = "devstoreaccount1", SecretKey = Key, Bucket = "gladazure", Folder = descriptor.Folder + "/Documents", Endpoint = G }.toXml();
            Assert.Equal(new[] { "d.txt" }, Names(""));
        }
    }
}
