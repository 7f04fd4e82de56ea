using System;
using System.Web.Services.Protocols;

namespace GartaZo
{
    /// <summary>
    /// A misuse of the library found on the client side, before or without asking the service.
    /// </summary>
    public class SDKException : Exception
    {
        public SDKException(string message) : base(message) { }
    }

    /// <summary>
    /// An error the service answered with: its ResponseCode (see the ResponseCode enum) and message.
    /// </summary>
    public class BrasavexException : Exception
    {
        private int responseCode;

        public int ResponseCode { get { return this.responseCode; } }

        public BrasavexException(int responseCode, string message) : base(message)
        {
            this.responseCode = responseCode;
        }

        /// <summary>
        /// A fault from the SOAP transfer service, which carries no response code.
        /// </summary>
        public BrasavexException(SoapException e) : base(e.Message, e) { }
    }

    /// <summary>
    /// One limit for SetAccountLimits: the feature, sent as the parameter name, and its value.
    /// </summary>
    public class AccountLimitData
    {
        public LimitFeature Type { get; set; }
        public long Value { get; set; }
    }
}
