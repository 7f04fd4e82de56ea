/*
 * Master page code-behind with an empty load handler; the class adds no behavior of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor.Docs
{
    public partial class Tour : System.Web.UI.MasterPage
    {

      protected void Page_Load(object sender, EventArgs e)
        {
        }

    }
}
