using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Web.Administration;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// 015's SetupAspNet.Setup run from a fresh install folder (briraTo.dll is loaded from there, as Setup
    /// resolves every path from its own folder), against the stand-in for IIS's configuration API whose file
    /// APPHOST_CONFIG names, seeded with IIS's "Default Web Site" on port 80. What it made is read back
    /// from that file, the install folder, and its log (%TEMP%\log).
    /// </summary>
    public class SetupTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "setup" + Guid.NewGuid().ToString("N"));
        readonly string[] saved = { "APPHOST_CONFIG", "TEMP", "WINDIR" };
        readonly string[] savedValues;

        public SetupTests()
        {
            savedValues = saved.Select(Environment.GetEnvironmentVariable).ToArray();
            Directory.CreateDirectory(dir);
            foreach (string dll in new[] { "briraTo.dll", "Microsoft.Web.Administration.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(dir, dll));
            Write("root/web.config", "webdav");
            Write("root/web.config.nowebdav", "nowebdav");
            Write("namespace/Web.config", "http");
            Write("namespace/Web.config.SSL", "https");
            Environment.SetEnvironmentVariable("APPHOST_CONFIG", Path.Combine(dir, "applicationHost.config"));
            Environment.SetEnvironmentVariable("TEMP", dir);
            Environment.SetEnvironmentVariable("WINDIR", dir);
        }

        public void Dispose()
        {
            for (int i = 0; i < saved.Length; i++) Environment.SetEnvironmentVariable(saved[i], savedValues[i]);
            Directory.Delete(dir, true);
        }

        void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, path)));
            File.WriteAllText(Path.Combine(dir, path), text);
        }

        string Read(string path) => File.ReadAllText(Path.Combine(dir, path));

        /// <summary>Seeds the configuration (the port-80 site, its bindings, extra elements), runs Setup, returns its log.</summary>
        string Setup(string bindings = "", string extra = "")
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("APPHOST_CONFIG"),
                "<configuration><system.applicationHost><sites><site name=\"Default Web Site\" id=\"1\"><application path=\"/\">" +
                "<virtualDirectory path=\"/\" physicalPath=\"C:\\inetpub\\wwwroot\" /></application><bindings>" +
                "<binding protocol=\"http\" bindingInformation=\"*:80:\" />" + bindings + "</bindings></site></sites>" + extra);
            Assert.Equal(0, Assembly.LoadFile(Path.Combine(dir, "briraTo.dll")).GetType("briraTo.SetupAspNet").GetMethod("Setup").Invoke(null, null));
            return string.Concat(Directory.GetFiles(Path.Combine(dir, "log")).Select(File.ReadAllText));
        }

        // A3: the sites, the sixteen applications with their pools, the webui directory and the module
        // unlock, laid out as scripts/start.sh serves them; the WCF, monitor and makecert steps log the
        // paths they build and end in their error paths here (no Windows programs), leaving both
        // web.configs as they were.
        [Fact]
        public void SetupLaysOutTheAppsStartShServes()
        {
            string log = Setup(extra: "<applicationPools><add name=\"PORTAL\" managedPipelineMode=\"Classic\" managedRuntimeVersion=\"v2.0\" autoStart=\"false\">" +
                "<processModel identityType=\"NetworkService\" /></add></applicationPools></system.applicationHost>" +
                "<system.webServer><modules><add name=\"UrlRoutingModule-4.0\" lockItem=\"true\" /></modules></system.webServer></configuration>");
            using (var iis = new ServerManager())
            {
                Assert.Equal(new[] { "Default Web Site:*:80:", "local8080:*:8080:", "quota8081:*:8081:" },
                    iis.Sites.Select(s => s.Name + ":" + s.Bindings.Single().BindingInformation));
                Assert.All(iis.Sites, s => Assert.Equal(dir + "\\root", s.Applications["/"].VirtualDirectories[0].PhysicalPath));
                Assert.Equal(dir + "\\webui", iis.Sites["Default Web Site"].Applications["/"].VirtualDirectories.Single(v => v.Path == "/webui").PhysicalPath);
                Assert.Equal(16, iis.Sites.Sum(s => s.Applications.Count(a => a.Path != "/")));

                string apps = Regex.Match(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../scripts/start.sh")), "APPS=\"([^\"]*)\"").Groups[1].Value;
                foreach (string[] app in apps.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split(':')))
                {
                    Application a = iis.Sites.Single(s => s.Bindings.Single().EndPoint.Port == int.Parse(app[1])).Applications[app[2]];
                    Assert.Equal(dir + "\\" + app[0], a.VirtualDirectories[0].PhysicalPath);
                    Assert.Equal(app[0], a.ApplicationPoolName, true);
                }

                Assert.Equal(16, iis.ApplicationPools.Count());
                Assert.All(iis.ApplicationPools, p => Assert.Equal("Integrated v4.0 True ApplicationPoolIdentity 00:00:00",
                    $"{p.ManagedPipelineMode} {p.ManagedRuntimeVersion} {p.AutoStart} {p.ProcessModel.IdentityType} {p.ProcessModel.IdleTimeout}"));
                Assert.Equal(false, iis.GetApplicationHostConfiguration().GetSection("system.webServer/modules", "").GetCollection().Single().GetMetadata("lockItem"));
            }
            Assert.Contains($"Error: can't find {dir}\\Microsoft.Net\\Framework", log);
            Assert.Contains($"didn't find TorleTor.exe {dir}\\monitor\\TorleTor.exe", log);
            Assert.Contains($"makecert doesn't exist {dir}\\makecert.exe", log);
            Assert.DoesNotContain("https", File.ReadAllText(Environment.GetEnvironmentVariable("APPHOST_CONFIG")));
            Assert.Equal("webdav", Read("root/web.config"));
            Assert.Equal("http", Read("namespace/Web.config"));
        }

        // RegisterWCF picks the v4.0.* framework folder; a start that fails ends Setup there, so the
        // later steps (here the WebDAV switch) do not run.
        [Fact]
        public void FailedRegiisStartEndsSetup()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Microsoft.Net/Framework/v4.5"));
            Directory.CreateDirectory(Path.Combine(dir, "Microsoft.Net/Framework/v4.0.30319"));
            string log = Setup(extra: WebDav);
            Assert.Matches(@"Register ASP\.NET .*v4\.0\.30319\\aspnet_regiis\.exe", log);
            Assert.DoesNotContain("running register cloud mon", log);
            Assert.Equal("webdav", Read("root/web.config"));
        }

        const string WebDav = "</system.applicationHost><location path=\"Default Web Site\"><system.webServer><handlers>" +
            "<add name=\"WebDAV\" path=\"*\" verb=\"*\" modules=\"WebDAVModule\" /><add name=\"StaticFile\" path=\"*\" verb=\"*\" modules=\"StaticFileModule\" />" +
            "</handlers></system.webServer></location></configuration>";

        // The port-80 site's WebDAV handler switches root\web.config to web.config.nowebdav; with the
        // monitor in place, its install looks for InstallUtil.
        [Fact]
        public void WebDavSwitchesRootWebConfig()
        {
            Write("monitor/TorleTor.exe", "");
            Assert.Contains("didn't find installutilexe", Setup(extra: WebDav));
            Assert.Equal("nowebdav", Read("root/web.config"));
        }

        // A site that already has https skips makecert and binding, and the namespace gets its SSL web.config.
        [Fact]
        public void ExistingHttpsSwitchesNamespaceToSsl()
        {
            string log = Setup("<binding protocol=\"https\" bindingInformation=\"*:443:\" />", "</system.applicationHost></configuration>");
            Assert.Contains("already has SSL site", log);
            Assert.DoesNotContain("makecert", log);
            Assert.Equal("https", Read("namespace/Web.config"));
        }
    }
}
