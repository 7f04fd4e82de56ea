/*
 * Code-behind for the card checkout step of sign-up. On first load, Page_Load fills the cart
 * summary, a new invoice number and default card fields. Submit validates the form and calls
 * CommitCheckOut, which checks card expiry and works out the first billing date, the period and
 * the upfront charge. It then passes a fraud gate, creates the recurring payment profile, stores
 * its id and redirects to the commit page. Cancel returns to the account creation page for the
 * product type.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
namespace WelreTor
{
    public partial class _Default : BasePage
    {
        /// <summary>
        /// Trial length shown on the page; Page_Load raises it to 30 for HPCS on every request,
        /// postbacks included, matching SetRecurringStart.
        /// </summary>
        public int DaysToTry = 14;

        protected void Page_Load(object sender, EventArgs e)
        {
            ErrorMsg.Text = "";

            ((SiteMaster)Master).DisplayMode = DisplayMode;

            if (PageIsHPCS)
            {
                DaysToTry = 30;
            }

            if (Page.IsPostBack)
                return;

            // An empty PageEmail means the sign-up data is gone from the session, so the expiry
            // message is shown and the form is left unfilled.
            if (String.IsNullOrEmpty(PageEmail))
            {
                ErrorMsg.Text = LocSesExpPleGoBacToTheFir.Text;
                return;
            }

            // A PAYFLOW_HOST setting that names the pilot host shows a test-mode warning, but the
            // page still loads.
            string pfHost = VelteZo.Utils.GetTallanorSetting("PAYFLOW_HOST");
            if (pfHost != null && pfHost.Contains("pilot-payflowpro"))
            {
                ErrorMsg.Text = LocPayTesIsOnPilDonForTo.Text;                    
            }

            ProductDesc.Text = CartMainProductDesc;
            ProductLine1.Text = CartProdLine1_UserPlan;
            ProductLine2Memo.Text = PageStorageProvider;
            ProductLine2.Text = CartProdLine2_StoragePlan;
            TotalPriceLine.Text = CartTotalPriceDesc;
            AfterTrial.Text = CartTotalPriceDesc;

            // Invoice number built from the current tick count, set only on first load so
            // postbacks keep it; PrepareAccountInfo reports it as InvNo.
            InvNo = "TALLANOR" + DateTime.Now.Ticks;

            NameOnCard.Text = this.PageFirstName + " " + this.PageLastName; 

            CountryList.Text = "US";

            // Defaults the expiry to the current month padded to two digits and the two-digit
            // year, the same forms CommitCheckOut parses back.
            string month = DateTime.Now.Month + string.Empty;
            if (month.Length == 1)
            {
                month = "0" + month;
            }

            ExpMonth.SelectedValue = month;
            ExpYear.SelectedValue = (DateTime.Now.Year - 2000) + string.Empty;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, dropping every other character; null stays null.
        /// </summary>
        private static string AlphaNumeric(string sin)
        {
            if (sin == null)
                return null;

            StringBuilder sb = new StringBuilder();
            char[] carrInput = sin.ToCharArray();
            foreach (char chrInput in carrInput)
            {
                if (chrInput >= 'a' && chrInput <= 'z' ||
                    chrInput >= 'A' && chrInput <= 'Z' ||
                    chrInput >= '0' && chrInput <= '9')
                {
                    sb.Append(chrInput);
                }
            }
            return sb.ToString();
        }

        private void CommitCheckOut()
        {
            if (String.IsNullOrEmpty(PageEmail))
            {
                ErrorMsg.Text = LocSesExpPleGoBacToTheFir.Text;
                return;
            }

            int TimeDiff;

            // Both dates are counted in months so they compare across years, and a card expiring
            // less than two months ahead is refused. In month 11, month 12 of the same year fails
            // (now+1) and month 1 of the next year passes (now+2).
            TimeDiff = DateTime.Now.Month + DateTime.Now.Year * 12;
            int xDate = int.Parse(ExpMonth.Text) + (2000 + int.Parse(ExpYear.Text)) * 12;

            if (xDate < TimeDiff + 2)
            {
                ErrorMsg.Text = LocCreCarWilExpSoo.Text;
                return;
            }

            //For some technical reason payflow not work without recurring parameters 

            if (String.IsNullOrEmpty(RecurringAmount))
            {
                //no plan was created - go back to GCD plan page
                Response.Redirect("gcdplan.aspx");                    
            }

            // Response.Redirect above ends the request when no plan exists, so RecurringAmount is
            // set here; it must parse as a double in the server culture or this throws.
            double regularRecurringAmount = double.Parse(RecurringAmount);
            double oneTimeAmountAmount = 0;
            string paypalTime = SetRecurringStart();
            string combLine1 = AddrLine1.Text.Trim();
            if (!String.IsNullOrEmpty(AddrLine2.Text.Trim()))
            {
                combLine1 = combLine1 + " , " + AddrLine2.Text.Trim();
            }
            // Spaces and dashes are stripped from the card number before both the fraud check and
            // profile creation see it.
            string cubCCNum = CardNo.Text.Trim();
            cubCCNum = cubCCNum.Replace(" ", string.Empty);
            cubCCNum = cubCCNum.Replace("-", string.Empty);
            // Periods starting with N or Y bill yearly and M monthly; any other value is passed on
            // unchanged. N still keeps its far start date from SetRecurringStart.
            string cupRecurPeriod = RecurringPeriod;

            if (cupRecurPeriod.StartsWith("N") || cupRecurPeriod.StartsWith("n"))
            {
                cupRecurPeriod = "YEAR";
            }
            else if (cupRecurPeriod.StartsWith("Y") || cupRecurPeriod.StartsWith("y"))
            {
                cupRecurPeriod = "YEAR";
            }
            else if (cupRecurPeriod.StartsWith("M") || cupRecurPeriod.StartsWith("m"))
            {
                cupRecurPeriod = "MONT";
            }

            // GCD products take the upfront charge from OneTimeAmount (0 when it does not parse)
            // and may override the start with RecurringStartInDays; a missing or zero value keeps
            // the earlier date. Other products charge 0.01 upfront on a free trial, and otherwise
            // one full recurring amount.
            if (String.Compare(ProductType, "GCD", true) == 0)
            {
                double.TryParse(OneTimeAmount, out oneTimeAmountAmount);

                int dayAsNumber = 0;
                int.TryParse(this.RecurringStartInDays, out dayAsNumber);
                if (dayAsNumber != 0)
                {
                    paypalTime = SetRecurringStart(dayAsNumber);
                }
            }
            else
            {
                if (PageTryItFree)
                {
                    oneTimeAmountAmount = 0.01;
                }
                else
                {
                    oneTimeAmountAmount = regularRecurringAmount;
                }
            }
            
            string profileId = null;

            // The fraud gate runs before any payment call; a refusal shows a message and creates
            // no profile.
            if (!user.GladPayProfileMgr.CanCreateProfile(Guid.Empty, NameOnCard.Text.Trim(), PageEmail, cubCCNum, GetIPAddress()))
            {
                ErrorMsg.Text = LocPosFraDet.Text;
                return;
            }
                    
            string paypalRetMsg = user.GladPayProfileMgr.CreateTallanorCloudProfile(NameOnCard.Text.Trim(), PageEmail, combLine1, AddrState.Text.Trim(), AddrCity.Text.Trim(), ZipCode.Text, PhoneNo.Text.Trim(), CountryList.Text, cubCCNum, CVNo.Text, ExpMonth.Text + ExpYear.Text,
                paypalTime, cupRecurPeriod, oneTimeAmountAmount, regularRecurringAmount, out profileId, null);

            // An empty reply means the profile was created, and its id goes to PaypalProfileId for
            // PrepareAccountInfo. Success or failure is recorded with the same name, email, card
            // and IP that the fraud gate saw.
            if (String.IsNullOrEmpty(paypalRetMsg))
            {
                user.GladPayProfileMgr.RegisterSuccessCreateProfileEvent(Guid.Empty, NameOnCard.Text.Trim(), PageEmail, cubCCNum, GetIPAddress());

                PaypalProfileId = profileId;

                // CommitRegister.aspx is the default commit page, which is also the only commit
                // page CCFreeTrial accepts.
                if (String.IsNullOrEmpty(CommitPage))
                    Response.Redirect("CommitRegister.aspx");
                else
                    Response.Redirect(CommitPage);
            }
            else
            {
                user.GladPayProfileMgr.RegisterFailedCreateProfileEvent(Guid.Empty, NameOnCard.Text.Trim(), PageEmail, cubCCNum, GetIPAddress());

                ErrorMsg.Text = paypalRetMsg;
                return;
            }        
        }

        /// <summary>
        /// Runs the page validators first, so CommitCheckOut only sees forms that passed them.
        /// </summary>
        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            Page.Validate();

            if (Page.IsValid)
            {
                CommitCheckOut();
            }
        }

        /// <summary>
        /// Compares ProductType ignoring case, as CommitCheckOut does, to choose the page to return
        /// to.
        /// </summary>
        protected void LinkButton2_Click(object sender, EventArgs e)
        {
            //Cancel means go back
            if (string.Compare(ProductType, "GCD", true) == 0)
                Response.Redirect("CreateAccountGCDPro.aspx");
            else
                Response.Redirect("CreateAccount.aspx");
        }
    }
}
