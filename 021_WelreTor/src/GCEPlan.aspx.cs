/*
 * Collects a user-count order for a plan and hands it to CompactCheckout.aspx through page-level
 * properties. On first load, the user plans of all teams are summed into a minimum user count of
 * at least 3, and the user and support prices are shown. On continue, the terms box must be
 * checked. SetPlanInfo then adds the entered extra users to that minimum and stores the total and
 * the auto-renew choice before the redirect.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using user;
using System.Collections.Generic;

namespace WelreTor
{
    public partial class GCEPlan : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.Page.IsPostBack)
                return;

            UserCount.Text = "0";

            int count = GetUserPlan();

            // A value of -1 means the team list failed to load; the error is already shown and
            // prices are not fetched.
            if (count == -1)
                return;

            
            // For example, teams whose plans total 1 user show a minimum of 3.
            if (count < 3)
                count = 3;

            MinimalUserCount.Text = "" + count;

            try
            {
                GCEPlanResult plan = GladEntProfile.GetGCEPrice();

                if (plan.Success)
                {
                    UserPricePlan.Text = "" + plan.UserPrice;
                    SuppportPlan.Text = "" + plan.SupportPrice;

                    // The displayed prices are copied into PageUserPrice and PageSupportPrice for
                    // use beyond this form.
                    PageUserPrice = UserPricePlan.Text;
                    PageSupportPrice = SuppportPlan.Text;
                }
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = "Failed to get price plan:" + ex.Message;
            }
        }

        private int GetUserPlan()
        {
            List<GladTeam> result = GladTeamsManager.GetAllTeams();

            if (result == null)
            {
                ErrorMsg.Text = "Failed to load tenant list";
                return -1;
            }

            int cur = 0;
            int value = 0;
            foreach (GladTeam team in result)
            {
                value = 0;
                // An empty or non-numeric UserPlan counts as 0 because TryParse leaves value at 0,
                // so plans "5", "x" and "2" sum to 7.
                int.TryParse(team.UserPlan, out value);
                
                cur += value;
            }

            return cur;
        }

        /// <summary>
        /// Requires UserCount to be a non-negative integer, resetting it to "0" with an error
        /// otherwise. The total is extra users plus MinimalUserCount, so 4 extra with a minimum of
        /// 3 stores PageUserPlan "7"; on an early return PageUserPlan is left unchanged.
        /// </summary>
        private void SetPlanInfo()
        {
            ErrorMsg.Text = "";
            int userPlan = 2;

            if (String.IsNullOrEmpty(UserCount.Text))
            {
                ErrorMsg.Text = "user count needs to be an integer";
                return;
            }

            int count = 0;
            try
            {
                count = int.Parse(UserCount.Text);

                if (count < 0)
                {
                    ErrorMsg.Text = "Invalid Number Format";
                    UserCount.Text = "0";
                    return;
                }
            }
            catch (Exception )
            {
                UserCount.Text = "0";
                ErrorMsg.Text = "Invalid Number Format";
                return;
            }
                
            try
            {
                int min_user = int.Parse(MinimalUserCount.Text);

                userPlan = int.Parse(UserCount.Text);
                userPlan += min_user;

                PageUserPlan = "" + userPlan;
                PageAutoRenewSupport = Support.Checked;
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = ex.Message;
            }
        }

        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            if (this.CheckBoxTerm.Checked == false)
            {
                ErrorMsg.Text = "";
                this.ErrorMsg2.Text = "Please check the terms of service agreement checkbox below before continue";
                PanelErr2.Visible = true;
                
                return;
            }
            
            
            PanelErr2.Visible = false;

            SetPlanInfo();

            // For the compact enterprise edition the stored total must be at least 3, and a
            // PageUserPlan that does not parse counts as 0 and fails this check.
            if (PageProductEdition == ProductEdition.ENTERPRISE_COMPACT)
            {
                int user_count = 0;
                try
                {
                    int.TryParse(PageUserPlan, out user_count);
                }
                catch (Exception)
                {
                }

                if (user_count < 3)
                {
                    ErrorMsg.Text = "Invalid User Count";
                    return;
                }
            }

            Response.Redirect("CompactCheckout.aspx");
        }
    }
}
