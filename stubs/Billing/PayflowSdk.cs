// Billing stand-in: the PayPal Payflow Pro .NET SDK types TallanorInvoice uses (PayPal.Payments.*, not
// served; compiled into the `user` library). No payment service is reachable: a recurring profile
// inquiry answers with no payment history and no amounts.
using System;
using System.Collections;

namespace PayPal.Payments.Common
{
    /// <summary>The SDK-side errors of a transaction (not the gateway's).</summary>
    public class Context
    {
        readonly ArrayList m_Errors = new ArrayList();

        public int getErrorCount()
        {
            return m_Errors.Count;
        }

        public override string ToString()
        {
            return string.Join("; ", m_Errors.ToArray());
        }
    }
}

namespace PayPal.Payments.Common.Utility
{
    public static class PayflowUtility
    {
        /// <summary>A new request id for each transaction.</summary>
        public static string RequestId
        {
            get { return Guid.NewGuid().ToString("N"); }
        }
    }
}

namespace PayPal.Payments.DataObjects
{
    public class UserInfo
    {
        public string User, Vendor, Partner, Password;

        public UserInfo(string User, string Vendor, string Partner, string Password)
        {
            this.User = User;
            this.Vendor = Vendor;
            this.Partner = Partner;
            this.Password = Password;
        }
    }

    public class PayflowConnectionData
    {
    }

    public class RecurringInfo
    {
        public string OrigProfileId { get; set; }
        /// <summary>N: the profile; Y: its payments; O: its optional transactions.</summary>
        public string PaymentHistory { get; set; }
    }

    public class TransactionResponse
    {
        /// <summary>0 when the gateway took the request.</summary>
        public int Result { get; set; }
    }

    public class RecurringResponse
    {
        /// <summary>P_RESULTn, P_PNREFn, P_AMTn, P_TRANSTIMEn, P_TRANSTATEn, P_TENDERn for each payment n.</summary>
        public Hashtable InquiryParams { get; private set; }
        public string AggregateAmt { get; set; }
        public string AggregateOptionalAmt { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }

        public RecurringResponse()
        {
            InquiryParams = new Hashtable();
        }
    }

    public class Response
    {
        public TransactionResponse TransactionResponse { get; set; }
        public RecurringResponse RecurringResponse { get; set; }
        public PayPal.Payments.Common.Context TransactionContext { get; set; }
    }
}

namespace PayPal.Payments.Transactions
{
    using PayPal.Payments.DataObjects;

    public class RecurringInquiryTransaction
    {
        readonly RecurringInfo m_Info;

        public RecurringInquiryTransaction(UserInfo User, PayflowConnectionData Connection, RecurringInfo Info, string RequestId)
        {
            m_Info = Info;
        }

        /// <summary>The gateway is not reachable: the profile is known to hold no payments.</summary>
        public Response SubmitTransaction()
        {
            return new Response
            {
                TransactionResponse = new TransactionResponse { Result = 0 },
                RecurringResponse = new RecurringResponse(),
                TransactionContext = new PayPal.Payments.Common.Context()
            };
        }
    }
}
