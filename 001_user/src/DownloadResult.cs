/*
 * Carries the outcome of a download request as a Result subtype: the HTTP status code and its
 * description, the URL, two lists of name/value pairs, and DAREPwd, all exposed as data contract
 * members. AddHeader adds pairs one at a time to the same list that Para exposes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net;


namespace user
{
    [DataContract(Namespace = "")]
    public class DownloadResult : Result
    {
        [DataMember(Order = 9)]
        public string DAREPwd { get; set; }
        HttpStatusCode _code;
        string _description;
        string _url;
        List<NamedValue> _headers;
        List<NamedValue> _meta;

        [DataMember(Order = 10)]
        public HttpStatusCode StatusCode
        {
            get { return _code; }
            set { _code = value; }
        }

        [DataMember(Order = 11)]
        public string StatusDescription
        {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember(Order = 12)]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        [DataMember(Order = 3)]
        public List<NamedValue> Para
        {
            get { return _headers; }
            set { _headers = value; }
        }

        [DataMember(Order = 4)]
        public List<NamedValue> Meta
        {
            get { return _meta; }
            set { _meta = value; }
        }


        /// <summary>
        /// Status starts at OK, so a result whose code is never set reports 200. Members left unset
        /// stay null.
        /// </summary>
        public DownloadResult() {
            _code = HttpStatusCode.OK;
            _description = null;
            _url = null;
            _headers = null;
        }

        public void AddHeader(string name, string value)
        {
            NamedValue nv = new NamedValue();
            nv.Name = name;
            nv.Value = value;
            // The lock covers only the null check and the list creation. This stops two first
            // callers from each creating a list and one of them losing the other's entries.
            lock(this)
            {
                if (_headers == null)
                    _headers = new List<NamedValue>();
            }
            _headers.Add(nv);
        }

    }
}
