using System.Web.UI;

namespace GladPageUILib
{
    /// <summary>Master page base of the portal's branded masters (MasterBase).</summary>
    public class GladMasterPage : MasterPage
    {
        /// <summary>The signed-in user's identity token (cookie y-glad-token), or null.</summary>
        public string GetLoginSessionToken()
        {
            return Request.Cookies["y-glad-token"] == null ? null : Request.Cookies["y-glad-token"].Value;
        }
    }
}
