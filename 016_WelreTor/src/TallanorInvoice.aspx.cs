/*
 * Shows the billing details of the domain's recurring payment profile through the PayPal Payflow
 * SDK. Page_Load reads the profile id from the "acct_info" settings and calls CheckProfile.
 * CheckProfile runs three recurring inquiries through DoQuery with payment history set to "N", "O"
 * and "Y". The "N" query fills m_TotalAmount and m_paypalUser from the profile summary. The other
 * two add successful, distinct payments to m_transList, which Page_Load binds to PubsRepeater.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using user;

using PayPal;
using PayPal.Payments.Common;
using PayPal.Payments.Common.Utility;
using PayPal.Payments.DataObjects;
using PayPal.Payments.Transactions;

using System.Collections.Generic;


namespace WelreTor
{
    /// <summary>
    /// One payment from the inquiry history. P_TRASTIME holds the gateway's P_TRANSTIME value.
    /// </summary>
    public class PaypalTransaction
    {
        public string P_RESULT { get; set; }
        public string P_PNREF { get; set; }
        public double P_AMT { get; set; }
        public string P_TRASTIME { get; set; }
        public string P_TRANSTATE { get; set; }
        public string P_TENDER { get; set; }
    }
    
    
    /// <summary>
    /// Billing contact copied from the profile summary by DoQuery.
    /// </summary>
    public class PaypalUser
    {
       public string Firstname { get; set; }
       public string Lastname { get; set; }
       public string Street { get; set; }
       public string Zip { get; set; }
       public string Email { get; set; }
       public string Country { get; set; }
       public string State { get; set; }
       public string City { get; set; }
    }
    
    public class TallanorInvoice : BasePage
    {
        public Result m_QueryResult;

        public string m_ProfileId;
        public string m_UserPlan;

        public string m_StorageProvider;
        public string m_StoragePlan;

        public string m_PaypalProfileId;
        public string m_RecurringPeriod;

        protected System.Web.UI.WebControls.Localize LocFaiToChePro;
        protected System.Web.UI.WebControls.Localize LocFaiToLoaDasInf;
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.Repeater PubsRepeater;

       
        public double m_TotalAmount = 0;

        public List<PaypalTransaction> m_transList = new List<PaypalTransaction>();
        public PaypalUser m_paypalUser = new PaypalUser();

        protected void Page_Load(object sender, EventArgs e)
        {
            List<NamedValue> settingList = ClusterSettings.GetUserSettings(new Guid(SessionDomainId), "acct_info");
            if (settingList == null)
            {
                this.ErrorMsg.Text = LocFaiToLoaDasInf.Text; 
                return;
            }


            try
            {
                Dictionary<string, string> settings = ClusterSettings.GetDictFromNameValueList(settingList);
                // UserPlan, PaypalProfileId and RecurringPeriod must exist, because a missing key
                // throws and the message ends up in ErrorMsg. The storage keys are optional.
                m_UserPlan = settings["UserPlan"];
                

                if (settings.ContainsKey("StorageProvider"))
                    m_StorageProvider = settings["StorageProvider"];
                if (settings.ContainsKey("StoragePlan"))
                    m_StoragePlan = settings["StoragePlan"];



                m_PaypalProfileId = settings["PaypalProfileId"];
                m_RecurringPeriod = settings["RecurringPeriod"];

                
                Result queryResult = CheckProfile(m_PaypalProfileId);
                if (!queryResult.Success)
                {
                    ErrorMsg.Text = LocFaiToChePro.Text + ": "+ queryResult.Reason;
                    return;
                }

                // The list is bound only when all three inquiries succeeded.
                PubsRepeater.DataSource = m_transList;
                PubsRepeater.DataBind();

              
            }
            catch (Exception exp) 
            {
                   ErrorMsg.Text = exp.Message;
            }
        }


 

        /// <summary>
        /// Queries the profile three times, stopping at the first failed query and returning its
        /// Result. The same RecurringInfo is reused, and only PaymentHistory changes between calls.
        /// The credentials come from SecureWebConfigSettings.
        /// </summary>
        public Result CheckProfile(string ProfileId)
        {
            Result retResult = new Result();

            //
            // Set your Paypal credentials
            //
            String PayflowProUser = SecureWebConfigSettings.GetSetting("User");
            String PayflowProPassword = SecureWebConfigSettings.GetSetting("Password");
            String PayflowProPartner = SecureWebConfigSettings.GetSetting("Partner");
            String PayflowProVendor = SecureWebConfigSettings.GetSetting("Vendor");


            //
            // Set up user details
            //
            UserInfo User = new UserInfo(PayflowProUser, PayflowProVendor, PayflowProPartner, PayflowProPassword);

            //
            // Setup the Connection object using no proxy settings.
            //
            PayflowConnectionData Connection = new PayflowConnectionData();

            // Create a new RecurringInquiry Transaction with the required parameters.
            RecurringInfo RecurInfo = new RecurringInfo();
            RecurInfo.OrigProfileId = ProfileId;

            // Set flag to return no payment history
            RecurInfo.PaymentHistory = "N";
            retResult =  DoQuery(User, Connection, RecurInfo);

            if (!retResult.Success)
                return retResult;

            // "O" and "Y" both add rows to m_transList. A payment returned by both appears once,
            // because DoQuery skips a P_PNREF it already holds.
            RecurInfo.PaymentHistory = "O";
            retResult = DoQuery(User, Connection, RecurInfo);
            if (!retResult.Success)
                return retResult;

            RecurInfo.PaymentHistory = "Y";
            retResult = DoQuery(User, Connection, RecurInfo);
            if (!retResult.Success)
                return retResult;


            return retResult;
        }


        /// <summary>
        /// Reads a card expiry of two-digit month then year, and builds the first day of that month
        /// with the year offset from 2000. Null or strings shorter than four characters give a
        /// fixed fallback date. Non-digits make int.Parse throw.
        /// </summary>
        static DateTime ParseExpStringDate(String ExpDate)
        { 
        
            if (ExpDate == null || ExpDate.Length < 4)
                return new DateTime(2001, 1, 1);

            string Month = ExpDate.Substring(0, 2);
            string Year = ExpDate.Substring(2);

            int Month1 = int.Parse(Month);
            int Year1 = int.Parse(Year);

            return new DateTime(2000 + Year1, Month1, 1);
        }

        /// <summary>
        /// Reads month, day and then year as MMDDYYYY. Null or strings shorter than eight
        /// characters give a fixed fallback date, and invalid digits or ranges throw.
        /// </summary>
        static DateTime ParseStringDate(String stringdate)
        { 
            if (stringdate == null || stringdate.Length < 8)
                return new DateTime(2000,1,1);

            string Month = stringdate.Substring(0, 2);
            string day = stringdate.Substring(2, 2);
            string Year = stringdate.Substring(4);

            int Month1 = int.Parse(Month);
            int day1 = int.Parse(day);
            int Year1 = int.Parse(Year);

            return new DateTime(Year1, Month1, day1);
        }
        


        /// <summary>
        /// Sends one recurring inquiry with a fresh request id and records the outcome in the page
        /// fields. It fails when the response or any of its parts is missing. SDK context errors
        /// are checked last, so rows already added to m_transList stay even when the Result reports
        /// failure.
        /// </summary>
        Result DoQuery(UserInfo User, PayflowConnectionData Connection, RecurringInfo RecurInfo)
        {

            Result retResult = new Result();

            RecurringInquiryTransaction Trans = new RecurringInquiryTransaction(User, Connection, RecurInfo, PayflowUtility.RequestId);

            //
            // Response to the transaction
            //
            Response Resp = Trans.SubmitTransaction();
            if (Resp == null)
            {
                retResult.Success = false;
                retResult.Reason = "Resp is NULL";
                return retResult;
            }

            //
            // Check if we have TransactionResponse
            //
            TransactionResponse TrxnResponse = Resp.TransactionResponse;
            if (TrxnResponse == null)
            {
                retResult.Success = false;
                retResult.Reason = "TrxnResponse is NULL";
                return retResult;
            }

            // Check if we have RecurringResponse
            RecurringResponse recurResp = Resp.RecurringResponse;
            if (recurResp == null)
            {
                retResult.Success = false;
                retResult.Reason = "Response is NULL";
                return retResult;
            }


            //
            // Get the Transaction Context and check for any contained SDK specific errors (different than a Gateway Error).
            PayPal.Payments.Common.Context transactionContext = Resp.TransactionContext;

            // The summary branch needs an empty parameter list and the "N" query. Any other
            // combination, including "N" with parameters, goes through the history loop.
            if (recurResp.InquiryParams.Count == 0 && RecurInfo.PaymentHistory == "N")
            {
                if (TrxnResponse.Result == 0)
                {
                    double AggregateAmt = 0;
                      double.TryParse(recurResp.AggregateAmt, out AggregateAmt);

                    double AggregateOptionalAmt = 0;
                    double.TryParse(recurResp.AggregateOptionalAmt, out AggregateOptionalAmt);

                    // An amount that TryParse rejects counts as 0, so the total is the sum of
                    // whatever parts could be read.
                    m_TotalAmount = AggregateAmt + AggregateOptionalAmt;

                    m_paypalUser.Firstname = recurResp.Name;
                    m_paypalUser.Lastname = recurResp.LastName;
                    m_paypalUser.Street = recurResp.Street;
                    m_paypalUser.Zip = recurResp.Zip;
                    m_paypalUser.Email = recurResp.Email;
                    m_paypalUser.Country = recurResp.Country;
                    m_paypalUser.State = recurResp.State;
                    m_paypalUser.City = recurResp.City;
                 


                   
                }
                else
                {
                    retResult.Success = false;
                    retResult.Reason = "TrxnResponse.Result != 0";
                    return retResult;
                }

            }
            else
            {
                int i = 0;
                // Each payment takes six inquiry parameters whose names end in its 1-based index.
                // For example, 12 parameters give payments 1 and 2, read from keys such as
                // "P_RESULT1" and "P_RESULT2".
                while (i < recurResp.InquiryParams.Count / 6)
                {
                    i++;
                    // When the gateway result is not 0, every entry is skipped and the query still
                    // succeeds.
                    if (TrxnResponse.Result == 0)
                    {

                        PaypalTransaction trans = new PaypalTransaction();

                        trans.P_RESULT = recurResp.InquiryParams["P_RESULT" + i] as string;

                        // Only payments with result "0" are kept.
                        if (trans.P_RESULT == null || trans.P_RESULT != "0")  // skip failed    
                            continue;

                        trans.P_PNREF = recurResp.InquiryParams["P_PNREF" + i] as string;
                        if (m_transList.Exists(t => t.P_PNREF == trans.P_PNREF))
                            continue;


                        double y = 0;
                        double.TryParse(recurResp.InquiryParams["P_AMT"+i] as string, out y);
                        trans.P_AMT = y; 

                        trans.P_TRASTIME = recurResp.InquiryParams["P_TRANSTIME" + i] as string;
                        trans.P_TRANSTATE = recurResp.InquiryParams["P_TRANSTATE" + i] as string;
                        trans.P_TENDER = recurResp.InquiryParams["P_TENDER" + i] as string;

                        m_transList.Add(trans);
                    }
                }
            }

            if ((transactionContext != null)
                && (transactionContext.getErrorCount() > 0))
            {
                retResult.Success = false;
                retResult.Reason = "Transaction Errors = " + transactionContext.ToString();
                return retResult;
            }

            retResult.Success = true;
            return retResult;
        }
    }
}
