/*
 * Builds and sends customer mails: peer-share links, account welcomes and generic notices, each
 * returning an int code that is 0 when sent. Plain-text mail is passed to Utils.SendCustomerEmail,
 * while HTML mail is sent here over SMTP using the EmailPwd, EmailCustUser and SMTPServer
 * settings. Welcomes either build a plain-text body with Welcome or fill an HTML template through
 * SendWelcome. Both name the product with GladBrandingMgr.GetProductName, so the branding id
 * decides what the recipient sees.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using VelteZo;

namespace user
{
    public static class EmailUtils
    {
        /// <summary>
        /// Mails the receiver of a peer share its link, the same ShareFile.aspx link the share's
        /// ACL listing gives. Returns Utils.SendCustomerEmail's code (0 when sent).
        /// </summary>
        public static int SendShareFileEmail(Guid SenderId, HttpRequest Request, string ToEmail, string FromEmail,
            string FirstName, string LastName, bool IsDir, string Ticket, bool Resend, string ShareName,
            string PortalRootUri, string DomainId, string Memo)
        {
            // A null root becomes empty, and a trailing slash is added only when missing, so
            // "root" and "root/" both yield "root/ShareFile.aspx?t=…".
            string baseUrl = PortalRootUri ?? "";
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            // Ticket and ToEmail are URL-encoded so characters such as '+', '&' or '@' survive the
            // query string; DomainId is appended as given.
            string link = baseUrl + "ShareFile.aspx?t=" + HttpUtility.UrlEncode(Ticket)
                + "&e=" + HttpUtility.UrlEncode(ToEmail) + "&d=" + DomainId;
            string sender = FirstName + " " + LastName;
            // IsDir picks the noun; a sender "A B" sharing a directory gets the subject "A B
            // shared a folder with you".
            string subject = sender + " shared " + (IsDir ? "a folder" : "a file") + " with you";
            // Memo is added after a blank line only when it is non-empty, so a null memo leaves
            // the body ending at the link.
            string body = sender + " (" + FromEmail + ") shared \"" + ShareName + "\" with you:\r\n\r\n" + link
                + (String.IsNullOrEmpty(Memo) ? "" : "\r\n\r\n" + Memo);
            return Utils.SendCustomerEmail(ToEmail, subject, body, Request);
        }

        /// <summary>
        /// Mails a customer (019's change notices) as Utils.SendCustomerEmail does, through the same
        /// settings and STARTTLS, the body sent as HTML when IsHtml is set. Returns 0 when sent, else
        /// Utils' SendEmailFail_Email (no EmailPwd) or SendEmailFail_Send.
        /// </summary>
        public static int SendCustomerEmail(string SendTo, string Subject, string Body, bool IsHtml)
        {
            // Plain-text mail takes the Utils path with no request, so only HTML mail uses the
            // SMTP code below.
            if (!IsHtml)
                return Utils.SendCustomerEmail(SendTo, Subject, Body, null);
            string pwd = Utils.GetTallanorSetting("EmailPwd");
            // With no stored password, no connection is attempted and the email-setting failure
            // code is returned.
            if (pwd == null)
                return Utils.SendEmailFail_Email;
            string from = Utils.GetTallanorSetting("EmailCustUser");
            // An empty or missing sender setting falls back to a fixed sender address.
            if (String.IsNullOrEmpty(from))
                from = "custservice@mail.example";
            string server = Utils.GetTallanorSetting("SMTPServer");
            // The using block disposes the message both after a send and on the failure return
            // inside it.
            using (MailMessage mail = new MailMessage(new MailAddress(from), new MailAddress(SendTo)))
            {
                mail.Subject = Subject;
                mail.Body = Body;
                mail.BodyEncoding = Encoding.UTF8;
                mail.IsBodyHtml = true;
                mail.CC.Add(new MailAddress("cc@mail.example"));
                // A missing SMTPServer setting falls back to a fixed host; EnableSsl makes
                // SmtpClient upgrade the connection with STARTTLS.
                SmtpClient smtp = new SmtpClient(String.IsNullOrEmpty(server) ? "smtp.gmail.com" : server);
                smtp.EnableSsl = true;
                smtp.UseDefaultCredentials = false;
                // The login is the sender address, with the stored password decrypted through Des
                // before use.
                smtp.Credentials = new NetworkCredential(from, Des.Decrypt(pwd));
                try
                {
                    smtp.Send(mail);
                }
                catch (Exception)
                {
                    // Any exception from Send maps to the single send-failure code, and its
                    // details are not kept.
                    return Utils.SendEmailFail_Send;
                }
            }
            return 0;
        }

        static string Welcome(string FullName, string Email, string Password, HttpRequest Request, string Product)
        {
            // Without a request, the sign-in link is empty; otherwise it is the scheme, host and
            // port of the current request plus "/portal/".
            string portal = Request == null ? "" : Request.Url.GetLeftPart(UriPartial.Authority) + "/portal/";
            return "Hello " + FullName + ",\r\n\r\nAn account on " + Product + " has been made for you.\r\n\r\nSign in as " + Email
                + " with " + Password + " at " + portal + "\r\n";
        }

        /// <summary>Welcome mail to a user added to a team (the branding of BrandObjectId names the product).</summary>
        public static int SendWelcomeUserEmail(Guid BrandObjectId, HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            // GetProductName falls back from the organisation's branding to the cluster's, then
            // the application setting, then the default name.
            string product = GladBrandingMgr.GetProductName(BrandObjectId);
            return Utils.SendCustomerEmail(Email, "Welcome to " + product, Welcome(FullName, Email, Password, Request, product) + Memo, Request);
        }

        public static int SendWelcomePersonalUserEmail(Guid BrandObjectId, HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            // The personal welcome sends exactly what the team welcome sends.
            return SendWelcomeUserEmail(BrandObjectId, Request, FullName, Email, Password, Memo);
        }

        public static int SendWelcomeProUserEmail(HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            // Guid.Empty skips any organisation branding, so the product name comes from cluster
            // or application values.
            return SendWelcomeUserEmail(Guid.Empty, Request, FullName, Email, Password, Memo);
        }

        /// <summary>As SendCustomerEmail(SendTo, Subject, Body, IsHtml), on behalf of a tenant or brand (BrandingId).</summary>
        public static int SendCustomerEmail(Guid BrandingId, string SendTo, string Subject, string Body, bool IsHtml, string Reserved1, string Reserved2)
        {
            // Only SendTo, Subject, Body and IsHtml reach the four-argument overload.
            return SendCustomerEmail(SendTo, Subject, Body, IsHtml);
        }

        /// <summary>
        /// Mails a welcome made from the portal's template\Template (Utils.ReadTemplate) with {FullName},
        /// {Email}, {AccountInfo}, {Memo} and {ProductName} filled in; SendEmailFail_Template when it
        /// cannot be read.
        /// </summary>
        static int SendWelcome(Guid BrandingId, HttpRequest Request, string Template, string AccountInfo, string Email, string Memo, string FullName)
        {
            // If the template cannot be read, the template failure code is returned before any
            // mail is built.
            string template = Utils.ReadTemplate(Request, Template);
            if (template == null)
                return Utils.SendEmailFail_Template;
            string product = GladBrandingMgr.GetProductName(BrandingId);
            // Null AccountInfo and Memo become empty so their placeholders are blanked; FullName,
            // Email and the product name go in as given.
            var values = new System.Collections.Generic.Dictionary<string, string>
            {
                { "FullName", FullName }, { "Email", Email }, { "AccountInfo", AccountInfo ?? "" }, { "Memo", Memo ?? "" }, { "ProductName", product }
            };
            // The filled template is always sent as HTML, through the SMTP path above.
            return SendCustomerEmail(Email, "Welcome to " + product, Utils.GetContentByTemplate(template, values), true);
        }

        public static int SendWelcomeAdminEmail(Guid BrandingId, HttpRequest Request, string AccountInfo, string Email, string FullName, string Memo)
        {
            return SendWelcome(BrandingId, Request, "welcome_admin.htm", AccountInfo, Email, Memo, FullName);
        }

        public static int SendWelcomePersonalAdminEmail(Guid BrandingId, HttpRequest Request, string AccountInfo, string Email, string FullName, string Memo)
        {
            return SendWelcome(BrandingId, Request, "welcome_personal_admin.htm", AccountInfo, Email, Memo, FullName);
        }

        public static int SendWelcomeBizAccountAdminEmail(Guid BrandingId, HttpRequest Request, string AccountInfo, string Email, string FullName, string Memo)
        {
            return SendWelcome(BrandingId, Request, "welcome_biz_admin.htm", AccountInfo, Email, Memo, FullName);
        }

        public static int SendWelcomeGCDPremiumEmail(HttpRequest Request, string AccountInfo, string Email, string FullName, string Memo)
        {
            return SendWelcome(Guid.Empty, Request, "welcome_gcd_premium.htm", AccountInfo, Email, Memo, FullName);
        }

        /// <summary>The Desktop Pro welcomes; Options tells the choices made (premium, upgrade, academic).</summary>
        public static int SendWelcomeGCDProEmail(HttpRequest Request, string AccountInfo, string Email, string Options, string FullName, string Memo)
        {
            // Options is joined directly onto AccountInfo, so both fill the single {AccountInfo}
            // placeholder with no separator between them.
            return SendWelcome(Guid.Empty, Request, "welcome_gcd_pro.htm", AccountInfo + Options, Email, Memo, FullName);
        }

        public static int SendWelcomeGCDProWithPremiumEmail(HttpRequest Request, string AccountInfo, string Email, string Options, string FullName, string Memo)
        {
            return SendWelcome(Guid.Empty, Request, "welcome_gcd_pro_premium.htm", AccountInfo + Options, Email, Memo, FullName);
        }

        public static int SendWelcomeGCDProAcademicEmail(HttpRequest Request, string AccountInfo, string Email, string Options, string FullName, string Memo)
        {
            return SendWelcome(Guid.Empty, Request, "welcome_gcd_pro_academic.htm", AccountInfo + Options, Email, Memo, FullName);
        }

        public static int SendWelcomeGCDProUpgradeEmail(HttpRequest Request, string AccountInfo, string Email, string Options, string FullName, string Memo)
        {
            return SendWelcome(Guid.Empty, Request, "welcome_gcd_pro_upgrade.htm", AccountInfo + Options, Email, Memo, FullName);
        }
    }
}
