/*
 * Sets up a search form: after a session check it shows the branded web-app icon or a default
 * image, and on the first request fills the search-field list with "names", "fullpaths" and "tag"
 * and the page-size list with 25, 50, 100 and 200 rows.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor
{
    public partial class SearchHelp : WebAppBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsValidSession == false)
            {
                Logout();
                return;
            }

            // A null or empty branding setting falls back to the bundled default image.
            string brand_p16_48 = GetBrandingSetting("Brand_WebAppIcon");

            if (string.IsNullOrEmpty(brand_p16_48) == false)
                WebAppIcon.ImageUrl = brand_p16_48;
            else
                WebAppIcon.ImageUrl = "images/teamdrive48.png";

            // The list items persist across postbacks, so they are added only once.
            if (Page.IsPostBack == true)
                return;

            Field.Items.Add(new ListItem(StrFName.Text, "names"));
            Field.Items.Add(new ListItem(StrFPath.Text, "fullpaths"));
            Field.Items.Add(new ListItem(StrTag.Text, "tag"));

            PageCount.Items.Add(new ListItem("25 " + str_rows.Text, "25"));
            PageCount.Items.Add(new ListItem("50 " + str_rows.Text, "50"));
            PageCount.Items.Add(new ListItem("100 " + str_rows.Text, "100"));
            PageCount.Items.Add(new ListItem("200 " + str_rows.Text, "200"));
        }
    }
}
