/*
 * Checks the current session on every request, with caching turned off, and logs the user out as
 * soon as a check fails. When a web session timeout is configured, a taskrun cookie equal to 1
 * takes a short path that checks the session without the timeout. Otherwise the session is checked
 * without updating it, client-shell requests must carry a valid ticket token, and the token's user
 * must exist, be active and still match the session's password hash. With no timeout configured,
 * only IsValidSession is checked. Every path that passes ends in HandleSupportSession.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Configuration;
using user;

namespace WelreTor
{
    public class RefreshPage : WebAppBasePage
    {
        public string m_PageId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            Response.Cache.AppendCacheExtension("no-store, must-revalidate");
            Response.AppendHeader("Pragma", "no-cache"); // HTTP 1.0.
            Response.AppendHeader("Expires", "0");


            if (!Page.IsPostBack)
            {
                // On a first (non-postback) load, a non-empty c parameter empties PageReturnUrl;
                // postbacks never touch it.
                String clear = Request.QueryString["c"];
                if (!String.IsNullOrEmpty(clear))
                    PageReturnUrl = "";
            }


            
            // A new GUID is made on each request, including postbacks, so no two responses share a
            // page id.
            m_PageId = Guid.NewGuid().ToString();


            if (GetWebSessionTimeout() != 0)
            {
                // An exception anywhere in the cookie short path is swallowed, and the request
                // falls through to the full checks below.
                try
                {
                    if (Request.Cookies["y-glad-taskrun"] != null)
                    {
                        if (!String.IsNullOrEmpty(Request.Cookies["y-glad-taskrun"].Value))
                        {
                            String value = Request.Cookies["y-glad-taskrun"].Value;
                            if (value == "1")
                            {
                                // The short path uses the timeout-free check and then returns,
                                // skipping the token, user and password checks.
                                if (!IsValidSessionWithoutTimeout)
                                {
                                    Logout();
                                    return;
                                }

                                HandleSupportSession();
                                return;
                            }
                        }
                    }
                }catch (Exception)
                {
                
                }

                //Will remain Valid Session With Updated Timeout
                HttpCookie tokenCookie = Request.Cookies["y-glad-token"];
                // A missing cookie or a null value gives an empty token, which is passed to the
                // ticket checks below as is.
                String token = (tokenCookie != null && tokenCookie.Value != null) ? tokenCookie.Value : String.Empty;
                if (!IsValidSessionWithoutUpdate)
                {
                    Logout();
                    return;
                }

          

                if(FromClientShell)
                {
                    if (AccessTokenMgr.IsValidTicketToken(token) == false)
                    {
                        Logout();
                        return;
                    }
                }


                if (DetectPwdChange || FromClientShell)
                {
                    // This block runs for either flag; it resolves the token to a user guid, and a
                    // failed lookup ends the session.
                    GuidResult ret = AccessTicket.GetUserGuidByIdentityTicket(token);
                    if (ret.Success == false)
                    {
                        Logout();
                        return;
                    }


                    SingleUser T1 = null;
                    // Up to three fetches; stops at the first that finds the user.
                    for (int idx = 0; idx < 3; ++idx)
                    {
                        T1 = GladUserMgr.GetUserObject(ret.Guid);
                        if (T1 != null)
                            break;
                    }

                    if (T1 == null)
                    {
                        Logout();
                        return;
                    }

                    // Inactive or deleted accounts are logged out even when the session itself is
                    // still valid.
                    if (T1.IsActivated == false || T1.IsDeleted == true)
                    {
                        Logout();
                        return;
                    }


                   


                    // The hash check is skipped for AD users and when the session holds no hash;
                    // otherwise any case-insensitive mismatch with the stored hash logs the user
                    // out.
                    if (!String.IsNullOrEmpty(SessionPwdHash) && (T1.IsADUser==false) )
                    {
                        if (String.Compare(SessionPwdHash, T1.PwdHashHash, true) != 0)
                        {
                            Logout();
                            return;
                        }
                    }
                }//End of DetectPwdChange


                HandleSupportSession();

            }
            else
            {
                if (IsValidSession == false)
                {
                    Logout();
                    return;
                }

                HandleSupportSession();


                if (Page.IsPostBack)
                    return;
            }
        }


        /// <summary>
        /// Logs out when IsBadSupportSession is true and otherwise does nothing; the return leaves
        /// only this helper, so each caller decides what follows.
        /// </summary>
        private void HandleSupportSession()
        {
            if (IsBadSupportSession())
            {
                Logout();
                return;
            }
        }

    }
}
