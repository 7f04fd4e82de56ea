/*
 * Carries the server's instructions for an upload as a Result subtype. It holds a status and next
 * step, the target URL and HTTP method, and lists of name/value pairs for parameters, metadata and
 * signed metadata. It also holds the form-post file name and field, flags for whether the upload
 * must be reported and whether size changes are reported, a reserved number and a version string.
 * Its members use orders 10 to 23.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    [DataContract(Namespace = "")]
    public class UploadResult : Result
    {
        bool _homedir = false;
        string status;
        string nextstep;
        List<NamedValue> para;
        List<NamedValue> meta;
        List<NamedValue> signedmeta;
        string url;
        string method;
        /// <summary>
        /// Reserved starts at 0 and UploadVerStr at an empty string for instances built with new.
        /// Deserialized instances missing these members get 0 and null, because initializers do not
        /// run.
        /// </summary>
        long _Reserved = 0;
        string _VerStr = "";
        string _filename;
        string _formpostfilefield;
        bool _needsReport;
        bool _ReportSizeChange;
        
        [DataMember(Order = 10)]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        [DataMember(Order = 11)]
        public string NextStep
        {
            get { return nextstep; }
            set { nextstep = value; }
        }

        [DataMember(Order = 12)]
        public List<NamedValue> Para
        {
            get { return para; }
            set { para = value; }
        }

        [DataMember(Order = 13)]
        public bool IsHomeDirectory
        {
            get { return _homedir; }
            set { _homedir = value; }
        }

        [DataMember(Order = 14)]
        public List<NamedValue> Meta
        {
            get { return meta; }
            set { meta = value; }
        }

        [DataMember(Order =15)]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        [DataMember(Order=16)]
        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        [DataMember(Order = 17)]
        public List<NamedValue> SignedMeta
        {
            get { return signedmeta; }
            set { signedmeta = value; }
        }

        [DataMember(Order = 18)]
        public string FormPostFileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        [DataMember(Order = 19)]
        public string FormPostFileField
        {
            get { return _formpostfilefield; }
            set { _formpostfilefield = value; }
        }

        [DataMember(Order = 20)]
        public bool NeedsReport
        {
            get { return _needsReport; }
            set { _needsReport = value; }
        }

        [DataMember(Order = 21)]
        public bool ReportSizeChange
        {
            get { return _ReportSizeChange; }
            set { _ReportSizeChange = value; }
        }

        [DataMember(Order=22)]
        public long Reserved
        {
            get { return _Reserved; }
            set { _Reserved = value; }
        }

        [DataMember(Order = 23)]
        public string UploadVerStr
        {
            get { return _VerStr; }
            set { _VerStr = value; }
        }

        /// <summary>
        /// Only Para is created here, so Meta and SignedMeta stay null until set.
        /// DataContractSerializer bypasses this constructor, so a reply without Para also leaves it
        /// null.
        /// </summary>
        public UploadResult()
        {
            para = new List<NamedValue>();
        }
    }    
    
}
