/*
 * Carries four strings as a data contract with an empty namespace, serialized in the order
 * WcfPath, AbsoluteUri, AbsoluteUriDecode, QueryString. Each property only reads and writes its
 * own backing field, with no validation or derived values.
 */
using System.Runtime.Serialization;

namespace user
{
    [DataContract(Namespace = "")]
    public class EchoResult
    {
        string wcfpath;
        [DataMember(Order = 0)]
        public string WcfPath { get { return wcfpath; } set { wcfpath = value; } }

        string uri;
        [DataMember(Order = 1)]
        public string AbsoluteUri { get { return uri; } set { uri = value; } }

        string uri_decode;
        [DataMember(Order = 2)]
        public string AbsoluteUriDecode { get { return uri_decode; } set { uri_decode = value; } }

        string qstring;
        [DataMember(Order = 3)]
        public string QueryString { get { return qstring; } set { qstring = value; } }
    }
}
