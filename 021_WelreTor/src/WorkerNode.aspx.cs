/*
 * Edits one worker node's five endpoint settings, stored in the "worker_nodes" cluster settings as
 * a single ';'-joined string keyed by node name. Only a cluster admin with a valid session may use
 * the page. Page_Load fills the boxes from that string or from defaults built from the node name,
 * and OnContinueClick writes them back in the same order.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using VelteZo;
using user;

namespace WelreTor
{
    public partial class WorkerNode : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsValidSession == false || this.SessionIsClusterAdmin == false)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            if (this.Page.IsPostBack == true)
            {
                return;
            }

            String vgrid = Request.QueryString["f"];

            if (!String.IsNullOrEmpty(vgrid))
            {
                // A node name passed in "f" has '|' and ':' mapped to '#' and '+' and cannot be
                // edited; without it the local host name, lowercased, is used.
                this.NodeName.Text = vgrid.Replace('|', '#').Replace(':', '+');
                NodeName.Enabled = false;
            }
            else
            {
                this.NodeName.Text = Dns.GetHostName().ToLower();
            }

            string exist = ClusterSettings.GetSingleSetting(NodeName.Text, "worker_nodes");
            if (exist == null)
            {
                this.ExternalDNS.Text = "http://" + NodeName.Text;
                this.NameSpaceEP.Text = "http://" + NodeName.Text + "/namespace/n.svc/";
                this.PortalEP.Text = "http://" + NodeName.Text + "/portal/";
                this.LocalProxyEP.Text = NodeName.Text + ":8888";
                this.LocalStor.Text = "http://" + NodeName.Text + ":8080/localstor/n.svc/";

            }
            else
            {
                // Field order must match OnContinueClick: external DNS, namespace, portal, local
                // proxy, local storage. The values round-trip only while none of them contains
                // ';'.
                String[] fields = exist.Split(';'); 

                this.ExternalDNS.Text = fields[0];
                this.NameSpaceEP.Text = fields[1];
                this.PortalEP.Text = fields[2];
                this.LocalProxyEP.Text = fields[3];
                this.LocalStor.Text = fields[4];
            }
        }

        protected void OnContinueClick(Object sender, EventArgs e)
        {
            String val;
            // Only one trailing '/' is removed from the external address before it is joined.
            if (this.ExternalDNS.Text.EndsWith("/"))
            {
                this.ExternalDNS.Text = this.ExternalDNS.Text.Substring(0, ExternalDNS.Text.Length - 1);
            }

            val = this.ExternalDNS.Text + ";";
            val += this.NameSpaceEP.Text + ";";
            val += this.PortalEP.Text + ";";
            val += this.LocalProxyEP.Text + ";";
            val += this.LocalStor.Text;

            ClusterSettings.AddOrUpdateSetting(NodeName.Text, val, "worker_nodes");
            Response.Redirect("/portal/closewin.htm");     
        }

        protected void ButtonBack_Click(Object sender, EventArgs e)
        {
            Response.Redirect("UserMgrMode.aspx");
        }
    }
}
