/*
 * Lets a signed-in user ask to close their account, with a required comment. The button handler
 * deactivates the payment profile through GladPayProfileMgr. Only when that call returns an empty
 * value does it email the comment, with a subject chosen by product edition and account type, and
 * then redirect to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using user; 

namespace WelreTor
{
    public partial class CloseAccount : WebAppBasePage 
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsValidSession)
            {
                Logout(); 
                return;
            }

            if (this.Page.IsPostBack == true)
                return;
        }
        
        protected void AddUserAclNow_Click(object sender, EventArgs e)
        {
            // Cleared first so that a message left from an earlier click does not stay on the
            // page.
            ErrorMsg.Text = "";

            if (String.IsNullOrEmpty(Feedback.Text) == true)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("CloseAccount_AddUserAclNow_Click_please_fill_in_your_comments");
                return; 
            }

            // A null or empty return is treated as success; any other value leads to the failure
            // message at the end.
            String subscriptionId = GladPayProfileMgr.DeactiveProfile(PaypalProfileId);
            if(String.IsNullOrEmpty(subscriptionId)==true)
            {
                //Send email to us that the user wants to close the account                
                if (String.Compare(SessionProductEdition, "team", true) != 0)
                {
                    // String.Compare with ignoreCase true sends any casing of "team" to the else
                    // branch; every other edition puts its own name at the start of the subject.
                    EmailUtils.SendCustomerEmail(Guid.Empty, "feedback@vendor.example", SessionProductEdition + ":Account Close Request :" + AccountEmail + "(" + SessionFullName + ")", Feedback.Text, false, null, null); 
                }
                else
                {
                    if (IsPersonalAccount == true)
                        EmailUtils.SendCustomerEmail(Guid.Empty, "feedback@vendor.example", "Personal Account Close Request :" + AccountEmail + "(" + SessionFullName + ")", Feedback.Text, false, null, null);
                    else if (IsBizAccount == true)
                        EmailUtils.SendCustomerEmail(Guid.Empty, "feedback@vendor.example", "Biz Account Close Request :" + AccountEmail + "(" + SessionFullName + ")", Feedback.Text, false, null, null);
                    else
                        EmailUtils.SendCustomerEmail(Guid.Empty, "feedback@vendor.example", "Account Close Request :" + AccountEmail + "(" + SessionFullName + ")", Feedback.Text, false, null, null);
                }

                Response.Redirect("LoginPage.aspx");
            }
            else
                ErrorMsg.Text = (string)GetLocalResourceObject("CloseAccount_AddUserAclNow_Click_Failed_to_close_the_account");
        }
    }
}
