// Part of the stand-in for the outside ShareFile REST service: the client side. Registered for a
// prefix https://<subdomain>.sharefile.com/ (in a program's config under <system.net><webRequestModules>,
// or with WebRequest.RegisterPrefix), it sends such requests to the stand-in instead (the appSetting
// ShareFileStandInUrl, or the address given), with the host kept as the first path segment:
// http://127.0.0.1:18095/<subdomain>.sharefile.com/rest/...
using System;
using System.Configuration;
using System.Net;

namespace ShareFileStandIn
{
    public class Redirect : IWebRequestCreate
    {
        readonly string standIn;

        public Redirect() : this(ConfigurationManager.AppSettings["ShareFileStandInUrl"]) { }

        public Redirect(string standIn) { this.standIn = standIn; }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri(standIn + uri.Host + uri.PathAndQuery));
        }
    }
}
