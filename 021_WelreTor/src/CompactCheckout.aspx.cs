/*
 * Shows a checkout summary for the plan chosen earlier, using price and plan values held by the
 * base page, and on submit sends the card and address fields to
 * user.GladEntProfile.CreateGCERecurringProfile. On first load, Page_Load fills the summary labels
 * and default card fields. It sends the visitor back to GCEPlan.aspx when any of those values is
 * empty or fails to parse. LinkButton1_Click runs the same check on its own postback before
 * charging. It then stores the returned context as the profile id and a user plan setting. After
 * success, and from LinkButton2, the visitor goes to the portal page, or to the management page
 * after CurrentPanelSrc is cleared if it was set.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WelreTor
{
    public partial class CompactCheckout : BasePage
    {
        /// <summary>
        /// Starts at 14 on every request because each request gets a new page instance; Page_Load
        /// raises it to 30 when PageIsHPCS is true, and LinkButton1_Click sets it to 1.
        /// </summary>
        public int DaysToTry = 14; 
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // The label keeps its text across postbacks through view state, so it is cleared here
            // before any handler runs and sets a new message.
            ErrorMsg.Text = ""; 


            if (PageIsHPCS == true)
                DaysToTry = 30;


           

            if (this.Page.IsPostBack == true)
            {

            }
            else
            {
                // All three values are strings held by the base page; if any is null or empty
                // there is nothing to price, so the visitor is sent back to plan selection.
                if ((string.IsNullOrEmpty(this.PageUserPrice)) || (string.IsNullOrEmpty(this.PageSupportPrice)) || (string.IsNullOrEmpty(this.PageUserPlan)))
                {
                    this.Response.Redirect("GCEPlan.aspx"); 
                }
                else
                {


                    try
                    {
                        // A value that does not parse throws FormatException, and the catch below
                        // redirects to plan selection instead of showing a broken summary.
                        double price1 = double.Parse(this.PageUserPrice);
                        double price2 = double.Parse(this.PageSupportPrice);
                        int plan = int.Parse(this.PageUserPlan);


                        ProductDesc.Text = "Tallanor Cloud Enterprise";
                        ProductLine1.Text = this.PageUserPlan + " User License";

                        ProductLine2Memo.Text = "First Year Standard Support Included";


                        if (this.PageAutoRenewSupport)
                            ProductLine2.Text = "Auto Rrenew Standard Support Plan";
                        else
                            ProductLine2.Text = "NO Auto Rrenew Standard Support Plan";


                        // Both prices are per user and are multiplied by the seat count: price1
                        // 10, price2 2.5 and plan 5 give (10 + 2.5) * 5 = 62.5, shown as
                        // "US$62.5".
                        AfterTrial.Text = "US$" + (price1 + price2) * plan;

                        // The invoice number is a fixed prefix followed by the current tick count.
                        InvNo = "TALLANOR" + System.DateTime.Now.Ticks.ToString();



                        //also the Name On Card and Default Values
                        NameOnCard.Text = this.PageFirstName + " " + this.PageLastName;



                        CountryList.Text = "US"; 


                        

                        string month = System.DateTime.Now.Month.ToString();
                        // Pads single-digit months so the value matches the two-digit items in
                        // ExpMonth, for example month 3 becomes "03".
                        if (month.Length == 1)
                        {
                            month = "0" + month; 
                        }


                        ExpMonth.SelectedValue = month;
                        // The year item is the two-digit year, the current year minus 2000.
                        // Setting a SelectedValue that is not in the list throws, which also lands
                        // in the redirecting catch.
                        ExpYear.SelectedValue = (System.DateTime.Now.Year - 2000).ToString(); 
                    }
                    catch (Exception)
                    {
                        this.Response.Redirect("GCEPlan.aspx");
                    }
                }
            }
        }

        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            // Runs the required-field validators; returning on failure leaves the page as it is so
            // their messages are shown.
            Page.Validate();


            if (Page.IsValid == false)
            {
                return; 
            }

            // Checked again because this click arrives on a later request, and the parse below
            // needs all three values.
            if ((string.IsNullOrEmpty(this.PageUserPrice)) || (string.IsNullOrEmpty(this.PageSupportPrice)) || (string.IsNullOrEmpty(this.PageUserPlan)))
            {
                this.Response.Redirect("GCEPlan.aspx");
                return;
            }


            try
            {
                double price1 = double.Parse(this.PageUserPrice);
                double price2 = double.Parse(this.PageSupportPrice);
                int plan = int.Parse(this.PageUserPlan);

                DaysToTry = 1;



                // A non-empty second address line is joined to the first with " , ".
                string address = AddrLine1.Text.Trim();
                if (string.IsNullOrEmpty(AddrLine2.Text.Trim()) == false)
                {
                    address = address + " , " + AddrLine2.Text.Trim();
                }

                // The two calls differ only in the last amount: price2 * plan when auto-renew is
                // on, otherwise 0.99. Expiry is month text followed by year text, for example "03"
                // and "27" give "0327".
                user.Result r = null;
                //Create Recurring Profile
                if (PageAutoRenewSupport )
                    r = user.GladEntProfile.CreateGCERecurringProfile(this.NameOnCard.Text, this.PageEmail, address,
                        this.AddrState.Text.Trim(), this.AddrCity.Text.Trim(), this.ZipCode.Text, this.PhoneNo.Text.Trim(),
                         this.CountryList.Text, this.CardNo.Text.Trim(), this.CVNo.Text, this.ExpMonth.Text + this.ExpYear.Text, (price1 + price2) * plan, price2 * plan); 
                else
                    r = user.GladEntProfile.CreateGCERecurringProfile(this.NameOnCard.Text, this.PageEmail, address,
                        this.AddrState.Text.Trim(), this.AddrCity.Text.Trim(), this.ZipCode.Text, this.PhoneNo.Text.Trim(),
                         this.CountryList.Text, this.CardNo.Text.Trim(), this.CVNo.Text, this.ExpMonth.Text + this.ExpYear.Text, (price1 + price2) * plan, 0.99);



                // A null result and an unsuccessful result both stop here with a message; only the
                // second includes the returned reason.
                if (r == null)
                {
                    ErrorMsg.Text = "Failed to validate"; 
                    return; 
                }

                if (r.Success == false)
                {
                    ErrorMsg.Text = "Failed to validate:" + r.Reason; 

                    return; 
                }


                //Update Cluster Setting
                this.PaypalProfileId = r.Context;
                // The profile id is stored as a group setting, and the plan is stored under the
                // session's domain id. new Guid throws FormatException if SessionDomainId is not a
                // valid Guid string.
                user.ClusterSettings.AddOrUpdateSetting("ent_profileid", PaypalProfileId, "group_policy");
                user.ClusterSettings.AddOrUpdateUserSetting(new Guid( this.SessionDomainId), "UserPlan", this.PageUserPlan, "acct_info");



                
                // Response.Redirect ends the request by throwing ThreadAbortException; the catch
                // below receives it, but the runtime rethrows it, so the redirect still takes
                // place.
                if (string.IsNullOrEmpty(CurrentPanelSrc) == true)
                    this.Response.Redirect("/portal/WebAppPage.aspx");
                else
                {
                    CurrentPanelSrc = ""; 
                    this.Response.Redirect("/management/WebAppPage.aspx"); 
                }


            }
            catch (Exception err)
            {

            }
            

        }

        /// <summary>
        /// Leaves checkout without charging, using the same destination rule as a successful
        /// purchase.
        /// </summary>
        protected void LinkButton2_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(CurrentPanelSrc) == true)
                this.Response.Redirect("/portal/WebAppPage.aspx");
            else
            {
                CurrentPanelSrc = "";
                this.Response.Redirect("/management/WebAppPage.aspx"); 
            }
        }

        protected void LinkButton4_Click(object sender, EventArgs e)
        {
              //Start Trial
            string salt = System.DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);

            // The timestamp uses the sortable "s" format with invariant culture before it is
            // encrypted and stored as the "cluster_info" group setting.
            string encryptedSalt = user.AccessTicket.Encrypt(salt, 1);

            user.ClusterSettings.AddOrUpdateSetting("cluster_info", encryptedSalt, "group_policy");


            this.Response.Redirect("CommitPage.aspx");

        }

        /// <summary>
        /// Returns to plan selection.
        /// </summary>
        protected void LinkButton3_Click(object sender, EventArgs e)
        {
            this.Response.Redirect("GCEPlan.aspx");
        }
    }
}
