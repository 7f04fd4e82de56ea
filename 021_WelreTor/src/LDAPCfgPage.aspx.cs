/*
 * Lets a signed-in user view, test and save the LDAP connection settings. On first load, Page_Load
 * reads the "ldap_endpoint" meta entry, decrypts it and fills the server, user name and domain
 * boxes. Button1_Click first proves the entered values by binding to the directory. Only then does
 * it store all four values, password included, as one encrypted newline-separated string under
 * that same meta key. Button2_Click leaves the page, and its target depends on the CancelMode
 * hidden field that Page_Load copies from the "c" query parameter.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.DirectoryServices;

using VelteZo;
using user;

namespace WelreTor
{
    public partial class LDAPCfgPage : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A failed session check clears the "y-glad-token" cookie and sends the browser to the
            // login page; return ends the handler after the redirect call.
            if (IsValidSession == false)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            // Fields are filled only on the first GET; on postback the user's edits are kept and
            // the button handlers run instead.
            if (this.Page.IsPostBack == true)
            {
                return;
            }

            UserMgmtLib userMgr = new UserMgmtLib(null);
            // Reading the meta entry uses both a system token for "user_registeradmin" and the
            // caller's own cookie token.
            String system_token_user = user.AccessTicket.GetSystemToken("user_registeradmin");
            userMgr.x_glad_sys_token = system_token_user;
            userMgr.x_glad_token = Request.Cookies["y-glad-token"].Value;

            String cancelMode = Request.QueryString["c"];
            if (!String.IsNullOrEmpty(cancelMode))
            {
                this.CancelMode.Value = cancelMode;
            }

            // A missing, failed or empty lookup leaves the form blank.
            MetaResult mr = userMgr.User_GetMeta(null, "ldap_endpoint" , "ldap");
            if (mr == null || mr.Success == false || mr.MetaList.Count == 0)
            {
                return;
            }

            String origValue = null;

            try
            {
                // A stored value that fails to decrypt is treated like no setting at all.
                origValue = AccessTicket.Decrypt(mr.MetaList[0].Value, user.Constants.EncryptType.AESEncryptType);
            }
            catch (Exception)
            {
                return;
            }

            // The stored text holds server, user, password and domain on four lines, in the order
            // Button1_Click writes them. Fewer than four lines leaves the form blank, and
            // fields[2], the password, is never shown back.
            String[] fields = origValue.Split('\n');

            if (fields.Length < 4)
                return;


            this.LDAPSvr.Text = fields[0];
            this.UserName.Text = fields[1];
            this.Domain.Text = fields[3];
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            this.Page.Validate("Setting");

            if (this.Page.IsValid == false)
            {
                return;
            }


            // NT authentication provider
            try
            {
                // Turns the DNS domain into a distinguished name, e.g. "corp.example.com" becomes
                // "DC=corp,DC=example,DC=com"; the comma goes in only before the second and later
                // parts.
                String domainEntity = "";
                String[] domains = Domain.Text.Split('.');

                int i = 0;
                for (; i < domains.Length; i++)
                {
                    if (domainEntity.Length != 0)
                        domainEntity += ",";

                    domainEntity += "DC=" + domains[i];
                }

                DirectoryEntry de;
                de = null;
                String uri = "LDAP://" + LDAPSvr.Text + "/" + domainEntity;

               de = new DirectoryEntry(uri, UserName.Text, Password.Text);
               // Reading Name makes the DirectoryEntry bind with the given credentials, so a wrong
               // server, domain or login throws here and nothing is saved.
               String test = de.Name;
            }
            catch (Exception hex)
            {
                ErrorMsg.Text = "Configuration can not be verified:" + hex.Message;
                return;
            }


            // Same four-line layout that Page_Load splits on '\n'.
            String text = LDAPSvr.Text + "\n" + UserName.Text + "\n" + Password.Text + "\n" + Domain.Text;
            UserMgmtLib userMgr = new UserMgmtLib(null);
            userMgr.x_glad_token = Request.Cookies["y-glad-token"].Value;

            Result rs = userMgr.User_PutMeta(null, "ldap_endpoint", user.AccessTicket.Encrypt(text, user.Constants.EncryptType.AESEncryptType), "ldap");
            if (rs != null && rs.Success == true)
            {
                ErrorMsg.Text = "Changes applied successfully";
            }
            else
            {
                 if (rs == null)
                    ErrorMsg.Text = "Failed to save";
                else
                    ErrorMsg.Text = "Failed to save:" + rs.Reason;
            }

            return;
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            // An empty CancelMode means the page was opened without "c" and returns to the user
            // page; otherwise it goes to the close-window page.
            if (String.IsNullOrEmpty(CancelMode.Value))
                Response.Redirect("LDAPUserPage.aspx");
            else
                Response.Redirect("CloseWinCancel.htm");
        }
    }
}
