/*
 * Shows the installed package license, or a form to request one, and turns the form into a Base64
 * license request string. On first load, a license with a non-zero UserLine fills the read-only
 * fields and the used-user total. Otherwise the form is prefilled with the organisation, the email
 * and a user count of at least 3, taken from the summed team plans. The generate button checks the
 * form and puts GenerateFile's output into LRF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor
{
    public partial class PackageLicense : BasePage
    {
        /// <summary>
        /// Reads the flag set on first load from ViewState, so it survives postbacks. It is false
        /// if it was never stored.
        /// </summary>
        public bool InCS { 
            get{
                if (ViewState["InCs"] == null)
                    return false;

                return (bool)ViewState["InCs"];
            } 
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                 string cs = Request.QueryString["g"];
                 ViewState["InCs"] = false;
                 // Only the exact query value "1" for "g" sets the flag; anything else leaves it
                 // false.
                 if(!String.IsNullOrEmpty(cs) && String.Compare (cs, "1")==0)
                 {
                     ViewState["InCs"] = true;
                 }

                Company.Text = PageOrgName;

                user.TallanorLicense Lic = user.TallanorCloud.GetInstalledLic();

                if (Lic != null && Lic.UserLine != 0)
                {
                    PanelLicenseInfo.Visible = true;
                    LabelInformation.Text = "This package is licensed with the following information";
                    LabelInformation.Font.Bold = true;

                    Company.Text = Lic.CompanyName;                   
                    TextBoxEmail.Text = Lic.Email;
                    SetUserCount.Text = "" + Lic.UserLine;
                    TextBoxStorageLine.Text = "" + Lic.StorageLine;

                    // The create time is shown as stored. The expire and grant ticks are converted
                    // with ToLocalTime, which treats these unspecified-kind values as UTC.
                    TextBoxCreateTime.Text = new DateTime(Lic.CreateTimeTick).ToString();
                    TextBoxExpireTime.Text = new DateTime(Lic.ExpireTimeTick).ToLocalTime().ToString();
                    TextBoxGrantTime.Text = new DateTime(Lic.GrantTimeTick).ToLocalTime().ToString();

                    TextBoxLicense.Text = "(This package is properly licensed)";

                    ButtonGenerate.Text = "Renew/Change License";
                    LabelUsed.Text = "Total Licensed User Count Used:"+ GetUserPlan();
                }
                else
                {
                    PanelLicenseInfo.Visible = false;
                    LabelInformation.Text = "Please license this package by filling in the user count and send the license request to your vendor";
                    LabelInformation.Font.Bold = true;

                    Company.Text = PageOrgName;
                    TextBoxEmail.Text = PageEmail;

                    ButtonGenerate.Text = "Request License File";
                    
                    int ToTalCount = GetUserPlan();

                    // The suggested count is never below 3: a total of 2 shows 3 and 7 shows 7. A
                    // failed team load returns -1, which also shows 3.
                    if (ToTalCount > 3)
                    {
                        SetUserCount.Text = "" + ToTalCount;
                    }
                    else
                    {
                        SetUserCount.Text = "" + 3;
                    }
                }
            }
        }

        /// <summary>
        /// Sums UserPlan over all teams. A value that does not parse counts as 0 because TryParse
        /// sets it to 0. A null team list sets an error and returns -1.
        /// </summary>
        private int GetUserPlan()
        {
            List <user.GladTeam > Teams =  user.GladTeamsManager.GetAllTeams();
            if(Teams==null)
            {
                ErrorMsg.Text = "Failed to load tenant list";

                return -1;
            }

            int Total = 0;
            foreach(user.GladTeam One in Teams)
            {
                int UserPlan = 0;
                int.TryParse(One.UserPlan, out UserPlan);

                Total += UserPlan;
            }

            return Total;
        }


        protected void ButtonGenerate_Click(object sender, EventArgs e)
        {
            user.TallanorLicense GL = new user.TallanorLicense();

            GL.CompanyName = Company.Text;
            GL.Email = TextBoxEmail.Text;
            // The email check only requires a non-empty value containing both '@' and '.'.
            if(String.IsNullOrEmpty(GL.Email)|| !GL.Email.Contains("@") || !GL.Email.Contains("."))
            {
                ErrorMsg.Text = "Invalid Email format";
                return;
            }

            try
            {
                GL.UserLine = int.Parse(SetUserCount.Text);
            }
            catch (Exception exp)
            {
                ErrorMsg.Text = "User Line needs to be an integer (" + exp.Message + ")";
                return;
            }

            // The extra count is optional, and text that does not parse leaves it at 0.
            // SetUserCount 10 with MoreCount 5 gives 15.
            int More = 0;
            try
            {
                More = int.Parse(MoreCount.Text);
            }
            catch (Exception)
            { }

            GL.UserLine += More;

            try
            {
                GL.StorageLine = int.Parse(TextBoxStorageLine.Text.Trim());
            }
            catch (Exception exp)
            {
                ErrorMsg.Text = "Storage Line needs to be an integer (" + exp.Message + ")";
                return;
            }

            // GenerateFile reads the fields again itself and returns an empty string if the user
            // count does not parse.
            LRF.Text = GenerateFile();
        }

        protected string GenerateFile()
        {
            user.TallanorLicense GL = new user.TallanorLicense();

            GL.CompanyName = Company.Text;
            GL.Email = TextBoxEmail.Text;  
            // A new timestamp and pkid on every call make each generated request distinct.
            GL.CreateTimeTick =  DateTime.Now.Ticks;
            GL.pkid = Guid.NewGuid().ToString("N");

            try
            {
                GL.UserLine = int.Parse(SetUserCount.Text);
            }
            catch (Exception exp)
            {
                ErrorMsg.Text = "User Line needs to be an integer (" + exp.Message + ")";
                return "";
            }

            // The generated file always uses a storage line of 20000, whatever the storage box
            // holds.
            GL.StorageLine = 20000;

            int More = 0;
            try
            {
                More = int.Parse(MoreCount.Text);
            }
            catch (Exception )
            { }

            GL.UserLine += More;
            GL.Version = 1;
            GL.PackageId = user.TallanorLicense.GetPackageId();

            return GL.ToBase64String();
        }

        protected void LinkButtonImport_Click(object sender, EventArgs e)
        {
            Response.Redirect("PackageLicenseImport.aspx");
        }

        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            Response.Redirect("compactcheckout.aspx");
        }
    }
}
