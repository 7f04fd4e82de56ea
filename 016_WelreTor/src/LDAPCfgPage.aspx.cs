/*
 * Admin page that edits one configuration's directory-server sign-in settings, kept in cluster
 * settings under the "ldap" group. On first load it takes the target id from the query string or
 * the session's domain, decrypts the stored endpoint string, and fills the form from its
 * newline-separated fields plus separate flag settings. Saving verifies the connection, encrypts
 * the fields and stores them, then stores the flags and redirects. The other handlers redirect on
 * cancel, switch field enablement, or store one flag at once.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace WelreTor
{
	public class LDAPCfgPage : WebAppBasePage
	{
		protected Localize Localize1;
		protected Label ErrorMsg;
		protected CheckBox UseLDAP;
		protected RequiredFieldValidator RequiredFieldValidator1;
		protected TextBox LDAPSvr;
		protected CheckBox LDAPS;
		protected RequiredFieldValidator RequiredFieldValidator2;
		protected TextBox UserName;
		protected RequiredFieldValidator RequiredFieldValidator3;
		protected TextBox Password;
		protected RequiredFieldValidator RequiredFieldValidator4;
		protected TextBox Domain;
		protected TextBox ScopeOU;
		protected CheckBox sAMAccountNameFirst;
		protected CheckBox RecursiveGroupCheck;
		protected CheckBox ForestRoot;
		protected CheckBox NoUserAutoCreation;
		protected CheckBox AllowGC;
		protected Button Button1;
		protected Button Button2;
		/// <summary>
		/// These hidden fields carry the query-string values across postbacks, because the click
		/// handlers read them rather than Request.QueryString.
		/// </summary>
		protected HiddenField CancelMode;
		protected HiddenField ConfigId;

		protected void Page_Load(object sender, EventArgs e)
		{
			WebAppPanel webapp = Master as WebAppPanel;

			if (webapp != null)
				webapp.style = "";

			// The session check runs before the admin check, and each failure returns so nothing
			// below runs.
			if (IsValidSession == false)
			{
				Logout();
				return;
			}


			if (SessionIsAdmin == false || AllowMMC() == false)
			{
				Response.Redirect("/namespace/index.htm");
				return;
			}

			// Only the first request fills the form; on postback the controls keep their posted
			// values, which a refill would overwrite.
			if (Page.IsPostBack == false)
			{

                string cancel = Request.QueryString["c"];

                if (string.IsNullOrEmpty(cancel) == false)
                {
                    CancelMode.Value = cancel;
                }

                string ConfigIdStr = Request.QueryString["g"];

                if (string.IsNullOrEmpty(ConfigIdStr))
                    ConfigIdStr = base.SessionDomainId;

                ConfigId.Value = ConfigIdStr;

                // new Guid throws FormatException for a value that is not a GUID, so a malformed g
                // parameter fails the page.
                string setting = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigId.Value), "sAMAccountNameFirst", "ldap");
                // The comparison ignores case, so the "True" written by bool.ToString in the save
                // path matches.
                if (string.IsNullOrEmpty(setting) == false && String.Compare(setting, "true", true) == 0)
                {
                    sAMAccountNameFirst.Checked = true;
                }

				string encrypted = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigIdStr), "ldap_endpoint", "ldap");

				// With no stored endpoint, LDAP counts as off, and returning here skips the flag
				// settings below.
				if (string.IsNullOrEmpty(encrypted))
				{
					UseLDAP.Checked = false;
					LDAPSvr.Enabled = false;
					UserName.Enabled = false;
					Domain.Enabled = false;
					ScopeOU.Enabled = false;
					LDAPS.Enabled = false;
					return;
				}

				LDAPS.Enabled = true;

				try
				{
					// If decryption fails, the form stays partly filled and the page returns
					// without a message.
					encrypted = user.AccessTicket.Decrypt(encrypted, 1);
				}
				catch (Exception)
				{
					return;
				}

				// Example: "svr\nadmin\npw\ncorp\nTrue\nOU=x" splits into 6 tokens: server, user,
				// password, domain, secure flag and scope.
				string[] tokens = encrypted.Split('\n');

				// Fewer than 4 tokens leaves the LDAP fields empty and skips the flags below.
				if (tokens.Length < 4)
					return;

				LDAPSvr.Text = tokens[0];
				UserName.Text = tokens[1];
				// Token 2 holds the password and is not copied back into the form.
				Domain.Text = tokens[3];

				UseLDAP.Checked = true;

				// The 5th and 6th tokens are optional; the save path appends the scope only when
				// it is non-empty.
				if (tokens.Length >= 5)
				{
					if (String.Compare(tokens[4], "true", true) == 0)
						LDAPS.Checked = true;
				}

                if (tokens.Length >= 6)
                {
                    this.ScopeOU.Text = tokens[5];
                }


				string TryGCStr = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigIdStr), "TryGC", "ldap");

				if (string.IsNullOrEmpty(TryGCStr) == false && String.Compare(TryGCStr, "true", true) == 0)
					AllowGC.Checked = true;

                string ForestRootStr = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigIdStr), "ForestRoot", "ldap");

                if (string.IsNullOrEmpty(ForestRootStr) == false && String.Compare(ForestRootStr, "true", true) == 0)
                    ForestRoot.Checked = true;

                string RecursiveGroupCheckStr = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigIdStr), "RecursiveGroupCheck", "ldap");

                // Unlike the other flags, this one is also cleared when the setting is missing or
                // not "true".
                if (string.IsNullOrEmpty(RecursiveGroupCheckStr) == false && String.Compare(RecursiveGroupCheckStr, "true", true) == 0)
                    RecursiveGroupCheck.Checked = true;
                else
                    RecursiveGroupCheck.Checked = false;

                string NoUserAutoCreationStr = user.ClusterSettings.GetSingleUserSetting(new Guid(ConfigIdStr), "NoUserAutoCreation", "ldap");

                if (string.IsNullOrEmpty(NoUserAutoCreationStr) == false && String.Compare(NoUserAutoCreationStr, "true", true) == 0)
                    NoUserAutoCreation.Checked = true;

            }
            // This runs on postbacks too, as well as on first loads that get past the early
            // returns above.
            if (user.TallanorCloud.IsServiceProviderPackage())
                NoUserAutoCreation.Visible = false;
        }
       

        protected void Button1_Click(object sender, EventArgs e)
		{	
			// Turning LDAP off skips validation, removes the endpoint and resets both user-manager
			// settings to "default". The page stays open with the success message.
			if (UseLDAP.Checked == false)
			{
				ErrorMsg.Text = GetLocalResourceObject("LDAPCfgPage_Button1_Click_Changes_applied_successfully") as string;
				user.ClusterSettings.DeleteUserSetting(new Guid(ConfigId.Value), "ldap_endpoint", "ldap", null);

                user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "team_usermgr", "default", "ldap");
                user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "group_usermgr", "default", "ldap");
				return;
			}

			// This is the check for asp validators (server side validation)
            this.Page.Validate("Setting");	
			// Only validators in the "Setting" group are checked here.
			if (this.Page.IsValid == false)
			{
				return;
			}

			string error = "";
			string Domain_ = Domain.Text;

			// Domain_ is passed by ref so the check can rewrite the domain; the result is put back
			// into the form before it is encrypted.
			if (user.GladLDAP.VerifyAccountSetting(LDAPS.Checked, LDAPSvr.Text, UserName.Text, Password.Text, ref Domain_, ScopeOU.Text, ForestRoot.Checked, out error) == false)
			{
				ErrorMsg.Text = GetLocalResourceObject("LDAPCfgPage_Button1_Click_Configuration_can_not_be_verified") +  error;
				return;
			}

			Domain.Text = Domain_;
			
			try
			{
				// The layout must match the parse in Page_Load: server, user, password, domain,
				// secure flag, then an optional scope.
				string newEncryptValue = LDAPSvr.Text + "\n" + UserName.Text + "\n" + Password.Text + "\n" + Domain.Text + "\n" + LDAPS.Checked.ToString();

                if (string.IsNullOrEmpty(ScopeOU.Text) == false)
                    newEncryptValue = newEncryptValue + "\n" + ScopeOU.Text;

                // The flag settings are saved only when the endpoint write returns true.
                if (user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "ldap_endpoint",
					user.AccessTicket.Encrypt(newEncryptValue, 1), "ldap"))
				{
					// User management is switched to LDAP only for an installed app that is not a
					// service-provider package.
					if ((user.TallanorCloud.IsInstalledApp()) && (user.TallanorCloud.IsServiceProviderPackage() == false))
					{
                        user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "team_usermgr", "LDAP", "ldap");
                        user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "group_usermgr", "LDAP", "ldap");

					}
                    user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "TryGC", AllowGC.Checked.ToString(), "ldap");
                    user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "ForestRoot", ForestRoot.Checked.ToString(), "ldap");
                    user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "RecursiveGroupCheck", RecursiveGroupCheck.Checked.ToString(), "ldap");
                    user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "NoUserAutoCreation", NoUserAutoCreation.Checked.ToString(), "ldap");

                    if (string.IsNullOrEmpty(CancelMode.Value))
                        Response.Redirect("LDAPUser.aspx");
                    else
                        Response.Redirect("CloseWin.htm");
				}
				else
				{
					ErrorMsg.Text = GetLocalResourceObject("LDAPCfgPage_Button1_Click_Failed_to_save") as string;
				}

			}
			catch (Exception ex)
			{
				// Errors such as a bad ConfigId or a failed encrypt or write are shown together
				// with the exception message.
				ErrorMsg.Text = GetLocalResourceObject("LDAPCfgPage_Button1_Click_Failed_to_save") + " : " + ex.Message;
			}
		}

		protected void Button2_Click(object sender, EventArgs e)
		{
            if (string.IsNullOrEmpty(CancelMode.Value))
                Response.Redirect("LDAPUser.aspx");
            else
                Response.Redirect("CloseWinCancel.htm");
		}

		/// <summary>
		/// Enables or disables the connection fields to match the checkbox. The password box is not
		/// in this list.
		/// </summary>
		protected void UseLDAP_CheckedChanged(object sender, EventArgs e)
		{
			if (UseLDAP.Checked == true)
			{
				LDAPSvr.Enabled = true;
				UserName.Enabled = true;
				Domain.Enabled = true;
				ScopeOU.Enabled = true;
				LDAPS.Enabled = true;
			}
			else
			{
				LDAPSvr.Enabled = false;
				UserName.Enabled = false;
				Domain.Enabled = false;
				ScopeOU.Enabled = false;
				LDAPS.Enabled = false;
			}
		}

        /// <summary>
        /// Saves immediately on its own postback, apart from the save button. Unchecking deletes
        /// the setting instead of storing "false", and Page_Load reads a missing setting as
        /// unchecked.
        /// </summary>
        protected void sAMAccountNameFirst_CheckedChanged(object sender, EventArgs e)
        {
            if (sAMAccountNameFirst.Checked == true)
            {
                user.ClusterSettings.AddOrUpdateUserSetting(new Guid(ConfigId.Value), "sAMAccountNameFirst", "true", "ldap");
            }
            else
            {
                // Remove
                user.ClusterSettings.DeleteUserSetting(new Guid(ConfigId.Value), "sAMAccountNameFirst", "ldap", null);
            }
        }

    }
}
