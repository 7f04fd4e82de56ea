/*
 * Lists a domain's storage services for users with read permission on the storage manager, and
 * lets them delete one or choose which one sub-users get. Page_Load checks the session, then sets
 * the four permission flags that later handlers read. On a first GET with op=delete it removes the
 * named setting before the list is built. LoadStorageList reads the domain's storage settings,
 * turns each descriptor into a display row and binds the rows to the repeater. The two click
 * handlers either rebuild the list or change the sub-user storage and then rebuild it.
 */
using System;
using System.Collections;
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
    public partial class StorageMgr : BasePage
    {
        /// <summary>
        /// These start true but are overwritten on every Page_Load, which runs before the click
        /// handlers, so handlers such as SetSubUserStorage_Click see the real ACL result.
        /// </summary>
        public bool m_CanAttach = true;
        public bool m_CanDelete = true;
        public bool m_CanEdit = true;
        public bool m_CanSetPerm = true;


        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsValidSession == false)
            {
                // Clears the token cookie so the stale session is not offered again after the
                // redirect.
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");   
                return;
            }

            if (TestPerm(user.GladAclObjects.GLAD_STORAGE_MANAGER, user.GladAclFlags.GLAD_ACL_READ) == false)
            {
                Response.Redirect("ConsoleHelp.htm");
                return;
            }

            m_CanAttach = TestPerm(user.GladAclObjects.GLAD_STORAGE_MANAGER, user.GladAclFlags.GLAD_ACL_WRITE);
            m_CanDelete = TestPerm(user.GladAclObjects.GLAD_STORAGE_MANAGER, user.GladAclFlags.GLAD_ACL_DELETE);
            m_CanEdit = TestPerm(user.GladAclObjects.GLAD_STORAGE_MANAGER, user.GladAclFlags.GLAD_ACL_EDIT);
            m_CanSetPerm = TestPerm(user.GladAclObjects.GLAD_STORAGE_MANAGER, user.GladAclFlags.GLAD_ACL_SETPERMISSION);
            
            if (this.Page.IsPostBack == false)
            {
                String op = Request.QueryString["op"];
                String id = Request.QueryString["id"];

                if (String.IsNullOrEmpty(op) == false && String.IsNullOrEmpty(id) == false)
                {
                    //delete op
                    if (String.Compare(op, "delete") == 0 && m_CanDelete && Request.QueryString["k"] == LinkKey)
                    {
                        // The query-string id carries substitute characters, so "a|b:c" becomes
                        // the setting name "a#b+c".
                        id = id.Replace('|', '#');
                        id = id.Replace(':', '+');

                        user.ClusterSettings.DeleteUserSetting(new Guid(SessionDomainId), id, "service_storage", null);
                        
                        // The setting is already deleted at this point, so a failed change
                        // notification is swallowed rather than stopping the page.
                        try
                        {
                            GladCloudDomain.OnTeamConfigureChanged(new Guid(SessionDomainId));
                        }
                        catch (Exception)
                        {
                        }
                    }
                
                }
            }

            // This notification runs on every load and is not wrapped in a try, so an exception
            // here stops the page before the list loads.
            GladCloudDomain.OnTeamConfigureChanged(new Guid(SessionDomainId)); 

            LoadStorageList();
        }

        
        

        protected void LoadStorageList()
        {
            List<user.NamedValue> result = null;

            String SubUserStorageName = "";

            SubUserStorageName = GladCloudDomain.GetDomainSubUserStorageName(new Guid(SessionDomainId));

            result = user.ClusterSettings.GetUserSettings(new Guid(SessionDomainId), "service_storage");

            // A null or empty list shows the error and leaves the repeater unbound.
            if (result == null || result.Count == 0)
            {
                ErrorMsg.Text = "Failed to load list of attached storage.";
                return;
            }

            List<GladStorageItem> items = new List<GladStorageItem>();
            GladStorageItem item;
            
            foreach (user.NamedValue value in result)
            {
                item = new GladStorageItem();

                try
                {
                    user.VelteZoDescriptor desc = new user.VelteZoDescriptor();
                    desc.fromXml(value.Value);

                    desc.NameAlias = desc.Name;

                    // The match ignores case, so at most the rows whose name equals the domain's
                    // sub-user storage name are flagged.
                    if (String.Compare(value.Name, SubUserStorageName, true) == 0)
                    {
                        item.IsSubUserStorage = true;
                    }

                    // This is an exact, case-sensitive match; the home storage is shown as "/",
                    // which SetSubUserStorage_Click maps back.
                    if (value.Name == Common.HomeStorageServiceString)
                    {
                        item.StorageType = "Default Storage";
                        item.StorageName = "/";
                    }
                    else
                    {
                        item.StorageType = "Attached Storage";
                        item.StorageName = value.Name;
                    }
                    
                    String[] temp = desc.Endpoint.Split('/');
                    String provider = temp[temp.Length - 3];

                    if (String.Compare(provider, "gladfilesvr", true) == 0)
                    {
                        item.StorageProvider = "Local Storage";                        
                    }
                    else if (String.Compare(provider, "gladstor", true) == 0)
                    {
                        item.StorageProvider = "S3 Storage";
                    }
                    else if (String.Compare(provider, "gladopens", true) == 0)
                    {
                        item.StorageProvider = "Open Stack";
                    }
                    else if (String.Compare(provider, "googlestor", true) == 0)
                    {
                        item.StorageProvider = "Google Cloud Storage";
                    }
                    else if (String.Compare(provider, "gladazure", true) == 0)
                    {
                        item.StorageProvider = "Windows Azure";
                    }
                    else if (String.Compare(provider, "glads3clone", true) == 0)
                    {
                        item.StorageProvider = "S3 Clone";
                    }
                    else if (String.Compare(provider, "gladbrasavex", true) == 0)
                    {
                        item.StorageProvider = "Brasavex";
                    }
                    else if (String.Compare(provider, "gladhp", true) == 0)
                    {
                        item.StorageProvider = "Open Stack with KeyStone";
                    }
                    else
                    {
                        // Unknown providers are shown by their raw endpoint segment.
                        item.StorageProvider = provider;
                    }

                    // Only a raw provider of "localstor", in any case, is left out, since no
                    // mapped label equals it.
                    if(String.Compare(item.StorageProvider, "localstor", true)!= 0)
                        items.Add(item);
                }
                catch (Exception )
                {
                }
            }

            // Counts only rows that parsed and were kept, not every setting read.
            PubFolderCount.Text = items.Count + " Attached Storage";

            this.PubsRepeater.DataSource = items;
            this.PubsRepeater.DataBind();
        }

        
        protected void AllPubs_Click(object sender, EventArgs e)
        {
            LoadStorageList();
        }

        protected void SetSubUserStorage_Click(object sender, EventArgs e)
        {
            
            // An empty StorageName or missing edit permission does nothing and leaves the list as
            // it was.
            if (m_CanEdit && String.IsNullOrEmpty(StorageName.Value) == false)
            {
                if (String.Compare(StorageName.Value, "/") == 0)
                    GladCloudDomain.SetDomainSubUserStoage(new Guid(SessionDomainId), Common.HomeStorageServiceString);
                else
                    GladCloudDomain.SetDomainSubUserStoage(new Guid(SessionDomainId), StorageName.Value);
                
                // Rebuilds the rows so the sub-user flag reflects the new choice.
                LoadStorageList();
            }
        }
    }
}
