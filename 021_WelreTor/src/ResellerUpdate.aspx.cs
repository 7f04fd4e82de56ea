/*
 * Lets a user view and edit one reseller record, or create a new one, through a web form. On the
 * first load, Page_Load reads the companyid query value, stores it in HiddenFieldCompanyId and
 * fills the form from the matching xaf_Resellers row. On submit, btnRegister_Click uses that
 * hidden id to pick the path: an empty id inserts a new reseller, a known id updates that row, and
 * an id with no row does nothing. After saving, it redirects to a page that closes the window.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using user;

namespace WelreTor
{
    public partial class ResellerUpdate : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first GET, so the values a user edits are not overwritten from the
            // database on postback.
            if (Page.IsPostBack == false)
            {
                string companyIdStr = Request.QueryString["companyid"];
                this.btnRegister.Text = "Update";
                // The raw query value is stored before it is checked, so a missing companyid
                // leaves the field empty, and the button then inserts a new reseller.
                this.HiddenFieldCompanyId.Value = companyIdStr;

                if (string.IsNullOrEmpty(companyIdStr) == true)
                {
                    this.ErrorMsg.Text = "Invalid parameter";
                    return;
                }

                try
                {
                    // A malformed id makes the Guid constructor throw, and the catch below shows
                    // "Invalid parameter".
                    Guid pid = new Guid(companyIdStr);
                    using (DataClassesResellerDataContext db = new DataClassesResellerDataContext())
                    {
                        var res = from p in db.xaf_Resellers 
                                  where p.CompanyId == pid                              
                                  select p;

                        // If several rows share the id, only the first fills the form.
                        if (res != null && res.Any())
                        {
                            xaf_Reseller reseller = res.First();

                            this.Company.Text = reseller.CompanyName;
                            this.ContactName.Text = reseller.ContactName;
                            this.Address1.Text = reseller.Address1;
                            this.Address2.Text = reseller.Address2;
                            this.City.Text = reseller.City;
                            this.State.Text = reseller.State;
                            this.ZipCode.Text = reseller.ZipCode;
                            this.Country.Text = reseller.Country;
                            this.Phone.Text = reseller.Phone;
                            this.Fax.Text = reseller.Fax;
                            this.Url.Text = reseller.Url;

                            this.UserLineField.Text = "" + reseller.UserLine;
                            this.StorageLineGB.Text = "" + reseller.StorageLine;

                            // Replaces the raw query text with the Guid's canonical string form.
                            this.HiddenFieldCompanyId.Value = reseller.CompanyId.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.ErrorMsg.Text = "Invalid parameter";
                }

            }
        }

        protected void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                using (DataClassesResellerDataContext db = new DataClassesResellerDataContext())
                {
                    bool isUpdate = false; xaf_Reseller reseller = null;

                    // A non-empty hidden id means an update; an empty one creates a new entity.
                    if (string.IsNullOrEmpty(this.HiddenFieldCompanyId.Value) == false)
                    {
                        Guid CompanyGuid = new Guid(this.HiddenFieldCompanyId.Value);
                        var res = from p in db.xaf_Resellers
                                  where p.CompanyId == CompanyGuid
                                  select p;

                        if (res != null && res.Any())
                        {
                            reseller = res.First();
                            isUpdate = true;
                        }
                        else reseller = null;
                    }
                    else
                        reseller = new xaf_Reseller();

                    // An id that matches no row exits without saving, showing no message and not
                    // redirecting.
                    if (reseller == null) return;

                    if (isUpdate == false)
                        reseller.CompanyId = Guid.NewGuid();

                    reseller.CompanyName = this.Company.Text.Trim();
                    reseller.ContactName = this.ContactName.Text.Trim();
                    reseller.Address1 = this.Address1.Text.Trim();
                    reseller.Address2 = this.Address2.Text.Trim();
                    reseller.City = this.City.Text.Trim();
                    reseller.State = this.State.Text.Trim();
                    reseller.ZipCode = this.ZipCode.Text.Trim();
                    reseller.Country = this.Country.Text.Trim();
                    reseller.Phone = this.Phone.Text.Trim();
                    reseller.Fax = this.Fax.Text.Trim();
                    reseller.Url = this.Url.Text.Trim();
                    // Creation date, approval and level are set only on insert, so updates keep
                    // the stored values.
                    if (isUpdate == false)
                    {
                        reseller.CreateDate = DateTime.Now;
                        reseller.IsApproved = true;
                        reseller.ResellerLevel = 1;
                    }
                    // Sets a fallback first, so input that will not parse keeps it: "abc" or ""
                    // stores 10, while "25" stores 25.
                    reseller.UserLine = 10;
                    try
                    {
                        reseller.UserLine = int.Parse(UserLineField.Text);
                    }
                    catch (Exception ex)
                    {
                        ;
                    }

                    // Same fallback pattern: non-numeric storage input stores 100.
                    reseller.StorageLine = 100;
                    try
                    {
                        reseller.StorageLine = int.Parse(this.StorageLineGB.Text);
                    }
                    catch (Exception ex)
                    {
                        ;
                    }

                    // Only new entities need queuing; changes to a fetched row are tracked by the
                    // data context and written by SubmitChanges.
                    if (isUpdate == false)
                        db.xaf_Resellers.InsertOnSubmit(reseller);
                    db.SubmitChanges(); db.Dispose(); 

                    Response.Redirect("/portal/CloseWin.htm");
                }
            }
            catch (Exception ex)
            {
                // Shows the error text in the form, for example the format error from a malformed
                // hidden id.
                ErrorMsg.Text = ex.Message;
            }
        }
    }
}
