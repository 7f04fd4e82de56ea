/*
 * Shows and saves a domain's group-policy settings on an admin page, reading and writing them as
 * name/value pairs under the "group_policy" category in ClusterSettings, keyed by the session's
 * domain GUID. Page_Load checks the session and admin rights, then fills the controls through
 * LoadPolicy only on the first request. On postback, ApplylNow_Click writes the controls back one
 * setting at a time, stops at the first failed write or bad number, and notifies GladCloudDomain
 * once every write has succeeded. Checkbox values go out as "True"/"False" and come back in
 * through a case-insensitive match on "true", so a saved setting reloads into the same state.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using user;
using System.Runtime.Serialization.Json;
using System.Data.SqlClient;

namespace WelreTor
{
    public partial class GroupPolicyPage : WebAppBasePage
    {
        /// <summary>
        /// Entry point for each request: runs the access checks in order, then loads stored policy
        /// into the controls on a first (non-postback) request only.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // An invalid session is logged out, and the return keeps the rest of the method from
            // running for that request.
            if (IsValidSession == false)
            {
                Logout();
                return;
            }

            // Non-admins and callers for whom AllowMMC() returns false are sent back to the index
            // page, so LoadPolicy and the save handler are never reached for them through this
            // path.
            if (SessionIsAdmin == false || AllowMMC() == false)
            {
                Response.Redirect("/namespace/index.htm");
                return;
            }

            // On a postback the controls already hold the values the admin edited, carried in view
            // state. Page_Load runs before the button's click handler, so reloading here would
            // overwrite those edits with the stored values before ApplylNow_Click could save them.
            if (Page.IsPostBack == true)
                return;

            // Reached only on the first GET by a valid admin session.
            LoadPolicy();
        }

        /// <summary>
        /// Fills every policy control from the stored "group_policy" settings of the session's
        /// domain. Controls with no matching stored entry keep their markup value, apart from the
        /// two defaults set before the loop.
        /// </summary>
        protected void LoadPolicy()
        {
            
            // A branding flag equal to "True" (any case) hides the whole Attach panel. An empty or
            // missing flag, or any other text, leaves the panel visible.
            String brandAttach = GetBrandingSetting("Brand_NoAttachStorage");
            if (String.IsNullOrEmpty(brandAttach) == false && String.Compare(brandAttach, "True", true) == 0)
            {
                Attach.Visible = false;
            }

            // AllowAttach starts unchecked whatever the markup says, so it ends up checked only
            // when a stored "AllowAttach@4" entry says "true".
            AllowAttach.Checked = false;

            // Installed copies default distributed locking to on. This is only a starting value: a
            // stored "EnableDistributedLocking@4" entry later in the loop overrides it in either
            // direction.
            if (TallanorCloud.IsInstalledApp())
                EnableDistributedLocking.Checked = true;

            // SessionDomainId must be in GUID format, or the Guid constructor throws before any
            // setting is read. The same conversion is repeated on every read and write in this
            // class.
            List<NamedValue> values = ClusterSettings.GetUserSettings(new Guid(SessionDomainId), "group_policy");
            // A null list leaves every control at its markup value, apart from the AllowAttach and
            // EnableDistributedLocking defaults set above.
            if (values != null)
            {
                // Entries are applied in list order. If a name appears twice, the later entry
                // wins, and names that match no branch are skipped without error.
                foreach (NamedValue me in values)
                {
                    // Names match case-insensitively. Most keys carry an "@4" suffix for checkbox
                    // flags or "@2" for text values, but the first four keys have no suffix.
                    // Saving uses the same exact strings, so a key renamed in one method must be
                    // renamed in the other.
                    if (String.Compare(me.Name, "DisableHomeDirShare", true) == 0)
                    {
                        // Only "true" in any case checks the box. For example, "True" written by
                        // ApplylNow_Click checks it, while "1", "yes" or an empty value unchecks
                        // it.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableHomeDirShare.Checked = true;
                        }
                        else
                        {
                            DisableHomeDirShare.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "DisableVersion", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableVersion.Checked = true;
                        }
                        else
                        {
                            DisableVersion.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "DisableUserList", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableUserList.Checked = true;
                        }
                        else
                        {
                            DisableUserList.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "DefaultHomeSize", true) == 0)
                    {
                        // Copied as stored text. ApplylNow_Click checks it parses as an int before
                        // saving, but values stored by other code are shown unchecked.
                        DefaultHomeSize.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "EnableDistributedLocking@4", true) == 0)
                    {
                        // This entry overrides the installed-app default set before the loop, so a
                        // stored "False" turns locking off even on an installed copy.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            EnableDistributedLocking.Checked = true;
                        }
                        else
                        {
                            EnableDistributedLocking.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "ForceLock@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            ForceLock.Checked = true;
                        }
                        else
                        {
                            ForceLock.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "AllowGoogleAppLogin@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            AllowGoogleAppLogin.Checked = true;
                        }
                        else
                        {
                            AllowGoogleAppLogin.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "ShowExplorerBar@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            ShowExplorerBar.Checked = true;
                        }
                        else
                        {
                            ShowExplorerBar.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "LocalOnlyList@2", true) == 0)
                    {
                        // The list-type values (local-only paths, extensions, lock processes, drop
                        // exclusions) are free text copied verbatim into their text boxes, with no
                        // parsing or splitting here.
                        LocalOnlyList.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "LocalOnlyExtList@2", true) == 0)
                    {
                        LocalOnlyExtList.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "LockProcess@2", true) == 0)
                    {
                        LockProcess.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "DropExcludeList@2", true) == 0)
                    {
                        DropExcludeList.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "VersionCount@2", true) == 0)
                    {
                        // Shown as stored. ApplylNow_Click requires it to parse as an int before
                        // it is written back.
                        VersionCount.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "TrashDays@2", true) == 0)
                    {
                        // Shown as stored, and checked on save in the same way as VersionCount.
                        TrashDays.Text = me.Value; ;    
                    }
                    else if (String.Compare(me.Name, "AllowAttach@4", true) == 0)
                    {
                        // Overrides the unchecked default set before the loop. ApplylNow_Click
                        // also copies this box into MountCloudStorage when saving.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            AllowAttach.Checked = true;
                        }
                        else
                        {
                            AllowAttach.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "NoSharesFolder@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            NoSharesFolder.Checked = true;
                        }
                        else
                        {
                            NoSharesFolder.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "ShareMustLogin@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            ShareMustLogin.Checked = true;
                        }
                        else
                        {
                            ShareMustLogin.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "DisableClientAttach@4", true) == 0)
                    {
                        // The stored key is "DisableClientAttach@4", but the control is
                        // DisableAttach. ApplylNow_Click writes the same key from the same
                        // control.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableAttach.Checked = true;
                        }
                        else
                        {
                            DisableAttach.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "DisableFolderDownload@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableFolderDownload.Checked = true;
                        }
                        else
                        {
                            DisableFolderDownload.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "RemoveTeamFolderSuffix@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            RemoveTeamFolderSuffix.Checked = true;
                        }
                        else
                        {
                            RemoveTeamFolderSuffix.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "AddShortCutToDocuments@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            AddShortCutToDocuments.Checked = true;
                        }
                        else
                        {
                            AddShortCutToDocuments.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "CreateDefaultDir@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            CreateDefaultDir.Checked = true;
                        }
                        else
                        {
                            CreateDefaultDir.Checked = false;
                        }
                    }                    
                    else if (String.Compare(me.Name, "DisableDDHandler@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DisableDDHandler.Checked = true;
                        }
                        else
                        {
                            DisableDDHandler.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "EnforcePasswordPolicy@4", true) == 0)
                    {
                        // A "true" value both checks the box and shows the password-rule panel so
                        // its sub-settings can be edited.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            EnforcePasswordPolicy.Checked = true;
                            PwdPolicyPanel.Visible = true;
                        }
                        else
                        {
                            // Only the box is unchecked here. The panel keeps whatever visibility
                            // the markup gives it, so on a first load its state follows the markup
                            // rather than this value.
                            EnforcePasswordPolicy.Checked = false;                            
                        }
                    }
                    else if (String.Compare(me.Name, "MustHaveUpperCase@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            MustHaveUpperCase.Checked = true;
                        }
                        else
                        {
                            MustHaveUpperCase.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "MustHaveLowerCase@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            MustHaveLowerCase.Checked = true;
                        }
                        else
                        {
                            MustHaveLowerCase.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "MustHaveNumer@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            MustHaveNumer.Checked = true;
                        }
                        else
                        {
                            MustHaveNumer.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "MustHaveNonalphanumeric@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            MustHaveNonalphanumeric.Checked = true;
                        }
                        else
                        {
                            MustHaveNonalphanumeric.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "VisibleHomeDir@4", true) == 0)
                    {
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            VisibleHomeDir.Checked = true;
                        }
                        else
                        {
                            VisibleHomeDir.Checked = false;
                        }
                    }
                    else if (String.Compare(me.Name, "ShareDomainWhiteList@2", true) == 0)
                    {
                        // Free text copied as stored, the same as the other "@2" text values.
                        ShareDomainWhiteList.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "PasswordLength@2", true) == 0)
                    {
                        // Shown as stored. Unlike VersionCount and TrashDays, ApplylNow_Click does
                        // not parse this value before saving.
                        PasswordLength.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "NoGuestDomainList@2", true) == 0)
                    {
                        NoGuestDomainList.Text = me.Value;
                    }
                    else if (String.Compare(me.Name, "DelaySync@4", true) == 0)
                    {
                        // Read the same way as the other "@4" flags. It is written back by
                        // ApplylNow_Click in the same pass as EnableDistributedLocking.
                        if (String.Compare(me.Value, "true", true) == 0)
                        {
                            DelaySync.Checked = true;
                        }
                        else
                        {
                            DelaySync.Checked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves each control as its own setting through AddOrUpdateUserSetting, in a fixed order.
        /// The first failed write or failed number check sets ErrorMsg and returns. Writes made
        /// before that point stay saved, because nothing is undone, so a failure can leave the
        /// domain with only part of the policy updated.
        /// </summary>
        protected void ApplylNow_Click(object sender, EventArgs e)
        {
            // Holds the result of the latest write. Each write overwrites it, and it is tested
            // right after, so only that one call's outcome matters.
            bool Success = false;
            int Value; 

            // bool.ToString() produces "True" or "False", which LoadPolicy's case-insensitive
            // compare with "true" reads back into the same checkbox state.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableHomeDirShare", DisableHomeDirShare.Checked.ToString(), "group_policy");            
            if (Success == false)
            {
                // Every failed write shows this same localized message, so the message does not
                // say which setting failed.
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }           

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableVersion", DisableVersion.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }
            
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableUserList", DisableUserList.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // The quota is checked only after the first three flags are already saved. A
            // non-numeric quota such as "10GB" stops here with those three written and nothing
            // after them.
            if (int.TryParse(DefaultHomeSize.Text, out Value) == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Storage_quota_must_be_a_number");
                return;
            }

            // Stores the box's text, not the parsed Value. int.TryParse accepts leading and
            // trailing spaces, so " 50 " passes the check and is saved with its spaces.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DefaultHomeSize", DefaultHomeSize.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // From here each flag is written with its "@4" key, which must match the name
            // LoadPolicy looks for.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "AllowGoogleAppLogin@4", AllowGoogleAppLogin.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "ForceLock@4", ForceLock.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // Saving this flag replaces the installed-app default that LoadPolicy applies, so
            // after one save the stored value decides the checkbox on later loads.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "EnableDistributedLocking@4", EnableDistributedLocking.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DelaySync@4", DelaySync.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "VisibleHomeDir@4", VisibleHomeDir.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "CreateDefaultDir@4", CreateDefaultDir.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableFolderDownload@4", DisableFolderDownload.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // The list settings are saved as raw text. Empty text is passed through like any other
            // value.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "LocalOnlyList@2", LocalOnlyList.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "LockProcess@2", LockProcess.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DropExcludeList@2", DropExcludeList.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }


            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "LocalOnlyExtList@2", LocalOnlyExtList.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // This is the last write before the version and trash checks, so a bad number in
            // either field leaves every setting up to this one saved.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "ShowExplorerBar@4", ShowExplorerBar.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // Both numbers are checked before either is written. For example, VersionCount "5"
            // with TrashDays "abc" stores neither, though all earlier settings stay saved. The
            // parsed value in i is discarded, and the text is what gets stored.
            int i;
            bool Success1 = int.TryParse(VersionCount.Text, out i);
            if (Success1 == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Version_count_must_be_a_number");
                return;
            }

            Success1 = int.TryParse(TrashDays.Text, out i);
            if (Success1 == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Days_count_must_be_a_number");
                return;
            }


            // Written only after both VersionCount and TrashDays have parsed as ints.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "VersionCount@2", VersionCount.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }
            
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "TrashDays@2", TrashDays.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }
            

            // The remaining flags are written in sequence, each with the same stop-on-failure
            // check.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "NoSharesFolder@4", NoSharesFolder.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "AllowAttach@4", AllowAttach.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "ShareMustLogin@4", ShareMustLogin.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "RemoveTeamFolderSuffix@4", RemoveTeamFolderSuffix.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "AddShortCutToDocuments@4", AddShortCutToDocuments.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableDDHandler@4", DisableDDHandler.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // Saves only the password-policy switch. Its four rule flags below and PasswordLength
            // are saved whether or not the panel is visible.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "EnforcePasswordPolicy@4", EnforcePasswordPolicy.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "MustHaveUpperCase@4", MustHaveUpperCase.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "MustHaveLowerCase@4", MustHaveLowerCase.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "MustHaveNumer@4", MustHaveNumer.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "MustHaveNonalphanumeric@4", MustHaveNonalphanumeric.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }


            // The DisableAttach control is saved under the "DisableClientAttach@4" key that
            // LoadPolicy maps back to it.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "DisableClientAttach@4", DisableAttach.Checked.ToString(), "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // Set only after every write up to DisableClientAttach has succeeded. If one of the
            // three later writes fails, this property already holds the new AllowAttach value even
            // though the method reports an error.
            MountCloudStorage = AllowAttach.Checked;

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "ShareDomainWhiteList@2", ShareDomainWhiteList.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // Saved as free text with no int check, unlike VersionCount and TrashDays.
            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "PasswordLength@2", PasswordLength.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            Success = ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), "NoGuestDomainList@2", NoGuestDomainList.Text, "group_policy");
            if (Success == false)
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("GroupPolicyPage_ApplylNow_Click_Failed_to_apply_changes");
                return;
            }

            // The change notification runs only when every write above has succeeded. Any
            // exception it throws is swallowed, so the saved settings stand and no error is shown.
            try
            {
                GladCloudDomain.OnTeamConfigureChanged(new Guid(SessionDomainId));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the checkbox's change event and keeps the password-rule panel's visibility in
        /// step with the box, so the rule controls are shown only while enforcement is checked.
        /// </summary>
        protected void EnforcePasswordPolicy_CheckedChanged(object sender, EventArgs e)
        {
            if (EnforcePasswordPolicy.Checked)
                PwdPolicyPanel.Visible = true;
            else
                PwdPolicyPanel.Visible = false;
        }
    }
}
