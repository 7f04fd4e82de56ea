// Stand-in for Microsoft.Web.Administration, IIS's configuration API over applicationHost.config, which
// no served package holds and Mono lacks (IIS itself is replaced here by nginx + fastcgi-mono-server4).
// Only the members 015's SetupAspNet calls. Every object is a view on one XML document laid out as
// applicationHost.config: a ServerManager reads it from one file, what is set is kept in memory, and
// CommitChanges writes it back, so a later ServerManager (or a reader of the file) sees it. The file is
// the one the environment variable APPHOST_CONFIG names, else applicationHost.config beside this
// assembly; a missing file reads as an empty configuration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode { Integrated, Classic }

    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

    /// <summary>The server's configuration: its sites and application pools, and the raw sections.</summary>
    public sealed class ServerManager : IDisposable
    {
        readonly string file;
        readonly XDocument doc;

        public ServerManager()
        {
            file = Environment.GetEnvironmentVariable("APPHOST_CONFIG");
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(ServerManager).Assembly.Location), "applicationHost.config");
            doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
        }

        XElement Host => ConfigurationElement.Child(doc.Root, "system.applicationHost");

        public SiteCollection Sites => new SiteCollection(ConfigurationElement.Child(Host, "sites"));

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(ConfigurationElement.Child(Host, "applicationPools"));

        public Configuration GetApplicationHostConfiguration() => new Configuration(doc.Root);

        /// <summary>Writes everything set through this manager to the configuration file.</summary>
        public void CommitChanges() => doc.Save(file);

        public void Dispose() { }
    }

    /// <summary>One element of the configuration, its attributes read and written in place.</summary>
    public class ConfigurationElement
    {
        internal readonly XElement X;

        internal ConfigurationElement(XElement x) { X = x; }

        /// <summary>The named child element, made when missing.</summary>
        internal static XElement Child(XElement parent, string name)
        {
            XElement c = parent.Element(name);
            if (c == null) parent.Add(c = new XElement(name));
            return c;
        }

        internal string Get(string name, string absent = null) => (string)X.Attribute(name) ?? absent;

        internal void Set(string name, object value) => X.SetAttributeValue(name, value);

        public IEnumerable<ConfigurationAttribute> Attributes => X.Attributes().Select(a => new ConfigurationAttribute(a)).ToList();

        /// <summary>lockItem and the like: null when the element does not carry it.</summary>
        public object GetMetadata(string metadataType)
        {
            XAttribute a = X.Attribute(metadataType);
            if (a == null) return null;
            return a.Value == "true" || a.Value == "false" ? (object)(bool)a : a.Value;
        }

        public void SetMetadata(string metadataType, object value) => Set(metadataType, value);
    }

    public sealed class ConfigurationAttribute
    {
        readonly XAttribute a;

        internal ConfigurationAttribute(XAttribute a) { this.a = a; }

        public string Name => a.Name.LocalName;

        public object Value => a.Value;
    }

    /// <summary>The &lt;add&gt; entries of a section such as system.webServer/modules.</summary>
    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement x) : base(x) { }

        public IEnumerator<ConfigurationElement> GetEnumerator() =>
            X.Elements("add").Select(e => new ConfigurationElement(e)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement x) : base(x) { }

        public ConfigurationElementCollection GetCollection() => new ConfigurationElementCollection(X);
    }

    /// <summary>The applicationHost configuration as sections, by path.</summary>
    public sealed class Configuration
    {
        readonly XElement root;

        internal Configuration(XElement root) { this.root = root; }

        /// <summary>
        /// The section at a path such as "system.webServer/handlers": for a location (a site name) the one
        /// under its &lt;location path="…"&gt; when it has its own, else the server's, which it inherits.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            string[] names = sectionPath.Split('/');
            XElement location = root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            XElement own = location;
            foreach (string name in names) own = own?.Element(name);
            if (!String.IsNullOrEmpty(locationPath) && own != null)
                return new ConfigurationSection(own);
            XElement section = root;
            foreach (string name in names) section = ConfigurationElement.Child(section, name);
            return new ConfigurationSection(section);
        }

        public SectionGroup RootSectionGroup => new SectionGroup(ConfigurationElement.Child(root, "configSections"));
    }

    /// <summary>A &lt;sectionGroup&gt; of configSections: its groups and section definitions.</summary>
    public sealed class SectionGroup
    {
        readonly XElement x;

        internal SectionGroup(XElement x) { this.x = x; }

        public string Name => (string)x.Attribute("name");

        public SectionGroupCollection SectionGroups => new SectionGroupCollection(x);

        public IEnumerable<SectionDefinition> Sections => x.Elements("section").Select(s => new SectionDefinition(s)).ToList();
    }

    public sealed class SectionGroupCollection : IEnumerable<SectionGroup>
    {
        readonly XElement x;

        internal SectionGroupCollection(XElement x) { this.x = x; }

        public SectionGroup this[string name] =>
            x.Elements("sectionGroup").Where(g => (string)g.Attribute("name") == name).Select(g => new SectionGroup(g)).FirstOrDefault();

        public IEnumerator<SectionGroup> GetEnumerator() =>
            x.Elements("sectionGroup").Select(g => new SectionGroup(g)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SectionDefinition
    {
        readonly XElement x;

        internal SectionDefinition(XElement x) { this.x = x; }

        public string Name => (string)x.Attribute("name");

        public string OverrideModeDefault { get { return (string)x.Attribute("overrideModeDefault") ?? "Allow"; } set { x.SetAttributeValue("overrideModeDefault", value); } }
    }

    /// <summary>Elements of one name under a parent, enumerated and added in document order.</summary>
    public abstract class ElementList<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        readonly string name;

        internal ElementList(XElement x, string name) : base(x) { this.name = name; }

        internal abstract T Wrap(XElement e);

        internal T Find(string attribute, string value) =>
            X.Elements(name).Where(e => (string)e.Attribute(attribute) == value).Select(Wrap).FirstOrDefault();

        internal T Append(XElement e) { X.Add(e); return Wrap(e); }

        public IEnumerator<T> GetEnumerator() => X.Elements(name).Select(Wrap).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SiteCollection : ElementList<Site>
    {
        internal SiteCollection(XElement x) : base(x, "site") { }

        internal override Site Wrap(XElement e) => new Site(e);

        /// <summary>The site of that name, or null.</summary>
        public Site this[string name] => Find("name", name);

        /// <summary>A site with the next free id, its root application at physicalPath and an http binding on port.</summary>
        public Site Add(string name, string physicalPath, int port)
        {
            int id = X.Elements("site").Select(s => (int?)s.Attribute("id") ?? 0).DefaultIfEmpty().Max() + 1;
            return Append(new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                new XElement("application", new XAttribute("path", "/"),
                    new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))),
                new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:" + port + ":")))));
        }
    }

    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement x) : base(x) { }

        public string Name => Get("name");

        public bool ServerAutoStart { get { return Get("serverAutoStart", "true") == "true"; } set { Set("serverAutoStart", value); } }

        public ApplicationCollection Applications => new ApplicationCollection(X);

        public BindingCollection Bindings => new BindingCollection(Child(X, "bindings"));
    }

    public sealed class ApplicationCollection : ElementList<Application>
    {
        internal ApplicationCollection(XElement x) : base(x, "application") { }

        internal override Application Wrap(XElement e) => new Application(e);

        /// <summary>The application at that path ("/" is the site's root), or null.</summary>
        public Application this[string path] => Find("path", path);

        public Application Add(string path, string physicalPath) =>
            Append(new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement x) : base(x) { }

        public string Path => Get("path");

        public string ApplicationPoolName { get { return Get("applicationPool", "DefaultAppPool"); } set { Set("applicationPool", value); } }

        public string EnabledProtocols => Get("enabledProtocols", "http");

        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(X);
    }

    public sealed class VirtualDirectoryCollection : ElementList<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement x) : base(x, "virtualDirectory") { }

        internal override VirtualDirectory Wrap(XElement e) => new VirtualDirectory(e);

        public VirtualDirectory this[int index] => Wrap(X.Elements("virtualDirectory").ElementAt(index));

        public VirtualDirectory Add(string path, string physicalPath) =>
            Append(new XElement("virtualDirectory", new XAttribute("path", path), new XAttribute("physicalPath", physicalPath)));
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement x) : base(x) { }

        public string Path => Get("path");

        public string PhysicalPath { get { return Get("physicalPath"); } set { Set("physicalPath", value); } }
    }

    public sealed class BindingCollection : ElementList<Binding>
    {
        internal BindingCollection(XElement x) : base(x, "binding") { }

        internal override Binding Wrap(XElement e) => new Binding(e);

        /// <summary>A new binding, not yet in the list (see Add).</summary>
        public Binding CreateElement(string elementTagName) => new Binding(new XElement(elementTagName));

        public Binding Add(Binding binding) => Append(binding.X);
    }

    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement x) : base(x) { }

        public string Protocol { get { return Get("protocol"); } set { Set("protocol", value); } }

        /// <summary>"address:port:host", address "*" for all.</summary>
        public string BindingInformation { get { return Get("bindingInformation"); } set { Set("bindingInformation", value); } }

        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = BindingInformation.Split(':');
                return new IPEndPoint(parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
        }

        public byte[] CertificateHash
        {
            get { string hex = Get("certificateHash"); return hex == null ? null : Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray(); }
            set { Set("certificateHash", value == null ? null : BitConverter.ToString(value).Replace("-", "")); }
        }

        public string CertificateStoreName { get { return Get("certificateStoreName"); } set { Set("certificateStoreName", value); } }
    }

    public sealed class ApplicationPoolCollection : ElementList<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement x) : base(x, "add") { }

        internal override ApplicationPool Wrap(XElement e) => new ApplicationPool(e);

        public ApplicationPool Add(string name) => Append(new XElement("add", new XAttribute("name", name)));
    }

    /// <summary>A pool; an attribute it does not carry reads as IIS's default.</summary>
    public sealed class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement x) : base(x) { }

        public string Name => Get("name");

        public bool AutoStart { get { return Get("autoStart", "true") == "true"; } set { Set("autoStart", value); } }

        public string ManagedRuntimeVersion { get { return Get("managedRuntimeVersion", "v4.0"); } set { Set("managedRuntimeVersion", value); } }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), Get("managedPipelineMode", "Integrated")); }
            set { Set("managedPipelineMode", value.ToString()); }
        }

        public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(Child(X, "processModel"));
    }

    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement x) : base(x) { }

        public ProcessModelIdentityType IdentityType
        {
            get { return (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), Get("identityType", "ApplicationPoolIdentity")); }
            set { Set("identityType", value.ToString()); }
        }

        public TimeSpan IdleTimeout { get { return TimeSpan.Parse(Get("idleTimeout", "00:20:00")); } set { Set("idleTimeout", value.ToString()); } }
    }
}
