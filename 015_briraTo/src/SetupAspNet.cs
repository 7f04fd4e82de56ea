/*
 * Configures a local IIS installation for a set of web applications through ServerManager, with
 * Setup as the single entry point that runs every step in a fixed order. It creates or updates the
 * local8080 and quota8081 sites, points the port-80 site's root at the install folder, and adds
 * applications that each get an application pool of the same name. It then registers ASP.NET and
 * WCF, installs a monitor service, and swaps in alternate web.config files for WebDAV and SSL.
 * Relative paths are resolved against the executing assembly's folder through CheckAndExpand, and
 * all progress and child-process output is appended to a daily file by log. Most IIS helpers open
 * their own ServerManager and commit only when a value actually differs, so a second run on a
 * configured machine changes little.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

using Microsoft.Web.Administration;
using Microsoft.Win32; 
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace briraTo
{
    /// <summary>
    /// Has only static members and constants and keeps no state between calls, so each helper reads
    /// IIS configuration afresh through its own ServerManager.
    /// </summary>
    public class SetupAspNet
    {
        // internal declaration
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        /// <summary>
        /// Token access rights that Rebooting ORs together to open its own process token, both to
        /// read it and to change its privileges.
        /// </summary>
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        /// <summary>
        /// Privilege name that LookupPrivilegeValue turns into a LUID before it is enabled on the
        /// token.
        /// </summary>
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Flags for ExitWindowsEx; of this group, Rebooting passes only EWX_REBOOT, with no force
        /// flag.
        /// </summary>
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;

        /// <summary>
        /// Sequential layout with Pack = 1 gives Count, a 64-bit LUID and Attr in 16 bytes, the
        /// same layout as a native TOKEN_PRIVILEGES holding exactly one LUID_AND_ATTRIBUTES entry;
        /// Count must therefore stay 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Writes the handle of the opened token into phtok; acc holds the requested access rights.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int flg, int rea);


        /// <summary>
        /// Enables the shutdown privilege on the current process token and then asks Windows to
        /// restart; ExitWindowsEx needs that privilege to be active, so the steps must run in this
        /// order.
        /// </summary>
        private static void Rebooting()
        {
            try
            {

                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                // TOKEN_ADJUST_PRIVILEGES is required by AdjustTokenPrivileges below; htok stays
                // IntPtr.Zero if the open does not succeed.
                OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                // One entry, marked as enabled; the LUID is filled in by the lookup on the next
                // call.
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                // A null host name looks the privilege up on the local system.
                LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                // disall is false, so the entry in tp is applied instead of all privileges being
                // disabled; the zero length and null pointers mean the previous state is not
                // returned.
                AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                ExitWindowsEx(EWX_REBOOT, 0);
            }
            catch (Exception ex)
            {
                // Only managed exceptions reach here; the message asks the user to restart the
                // machine by hand.
                log(String.Format("Please reboot manually ... {0}", ex.Message));
            }
        }

        /// <summary>
        /// Selects the target site in AddApplication: DefaultWebSite becomes the site bound to http
        /// port 80 (or "Default Web Site"), Local8080 becomes "local8080" and Quota8081 becomes
        /// "quota8081", the names AddSiteWithPort builds from prefix plus port.
        /// </summary>
        public enum TallanorSite {DefaultWebSite , Local8080 , Quota8081};

        /// <summary>
        /// Runs the whole configuration in a fixed order inside one try, so the first exception is
        /// logged and every later step is skipped. It returns 0 whatever happens, which means
        /// callers cannot tell success from failure by the return value.
        /// </summary>
        public static int Setup()
        {

            
            try
            {
                // Writes a fixed build marker as the first log line of each run.
                log("build - 21416");

                

                // Must run before the AddApplication calls for Local8080 and Quota8081, because
                // those calls look their sites up by name.
                AddLocal8080Site(); //add quota and local site
                ChangeRootDirDefaultWebSite();


                // Arguments are pool name, URL path and physical folder under the install
                // directory; for example the fourth call serves folder UploadDownloadProxy at
                // /storage using pool UploadDownloadProxy.
                AddApplication(TallanorSite.DefaultWebSite, "portal", "portal", "portal");
                AddApplication(TallanorSite.DefaultWebSite, "management", "management", "management");
                AddApplication(TallanorSite.DefaultWebSite, "namespace", "namespace", "namespace");
                AddApplication(TallanorSite.DefaultWebSite, "UploadDownloadProxy", "storage", "UploadDownloadProxy");

                // Applications hosted on local8080; in each of these the same word serves as pool
                // name, path and folder.
                AddApplication(TallanorSite.Local8080, "gladatmos2", "gladatmos2", "gladatmos2");
                AddApplication(TallanorSite.Local8080, "gladazure", "gladazure", "gladazure");
                AddApplication(TallanorSite.Local8080, "gladhp", "gladhp", "gladhp");
                AddApplication(TallanorSite.Local8080, "gladfilesvr", "gladfilesvr", "gladfilesvr");
                AddApplication(TallanorSite.Local8080, "gladbrasavex", "gladbrasavex", "gladbrasavex");
                AddApplication(TallanorSite.Local8080, "gladopens", "gladopens", "gladopens");
                AddApplication(TallanorSite.Local8080, "glads3clone", "glads3clone", "glads3clone");
                AddApplication(TallanorSite.Local8080, "gladstor", "gladstor", "gladstor");
                AddApplication(TallanorSite.Local8080, "googlestor", "googlestor", "googlestor");
                AddApplication(TallanorSite.Local8080, "localstor", "localstor", "localstor");
                AddApplication(TallanorSite.Local8080, "rest", "rest", "rest");
                

                AddApplication(TallanorSite.Quota8081, "quota", "quota", "quota");

                // Maps /webui under the root application of the port-80 site to the install
                // folder's webui directory.
                AddVirtualDirectoryToRoot("webui", "webui");

                log("running unlock module");
                UnlockModules();
                log("running register WCF");
                RegisterWCF();
                log("running register cloud mon");
                RegisterCloudMonService();


                // Replaces root\web.config with a no-WebDAV variant when the port-80 site has the
                // WebDAV handler.
                CheckAndChangeWebDav();

                String commonName = "localhost";
                // True when any site already had an https binding or a new one was added; only
                // then is the SSL copy of the namespace Web.config put in place.
                if (CheckAndBindSSLSite(commonName))
                {
                    log("Now inside web.config for ssl processing");
                    // The SSL variant is copied over Web.config only when both files exist; if
                    // Web.config.SSL is missing, nothing is copied and nothing is logged.
                    FileInfo fi = new FileInfo(getCurrentDir() + "\\namespace\\Web.config");
                    if (fi.Exists)
                    {
                        string webconfig = fi.FullName;

                        FileInfo fissl = new FileInfo(getCurrentDir() + "\\namespace\\Web.config.SSL");
                        if (fissl.Exists)
                        {
                            // overwrite is true, so the existing Web.config is replaced in place.
                            fissl.CopyTo(webconfig, true);
                        }
                    }
                    else
                    {
                        log(String.Format("web.config not found {0}", fi.FullName));
                    }
                }
                else
                {
                    log("SSL is not ready, continue");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace and the name of the failed step are
                // not recorded.
                log(ex.Message);
            }
            return 0;
        }





        /// <summary>
        /// Chooses a host name for URLs by preferring a name that contains a dot. For example, with
        /// MachineName "SRV1" and a DNS name "srv1.example.org", the first has no dot, so the DNS
        /// name is returned. If neither contains a dot, the longer name wins and a tie goes to the
        /// DNS name; if both are empty, the result is "localhost".
        /// </summary>
        private static string GetDNSName()
        {
            string hostname = null;
            try
            {
                // MachineName is the NetBIOS name; any failure leaves hostname null.
                hostname = System.Environment.MachineName;
            }
            catch (Exception)
            {
            }

            string hostname2 = null;
            try
            {
                // Resolving "LocalHost" through DNS can return a name that includes the domain;
                // failures are swallowed and leave hostname2 null.
                hostname2 = System.Net.Dns.GetHostEntry("LocalHost").HostName;
            }
            catch (Exception)
            {
            }

            if (String.IsNullOrEmpty(hostname) && String.IsNullOrEmpty(hostname2))
                return "localhost";

            if (String.IsNullOrEmpty(hostname2))
                return hostname;

            if (String.IsNullOrEmpty(hostname))
                return hostname2;

            // Reached only when both names are non-empty; hostname is checked first, so it wins
            // when both contain a dot.
            if (hostname.Contains("."))
                return hostname;
            else if (hostname2.Contains("."))
                return hostname2;


            // Equal lengths fall through to hostname2.
            if (hostname.Length > hostname2.Length)
                return hostname;

            return hostname2;
        }

        /// <summary>
        /// Installs monitor\TorleTor.exe with the .NET 4 InstallUtil and logs and returns early if
        /// either executable is missing. Both output streams go to log line by line, and the call
        /// blocks until InstallUtil exits.
        /// </summary>
        private static void RegisterCloudMonService()
        {
            string exec = SetupAspNet.CheckAndExpand(@"monitor\TorleTor.exe");

            if (!File.Exists(exec))
            {
                log(String.Format("didn't find TorleTor.exe {0}", exec));
                return;
            }

            // Uses a fixed Framework (not Framework64) v4.0.30319 path instead of the folder
            // search that RegisterWCF does.
            string installutilexec = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\InstallUtil.exe";

            if (!File.Exists(installutilexec))
            {
                log("didn't find installutilexe");
                return;
            }

            System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo();
            // The arguments set next leave /LogFile empty, put the install state directory in the
            // folder from getTempDir, and quote both paths so that spaces survive.
            startinfo.FileName = installutilexec;

            //http://msdn.microsoft.com/en-us/library/zy71z7yx.aspx

            startinfo.Arguments = "/LogFile= /InstallStateDir=\"" + getTempDir() + "\" \"" + exec + "\"";

            // Redirecting the output streams requires UseShellExecute to be false; CreateNoWindow
            // keeps the console hidden.
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardError = true;
            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = false;

            System.Diagnostics.Process reg = new System.Diagnostics.Process();


            // Output and error lines share one handler, so both end up in the same log file
            // without a marker for which stream they came from.
            reg.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
            reg.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
            reg.StartInfo = startinfo;
            reg.Start();
            // Asynchronous reads can start only after Start; reading both pipes while waiting
            // keeps a full pipe from blocking the child. WaitForExit has no timeout.
            reg.BeginOutputReadLine();
            reg.BeginErrorReadLine();
            reg.WaitForExit();
        }

        /// <summary>
        /// Rewrites root\branding.config line by line: it moves the file to a .temp name, reads
        /// from the temp copy and writes the original name, and replaces each Brand_HomePath line
        /// with the full path of the first subfolder of portal\branding.
        /// </summary>
        private static void UpdateBrandingConfig()
        {
            string brandingtofile = SetupAspNet.CheckAndExpand(@"root\branding.config");
            string brandingconfigtemp = SetupAspNet.CheckAndExpand(@"root\branding.config.temp");

            //clean prevous temp file if it is there
            if (File.Exists(brandingconfigtemp))
            {
                // Clears attributes such as read-only so that Delete and Move do not fail on a
                // protected file.
                File.SetAttributes(brandingconfigtemp, FileAttributes.Normal);
                File.Delete(brandingconfigtemp);
            }

            File.SetAttributes(brandingtofile, FileAttributes.Normal);
            // After the move, the temp copy is the only source, and the original name is recreated
            // by the writer below.
            File.Move(brandingtofile, brandingconfigtemp);

            GetDNSName();


            using (StreamReader sr = new StreamReader(brandingconfigtemp))
            {
                using (StreamWriter sw = new StreamWriter(brandingtofile))
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // ind is the column of the first '<' (or -1 when there is none); writing
                        // that many spaces keeps the rewritten element at the original
                        // indentation.
                        int ind = line.IndexOf("<");
                        // A plain substring test: any line containing "add", "key" and
                        // "Brand_HomePath" is replaced, whatever else it holds.
                        if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("Brand_HomePath")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            // A relative DirectoryInfo path resolves against the process's current
                            // directory, not through CheckAndExpand; GetDirectories throws if the
                            // folder does not exist.
                            DirectoryInfo brandingdir = new DirectoryInfo(@"portal\branding");

                            var brandingsubdirs = brandingdir.GetDirectories();

                            // With no subfolders, the original line is kept unchanged.
                            if (brandingsubdirs.Count() > 0)
                            {
                                sw.WriteLine("<add key=\"Brand_HomePath\" value=\"{0}\" />",
                                    brandingsubdirs[0].FullName);
                            }
                            else
                            {
                                sw.WriteLine(line);
                            }
                        }
                        else
                            sw.WriteLine(line);
                    }
                }
            }

            // Runs after both using blocks have closed the streams, so the temp file is no longer
            // open when it is deleted.
            if (File.Exists(brandingconfigtemp))
            {
                File.SetAttributes(brandingconfigtemp, FileAttributes.Normal);
                File.Delete(brandingconfigtemp);
            }

        }

        private static void UpdateWebConfig()
        {
            string webtofile = SetupAspNet.CheckAndExpand(@"root\web.config");
            string webconfigtemp = SetupAspNet.CheckAndExpand(@"root\web.config.temp");

            //clean prevous temp file if it is there
            if (File.Exists(webconfigtemp))
            {
                File.SetAttributes(webconfigtemp, FileAttributes.Normal);
                File.Delete(webconfigtemp);
            }

            File.SetAttributes(webtofile, FileAttributes.Normal);
            File.Move(webtofile, webconfigtemp);

            string dnsname = GetDNSName();

            using (StreamReader sr = new StreamReader(webconfigtemp))
            {
                using (StreamWriter sw = new StreamWriter(webtofile))
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The branches are tested in order and only the first match rewrites a
                        // line; each rewrite writes a fresh element, so any other attributes or
                        // text on that line are dropped.
                        int ind = line.IndexOf("<");
                        // The trimmed line must equal the bare tag exactly; once rewritten with
                        // the file attribute it no longer matches, so a second run leaves it
                        // unchanged.
                        if (line.Trim() == "<appSettings>")
                        {
                            for (int y = 0; y < ind; y++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<appSettings file=\"branding.config\">");
                        }
                        else if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("NamespaceServer")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<add key=\"NamespaceServer\" value=\"http://{0}/namespace/n.svc/\" />",dnsname);
                        }
                        else if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("PortalServer")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<add key=\"PortalServer\" value=\"http://{0}/portal/\" />",
                                dnsname);
                        }
                        else if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("FileProxyEndPoint")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            // The file proxy points at port 8080, the local8080 site that Setup
                            // creates.
                            sw.WriteLine("<add key=\"FileProxyEndPoint\" value=\"http://{0}:8080/localstor/\" />"
                                , dnsname);
                        }
                        else if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("SvrAddr")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<add key=\"SvrAddr\" value=\"{0}\" />",
                                dnsname);
                        }
                        else if ((line.Contains("add")) && (line.Contains("key")) && (line.Contains("RelayServer")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<add key=\"RelayServer\" value=\"{0}:8888\" />",
                                dnsname);
                        }
                        else
                            sw.WriteLine(line);
                    }
                }
            }

            // The temp copy is deleted only after the rewritten file is complete and both streams
            // are closed.
            if (File.Exists(webconfigtemp))
            {
                File.SetAttributes(webconfigtemp, FileAttributes.Normal);
                File.Delete(webconfigtemp);
            }
        }

        /// <summary>
        /// Replaces a &lt;portalserver/&gt; or &lt;portalserver /&gt; placeholder in root\index.htm
        /// with a link to the portal login page on the host from GetDNSName; the test runs on a
        /// lower-cased copy, so any letter case matches, but only those two spellings.
        /// </summary>
        private static void UpdateIndexPage()
        {
            string indextfile = SetupAspNet.CheckAndExpand(@"root\index.htm");
            string indextemp = SetupAspNet.CheckAndExpand(@"root\index.htm.temp");

            //clean prevous temp file if it is there
            if (File.Exists(indextemp))
            {
                File.SetAttributes(indextemp, FileAttributes.Normal);
                File.Delete(indextemp);
            }

            File.SetAttributes(indextfile, FileAttributes.Normal);
            File.Move(indextfile, indextemp);

            string dnsname = GetDNSName();

            using (StreamReader sr = new StreamReader(indextemp))
            {
                using (StreamWriter sw = new StreamWriter(indextfile))
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        int ind = line.IndexOf("<");
                        string lineLow = line.ToLower();

                        if ((lineLow.Contains("<portalserver/>")) || (lineLow.Contains("<portalserver />")))
                        {
                            for (int i = 0; i < ind; i++)
                            {
                                sw.Write(" ");
                            }
                            sw.WriteLine("<a href='http://{0}/portal/loginpage.aspx'>Click Here to Enter Portal</a>", dnsname);
                        }
                        else
                            sw.WriteLine(line);
                    }
                }
            }

            if (File.Exists(indextemp))
            {
                File.SetAttributes(indextemp, FileAttributes.Normal);
                File.Delete(indextemp);
            }
        }
         
        /// <summary>
        /// Returns the first non-empty expansion of TEMP, then TMP, then USERPROFILE, and otherwise
        /// C:\; log and the InstallUtil state directory both depend on it.
        /// </summary>
        private static string getTempDir()
        {

            string temp = System.Environment.ExpandEnvironmentVariables(@"%TEMP%");
            if (!String.IsNullOrEmpty(temp))
                return temp;

            temp = System.Environment.ExpandEnvironmentVariables(@"%TMP%");
            if (!String.IsNullOrEmpty(temp))
                return temp;

            temp = System.Environment.ExpandEnvironmentVariables(@"%USERPROFILE%");
            if (!String.IsNullOrEmpty(temp))
                return temp;

            return @"C:\";

        }




        /// <summary>
        /// Finds the .NET 4 framework folder under %WINDIR%\Microsoft.Net\Framework, then runs
        /// aspnet_regiis -i -enable and afterwards ServiceModelReg -r from it, waiting for each to
        /// exit. With folders v2.0.50727 and v4.0.30319, the loop picks v4.0.30319 and stops.
        /// </summary>
        private static void RegisterWCF()
        {
            string dotnetrootdir = System.Environment.ExpandEnvironmentVariables(@"%WINDIR%\Microsoft.Net\Framework");

            DirectoryInfo dotnetroot = new DirectoryInfo(dotnetrootdir);
            if (dotnetroot.Exists == false)
            {
                log(String.Format("Error: can't find {0}", dotnetrootdir));
                return;
            }

            DirectoryInfo dotnetversiondir = null;

            foreach (DirectoryInfo dir in dotnetroot.GetDirectories())
            {
                // Any "v4." folder is remembered but the search goes on, so without a "v4.0."
                // folder the last one seen in enumeration order is used.
                if (dir.Name.StartsWith("v4."))
                    dotnetversiondir = dir;

                // A "v4.0." folder ends the search at once and takes priority over other v4
                // folders.
                if (dir.Name.StartsWith("v4.0."))
                {
                    dotnetversiondir = dir;
                    break;
                }
            }

            if (dotnetversiondir == null)
            {
                log("Error: can't find .net framework dir");
                return;
            }

            System.Diagnostics.Process reg = new System.Diagnostics.Process();
            {
                System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo();
                startinfo.FileName = dotnetversiondir.FullName + "\\aspnet_regiis.exe";
                log(String.Format("Register ASP.NET {0}",startinfo.FileName));

                // Runs in the framework folder so the tool can find files next to it.
                startinfo.WorkingDirectory = dotnetversiondir.FullName;
                startinfo.Arguments = "-i -enable";

                startinfo.RedirectStandardOutput = true;
                startinfo.RedirectStandardError = true;
                startinfo.CreateNoWindow = true;
                startinfo.UseShellExecute = false;

                reg.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
                reg.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
                reg.StartInfo = startinfo;
                reg.Start();
                reg.BeginOutputReadLine();
                reg.BeginErrorReadLine();
                // ServiceModelReg is started only after aspnet_regiis has exited, so the two
                // registrations never run at the same time.
                reg.WaitForExit();



                System.Diagnostics.Process servicemodelreg = new System.Diagnostics.Process();
                {
                    System.Diagnostics.ProcessStartInfo startinfo2 = new System.Diagnostics.ProcessStartInfo();

                    startinfo2.FileName = dotnetversiondir.FullName + "\\ServiceModelReg.exe";
                    log(String.Format("Register WCF {0}", startinfo2.FileName));

                    startinfo2.WorkingDirectory = dotnetversiondir.FullName;
                    startinfo2.Arguments = "-r";

                    startinfo2.RedirectStandardOutput = true;
                    startinfo2.RedirectStandardError = true;
                    startinfo2.CreateNoWindow = true;
                    startinfo2.UseShellExecute = false;

                    servicemodelreg.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
                    servicemodelreg.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(regiis_OutputDataReceived);
                    servicemodelreg.StartInfo = startinfo2;
                    servicemodelreg.Start();
                    servicemodelreg.BeginOutputReadLine();
                    servicemodelreg.BeginErrorReadLine();
                    servicemodelreg.WaitForExit();
                }
            }

        }

        /// <summary>
        /// Shared by every child process started here; e.Data is null at the end of a stream, and
        /// empty lines are skipped as well.
        /// </summary>
        private static void regiis_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                log(e.Data);
            }
        }

        /// <summary>
        /// Walks the group depth-first through all nested groups and sets OverrideModeDefault to
        /// "Allow" on each section named "modules". The changes exist only in the in-memory
        /// configuration until the owning ServerManager commits them.
        /// </summary>
        private static void unlockSectionGroup(SectionGroup group)
        {
            foreach (SectionGroup subGroup in group.SectionGroups)
            {
                log(String.Format("Traverse {0} in {1} ", subGroup.Name, group.Name));
                unlockSectionGroup(subGroup);
            }


            foreach (SectionDefinition section in group.Sections)
            {
                if (section.Name == "modules")
                {
                    string overrideMode = section.OverrideModeDefault;
                    if (overrideMode != "Allow")
                    {
                        log(String.Format("{0} set to allow", section.Name));
                        section.OverrideModeDefault = "Allow";
                    }
                }
            }
        }

        /// <summary>
        /// Starts the walk at the system.webServer group of applicationHost.config.
        /// </summary>
        private static void UnlockSection()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();

                unlockSectionGroup(config.RootSectionGroup.SectionGroups["system.webServer"]);
            }
        }

        /// <summary>
        /// Clears the lockItem flag on each entry of the server-level modules collection so lower
        /// configuration levels can change those entries. CommitChanges runs even when no entry was
        /// locked.
        /// </summary>
        private static void UnlockModules()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();
                // An empty location path selects the server level of applicationHost.config.
                ConfigurationSection modulesSection = config.GetSection("system.webServer/modules", "");

                foreach (ConfigurationElement module in modulesSection.GetCollection())
                {
                    {
                        // Null means the entry carries no lockItem metadata; otherwise the value
                        // is cast to bool.
                        object objValue = module.GetMetadata("lockItem");
                        if (objValue != null)
                        {
                            bool locked = (bool)objValue;

                            if (locked == true)
                            {
                                module.SetMetadata("lockItem", false);
                            }
                        }
                    }
                }
                serverManager.CommitChanges();
            }

        }

        /// <summary>
        /// The executing assembly's folder, which every relative path here is built from; it does
        /// not depend on the process's working directory.
        /// </summary>
        private static string getCurrentDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Writes each application pool's runtime, pipeline mode, identity, idle timeout in ticks
        /// and autostart flag to the log.
        /// </summary>
        private static void ListApplicationPool()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                foreach (ApplicationPool ap in serverManager.ApplicationPools)
                {
                    log("=================================================================");
                    log("name = " + ap.Name);
                    log("   ManagedRuntimeVersion = " + ap.ManagedRuntimeVersion);
                    log("   ManagedPipelineMode = " + ap.ManagedPipelineMode.ToString("f"));
                    
                    log("    Process.IdentityType = " + ap.ProcessModel.IdentityType.ToString("f"));
                    // Ticks of 0 mean the idle timeout is off, the value
                    // CheckAndCreateApplicationPool enforces.
                    log("    Timeout = " + ap.ProcessModel.IdleTimeout.Ticks);
                    log("      autostart = " + ap.AutoStart);

                }

            }

        }

        /// <summary>
        /// Logs pool name, enabled protocols and path for every application of the named site.
        /// </summary>
        private static void ListApplication(String WebSite)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = serverManager.Sites[WebSite];
                foreach (Application app in site.Applications)
                {
                    log("=====================================================================");
                    log("ApplicationPoolName = " + app.ApplicationPoolName);
                    log(" EnabledProtocols = " + app.EnabledProtocols);
                    log(" Path= " + app.Path);
                }
            }
        }

        /// <summary>
        /// Logs path and physical path of each virtual directory in the root application of the
        /// named site.
        /// </summary>
        private static void ListVirtualDirectory(String WebSite)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = serverManager.Sites[WebSite];
                Application app = site.Applications["/"];
                foreach (VirtualDirectory vd in app.VirtualDirectories)
                {
                    log("=====================================================================");
                    log("Path = " + vd.Path);
                    log(" Physical Path = " + vd.PhysicalPath);
                }
            }
        }

        /// <summary>
        /// Finds the pool by name or adds it, then forces integrated pipeline, autostart, runtime
        /// v4.0, ApplicationPoolIdentity and a zero idle timeout. dirty records whether anything
        /// changed, so an already correct pool causes no commit.
        /// </summary>
        private static void CheckAndCreateApplicationPool(string PoolName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
               
                bool dirty = false;

                ApplicationPool pool = null;
                foreach (ApplicationPool ap in serverManager.ApplicationPools)
                {
                    // The comparison ignores case, so an existing "Portal" pool is reused for
                    // "portal".
                    if (String.Compare(ap.Name, PoolName, true) == 0)
                    {
                        pool = ap;
                        break;
                    }
                }

                if (pool == null)
                {
                    pool = serverManager.ApplicationPools.Add(PoolName);
                    
                    dirty = true;
                }

                if (pool.ManagedPipelineMode != ManagedPipelineMode.Integrated)
                {
                    dirty = true;
                    pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                }

                if (pool.AutoStart != true)
                {
                    dirty = true;
                    pool.AutoStart = true;
                }

                if (pool.ManagedRuntimeVersion != "v4.0")
                {
                    dirty = true;
                    pool.ManagedRuntimeVersion = "v4.0";
                }

                if (pool.ProcessModel.IdentityType != ProcessModelIdentityType.ApplicationPoolIdentity)
                {
                    dirty = true;
                    pool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
                }

                // A zero TimeSpan disables idle shutdown of the worker process.
                if (pool.ProcessModel.IdleTimeout.Ticks != 0)
                {
                    dirty = true;
                    pool.ProcessModel.IdleTimeout = new TimeSpan(0);
                }

                if(dirty)
                    serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Adds or updates a virtual directory in the root application of "Default Web Site",
        /// falling back to the site with an http port 80 binding; it logs and returns if neither
        /// exists.
        /// </summary>
        private static void AddVirtualDirectoryToRoot(string vdir, string physicalPath)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = serverManager.Sites["Default Web Site"];
                if (site == null)
                {
                    string http80Site = FindHttp80Site();
                    site = serverManager.Sites[http80Site];
                }

                if (site == null)
                {
                    log("install error AddVirtualDirectoryToRoot: DefaultWebSite is null");
                    return;
                }

                //fix path
                physicalPath = CheckAndExpand(physicalPath);

                Application app = site.Applications["/"];
                // Adds a leading slash, so "webui" becomes "/webui", while "/webui" stays
                // unchanged.
                string vdirfixed = vdir;
                if (vdirfixed.StartsWith("/") == false)
                    vdirfixed = "/" + vdir;

                bool dirty = false;
                VirtualDirectory vdpath = null;
                foreach (VirtualDirectory vp in app.VirtualDirectories)
                {
                    // Exact, case-sensitive comparison of paths.
                    if (vp.Path == vdirfixed)
                    {
                        vdpath = vp;
                        break;
                    }

                }

                if (vdpath == null)
                {
                    { app.VirtualDirectories.Add(vdirfixed, physicalPath); dirty = true; }
                }
                else
                {
                    // A plain string comparison: any textual difference in the expanded path
                    // counts as a change and leads to a commit.
                    if(vdpath.PhysicalPath != physicalPath)
                    {
                        vdpath.PhysicalPath = physicalPath;
                        dirty = true;
                    }
                }

                if(dirty)
                    serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Treats a path containing both a backslash and a colon as absolute and returns it
        /// unchanged; anything else is joined to the install folder. "C:\tools\x.exe" is returned
        /// as it is, while "root\web.config" becomes the install folder plus "\root\web.config".
        /// </summary>
        public static String CheckAndExpand(String relativePath)
        {
            if (relativePath.Contains(@"\") && relativePath.Contains(":"))
                return relativePath;

            string currentDir = getCurrentDir();
            return currentDir + @"\" + relativePath;
        }

        
        /// <summary>
        /// Ensures the pool first, resolves the site name from the enum, then finds the application
        /// by path or adds it, corrects its physical path and pool, and commits once if anything
        /// changed. The pool is committed through its own ServerManager before this one opens, so
        /// the lookup below already sees it.
        /// </summary>
        private static void AddApplication(TallanorSite site, string PoolName,string vdir, string physicalPath)
        {
            CheckAndCreateApplicationPool(PoolName);

            //fix path
            physicalPath = CheckAndExpand(physicalPath);

            String siteName = null;
            // The port-80 site overrides the fixed name, which is used only when no site has an
            // http binding on port 80.
            if (site == TallanorSite.DefaultWebSite)
            {
                siteName = "Default Web Site"; //site 0
                string http80site = FindHttp80Site();
                if (http80site != null)
                {
                    siteName = http80site;
                }
            }
            if (site == TallanorSite.Local8080)
                siteName = "local8080";

            if (site == TallanorSite.Quota8081)
                siteName = "quota8081";

            using (ServerManager serverManager = new ServerManager())
            {
                Site defaultSite = serverManager.Sites[siteName];

                string vdirfixed = vdir;
                if (vdirfixed.StartsWith("/") == false)
                    vdirfixed = "/" + vdir;


                bool dirty = false;
                Application subapp = null;
                foreach (Application thisapp in defaultSite.Applications)
                {
                    if (thisapp.Path == vdirfixed)
                    {
                        subapp = thisapp;
                        break;
                    }

                }
                if (subapp == null)
                {
                    subapp = defaultSite.Applications.Add(vdirfixed, physicalPath);
                    dirty = true;
                }
                else
                {
                    // Reads the application's first virtual directory, which holds its own
                    // physical path.
                    if(subapp.VirtualDirectories[0].PhysicalPath != physicalPath)
                    {
                        subapp.VirtualDirectories[0].PhysicalPath = physicalPath;
                        dirty = true;
                    }
                }



                // Reassigns the pool on existing applications too, keeping each application on the
                // pool named in the call.
                if (subapp.ApplicationPoolName != PoolName)
                {
                    subapp.ApplicationPoolName = PoolName;
                    dirty = true;
                }

                if(dirty)
                    serverManager.CommitChanges();
            }
        }


        /// <summary>
        /// Creates "local8080" and "quota8081", both rooted at the install folder's root directory;
        /// the names come from prefix plus port, for example "local" + 8080.
        /// </summary>
        private static void AddLocal8080Site()
        {
            string root = getCurrentDir()+"\\root";
            int httpPort = 8080;
            int httpPort2 = httpPort+1;
            AddSiteWithPort(root, httpPort,"local");
            AddSiteWithPort(root, httpPort2, "quota");
        }

        /// <summary>
        /// Points the root application of "Default Web Site", or else the port-80 site, at the
        /// install folder's root directory and commits only when the path differs.
        /// </summary>
        private static void ChangeRootDirDefaultWebSite()
        {
            string root = getCurrentDir() + "\\root";
            
            using (ServerManager serverManager = new ServerManager())
            {
                Site defaultSite = serverManager.Sites["Default Web Site"];
                if (defaultSite == null)
                {
                    string http80Site = FindHttp80Site();
                    
                    if (http80Site != null)
                    {
                        defaultSite = serverManager.Sites[http80Site];
                    }
                }

                if (defaultSite == null)
                {
                    log("Install error ChangeRootDirDefaultWebSite: default web site null");
                    return;
                }

                Application rootApp = defaultSite.Applications["/"];
                if(rootApp != null)
                {
                    if(rootApp.VirtualDirectories[0].PhysicalPath!=root)
                    {
                        rootApp.VirtualDirectories[0].PhysicalPath=root;
                        serverManager.CommitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a site named prefix plus port with an http binding on that port and autostart
        /// turned on, or for an existing site resets its root path. It then logs that the site was
        /// skipped, even when the path was corrected.
        /// </summary>
        private static void AddSiteWithPort(string rootDir, int port,string SitePrefix)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                string newSiteName = SitePrefix + port;

                Site site = null;
                foreach (Site thisSite in serverManager.Sites)
                {
                    // A case-sensitive name comparison, unlike the pool lookup.
                    if (thisSite.Name == newSiteName)
                    {
                        site = thisSite;
                        break;
                    }
                }

                if (site == null)
                {
                    Site newsite = serverManager.Sites.Add(newSiteName, rootDir, port);
                    newsite.ServerAutoStart = true;
                    serverManager.CommitChanges();
                }
                else
                {
                    //check root dir
                    Application rootApp = site.Applications["/"];
                    if (rootApp != null)
                    {
                        if (rootApp.VirtualDirectories[0].PhysicalPath != rootDir)
                        {
                            rootApp.VirtualDirectories[0].PhysicalPath = rootDir;
                            serverManager.CommitChanges();
                        }
                    }

                    log(String.Format("Site {0} already exist, skip ...", newSiteName));
                }

            }

        }

        /// <summary>
        /// Reads the effective handlers of the port-80 site (or "Default Web Site"). When a handler
        /// named WebDAV and a WebDAVModule modules value have both been seen, it copies
        /// root\web.config.nowebdav over root\web.config. The flags are never reset, so the copy
        /// repeats for every later entry, and because it overwrites, repeats change nothing. Every
        /// exception is swallowed without logging.
        /// </summary>
        private static void CheckAndChangeWebDav()
        {
            //First check if WEBDav exists
            try
            {
                string webSite = "Default Web Site";
                string http80Site = FindHttp80Site();
                if (String.IsNullOrEmpty(http80Site) == false)
                    webSite = http80Site;

                using (ServerManager serverManager = new ServerManager())
                {
                    Configuration config = serverManager.GetApplicationHostConfiguration();
                    // Passing the site name as the location path returns the handlers as they
                    // apply to that site.
                    ConfigurationSection handlersSection = config.GetSection("system.webServer/handlers", webSite);

                    ConfigurationElementCollection handlersCol = handlersSection.GetCollection();

                    bool findWEBDav = false;
                    bool findWEBDAVModule = false;

                    foreach (ConfigurationElement module in handlersCol)
                    {
                        foreach (ConfigurationAttribute attribute in module.Attributes)
                        {
                            // Both comparisons are exact and case-sensitive on the attribute value
                            // cast to string.
                            if ((attribute.Name == "name") && ((string)attribute.Value == "WebDAV"))
                            {
                                findWEBDav = true;
                            }
                            if ((attribute.Name == "modules") && ((string)attribute.Value == "WebDAVModule"))
                            {
                                findWEBDAVModule = true;
                            }
                        }

                        if (findWEBDav)
                        {
                            if (findWEBDAVModule)
                            {
                                //Need to apply a web.config
                                string webconfigoptions = SetupAspNet.CheckAndExpand("root\\web.config");
                                string webconfignotwebdav = SetupAspNet.CheckAndExpand("root\\web.config.nowebdav");

                                FileInfo fi = new FileInfo(webconfignotwebdav);
                                if (fi.Exists)
                                {
                                    fi.CopyTo(webconfigoptions, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true at once if any site already has an https binding. Otherwise it runs
        /// makecert to create a self-signed certificate with CN set to commonName in the local
        /// machine personal store, finds it, adds an https binding on port 443 to the port-80 site,
        /// and reports whether an https binding now exists.
        /// </summary>
        private static bool CheckAndBindSSLSite(string commonName)
        {
            //first check binded it or not
            String sitehttps = FindSiteHasHttps();
            if (sitehttps != null)
            {
                log("already has SSL site");
                return true;
            }


            //fix path
            string makecertFile = CheckAndExpand("makecert.exe");
            FileInfo f = new FileInfo(makecertFile);
            if (!f.Exists)
            {
                log(String.Format("makecert doesn't exist {0}", makecertFile));
            }

            System.Diagnostics.ProcessStartInfo proinfo = new System.Diagnostics.ProcessStartInfo(makecertFile);
            proinfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
            // -r makes the certificate self-signed, and -ss my with -sr localMachine stores it
            // where FindSelfSignCertificate looks.
            proinfo.Arguments = String.Format(
                @"-r -pe -n ""CN={0}"" -ss my -sr localMachine -sky exchange -sy 12 -eku 1.3.6.1.5.5.7.3.1 -sp ""Microsoft RSA SChannel Cryptographic Provider""",
               commonName
                );
            
            System.Diagnostics.Process makecert = System.Diagnostics.Process.Start(proinfo);

            // Waits at most 10 * 1000 = 10,000 ms; if makecert is still running, the search below
            // can find nothing and the method returns false.
            makecert.WaitForExit(10 * 1000);


            // Returns null, and this method then returns false, when no certificate in the store
            // has both subject and issuer equal to "CN=" + commonName.
            X509Certificate2 sslcert = FindSelfSignCertificate(commonName);
            if (sslcert == null)
            {
                //SSL return false
                log("can't find SSL cert");
                return false;
            }

            string http80site = FindHttp80Site();
            if (http80site == null)
            {
                //SSL return false
                log("can't find http 80 site");
                return false;
            }

            log(String.Format("find 80 site, find cert {0} too", commonName));

            //find http 80 site and bind ssl now
            using (ServerManager serverManager = new ServerManager())
            {
                Site thesite = serverManager.Sites[http80site];

                
                // "*:443:" means all addresses, port 443, no host name. GetCertHash gives the
                // certificate's SHA-1 thumbprint bytes, and "MY" names the same store that
                // makecert wrote to.
                Binding ssl = thesite.Bindings.CreateElement("binding");
                ssl.Protocol = "https";
                ssl.BindingInformation = "*:443:";
                ssl.CertificateHash = sslcert.GetCertHash();
                ssl.CertificateStoreName = "MY";
                thesite.Bindings.Add(ssl);

        

                serverManager.CommitChanges();
            }



            // A fresh ServerManager reads the committed configuration, confirming that the binding
            // was saved.
            sitehttps = FindSiteHasHttps();
            if (sitehttps != null)
            {
                log("it is HTTPS ready now");
                return true;
            }
            else
                return false;
        
        }

        /// <summary>
        /// Returns the name of the first site, in collection order, with any https binding, or null
        /// if none has one; callers only test for null.
        /// </summary>
        private static String FindSiteHasHttps()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                foreach (Site thesite in serverManager.Sites)
                {
                    foreach (Binding bd in thesite.Bindings)
                    {
                        if (bd.Protocol == "https")
                        {
                            return thesite.Name;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first site with an http binding on port 80 regardless of address or host
        /// name, or null; several helpers use it to find the main site when "Default Web Site" is
        /// absent or renamed.
        /// </summary>
        private static string FindHttp80Site()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                foreach (Site thesite in serverManager.Sites)
                {
                    foreach (Binding bd in thesite.Bindings)
                    {
                        if ((bd.Protocol == "http") && (bd.EndPoint.Port == 80))
                        {
                            return thesite.Name;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens LocalMachine\My without creating it and returns the first certificate whose
        /// subject and issuer both equal "CN=" + name exactly, which is how a self-signed
        /// certificate is recognised; null otherwise.
        /// </summary>
        private static X509Certificate2 FindSelfSignCertificate(string name)
        {
            string finder = String.Format("CN={0}", name);


            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.OpenExistingOnly);

            var certs = store.Certificates;

            if (certs != null && (certs.Count > 0))
            {
                foreach (var certx in certs)
                {
                    if ((certx.SubjectName.Name == finder) && (certx.IssuerName.Name == finder))
                    {
                        //find it
                        return certx;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Appends one line, the local time in the current culture's format, a colon and the
        /// message, to a log folder under getTempDir. The file is named year_month_day.txt without
        /// zero padding, so month 3, day 5 gives "_3_5.txt" at the end. Any exception is swallowed,
        /// so logging never stops setup.
        /// </summary>
        public static void log(String s)
        {
            try
            {
                string temp = getTempDir();
                DirectoryInfo di = new DirectoryInfo(temp);

                string logtargetdir = di.FullName + @"\log";
                DirectoryInfo logtargetdirinfo = new DirectoryInfo(logtargetdir);
                // Creates the log folder on first use.
                if (!logtargetdirinfo.Exists)
                    logtargetdirinfo.Create();

                DateTime now = DateTime.Now;
                string outfile2 = logtargetdir + @"\" + now.Year + "_" + now.Month + "_" + now.Day + ".txt";
                // FileMode.Append creates the file if it is missing and opens it fresh on each
                // call, so no handle stays open between messages.
                using (FileStream fs2 = new FileStream(outfile2, FileMode.Append))
                {
                    using (StreamWriter sw2 = new StreamWriter(fs2))
                    {
                        sw2.WriteLine(now + ":" + s);
                        sw2.Close();
                    }

                    fs2.Close();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
