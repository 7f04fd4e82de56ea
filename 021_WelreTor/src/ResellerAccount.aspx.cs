/*
 * Lets a session that passes IsValidRSession view and edit the xaf_Resellers record matched by
 * PageCompanyId. Page_Load fills the form once and puts the record's company id in a hidden field.
 * btnRegister_Click saves only when that field is set and the record is found again. It then
 * writes the trimmed form values and a hashed password in one SubmitChanges.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using user;

namespace WelreTor
{
    public partial class ResellerAccount : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without IsValidRSession, both token cookies are emptied before the redirect to
            // login.
            if (IsValidRSession == false)
            {
                SetDomainCookie("y-glad-token", "");
                SetDomainCookie("y-glad-rtoken", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            if (Page.IsPostBack == false)
            {
                try
                {
                    using (DataClassesResellerDataContext dc = new DataClassesResellerDataContext())
                    {

                        // Selects the rows for this page's company; only the first is used.
                        var query = from p in dc.xaf_Resellers
                                    where p.CompanyId == PageCompanyId
                                    select p;

                        if (query != null && query.Any() == true)
                        {
                            xaf_Reseller firstItem = query.First();

                            Company.Text = firstItem.CompanyName;
                            ContactName.Text = firstItem.ContactName;
                            Address1.Text = firstItem.Address1;
                            Address2.Text = firstItem.Address2;
                            City.Text = firstItem.City;
                            State.Text = firstItem.State;
                            ZipCode.Text = firstItem.ZipCode;
                            Country.Text = firstItem.Country;
                            Phone.Text = firstItem.Phone;
                            Fax.Text = firstItem.Fax;
                            Url.Text = firstItem.Url;
                            Email.Text = firstItem.Email;

                            
                            // A non-empty hidden id later tells btnRegister_Click that a record
                            // was loaded.
                            HiddenFieldCompanyId.Value = firstItem.CompanyId.ToString();
                    
                        }
                        
                    }
                }
                catch (Exception)
                {
                    // Any exception raised while querying or filling the form shows this fixed
                    // text instead of its own message.
                    ErrorMsg.Text = "Invalid parameter";
                    return;
                }
            }
        }

        protected void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                using (DataClassesResellerDataContext dc = new DataClassesResellerDataContext())
                {
                    Boolean userExists = false;

                    xaf_Reseller resellerObj = null;

                    // The lookup still uses PageCompanyId; the hidden field only decides whether
                    // to look.
                    if (String.IsNullOrEmpty(HiddenFieldCompanyId.Value) == false)
                    {      
                        var query = from p in dc.xaf_Resellers
                                    where p.CompanyId == PageCompanyId
                                    select p;

                        if (query != null && query.Any())
                        {
                            resellerObj = query.First();
                            userExists = true;
                        }
                        else
                        {
                            resellerObj = null;
                        }

                    }

                    // With no loaded record the click returns without a message and without
                    // creating a record.
                    if (resellerObj == null)
                    {
                        return;
                    }

                    resellerObj.CompanyName = Company.Text.Trim();
                    resellerObj.ContactName = ContactName.Text.Trim();
                    resellerObj.Address1 = Address1.Text.Trim();
                    resellerObj.Address2 = Address2.Text.Trim();
                    resellerObj.City = City.Text.Trim();
                    resellerObj.State = State.Text.Trim();
                    resellerObj.ZipCode = ZipCode.Text.Trim();
                    resellerObj.Country = Country.Text.Trim();
                    resellerObj.Phone = Phone.Text.Trim();
                    resellerObj.Fax = Fax.Text.Trim();
                    resellerObj.Url = Url.Text.Trim();
                    resellerObj.Email = Email.Text.Trim();
                    // Keeps a lowercased copy of the trimmed email, e.g. "Sales@X" gives
                    // "sales@x".
                    resellerObj.EmailLowerCase = resellerObj.Email.ToLower();

                    // The trimmed password is hashed with MD5 into hex text. It replaces the
                    // stored password on every save, so the form must carry it each time.
                    String passwordEnc = FormsAuthentication.HashPasswordForStoringInConfigFile(Password.Text.Trim(), "MD5");
                    resellerObj.Password = passwordEnc;
            
                    // All field changes reach the database in this one call. Any exception here or
                    // above shows its message in ErrorMsg.
                    dc.SubmitChanges();
                    dc.Dispose();
                } 
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = ex.Message;
            }
        }
    }
}
