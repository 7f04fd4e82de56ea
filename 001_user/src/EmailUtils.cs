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
            string baseUrl = PortalRootUri ?? "";
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            string link = baseUrl + "ShareFile.aspx?t=" + HttpUtility.UrlEncode(Ticket)
                + "&e=" + HttpUtility.UrlEncode(ToEmail) + "&d=" + DomainId;
            string sender = FirstName + " " + LastName;
            string subject = sender + " shared " + (IsDir ? "a folder" : "a file") + " with you";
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
            if (!IsHtml)
                return Utils.SendCustomerEmail(SendTo, Subject, Body, null);
            string pwd = Utils.GetTallanorSetting("EmailPwd");
            if (pwd == null)
                return Utils.SendEmailFail_Email;
            string from = Utils.GetTallanorSetting("EmailCustUser");
            if (String.IsNullOrEmpty(from))
                from = "custservice@mail.example";
            string server = Utils.GetTallanorSetting("SMTPServer");
            using (MailMessage mail = new MailMessage(new MailAddress(from), new MailAddress(SendTo)))
            {
                mail.Subject = Subject;
                mail.Body = Body;
                mail.BodyEncoding = Encoding.UTF8;
                mail.IsBodyHtml = true;
                mail.CC.Add(new MailAddress("cc@mail.example"));
                SmtpClient smtp = new SmtpClient(String.IsNullOrEmpty(server) ? "smtp.gmail.com" : server);
                smtp.EnableSsl = true;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new NetworkCredential(from, Des.Decrypt(pwd));
                try
                {
                    smtp.Send(mail);
                }
                catch (Exception)
                {
                    return Utils.SendEmailFail_Send;
                }
            }
            return 0;
        }

        static string Welcome(string FullName, string Email, string Password, HttpRequest Request, string Product)
        {
            string portal = Request == null ? "" : Request.Url.GetLeftPart(UriPartial.Authority) + "/portal/";
            return "Hello " + FullName + ",\r\n\r\nAn account on " + Product + " has been made for you.\r\n\r\nSign in as " + Email
                + " with " + Password + " at " + portal + "\r\n";
        }

        /// <summary>Welcome mail to a user added to a team (the branding of BrandObjectId names the product).</summary>
        public static int SendWelcomeUserEmail(Guid BrandObjectId, HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            string product = GladBrandingMgr.GetProductName(BrandObjectId);
            return Utils.SendCustomerEmail(Email, "Welcome to " + product, Welcome(FullName, Email, Password, Request, product) + Memo, Request);
        }

        public static int SendWelcomePersonalUserEmail(Guid BrandObjectId, HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            return SendWelcomeUserEmail(BrandObjectId, Request, FullName, Email, Password, Memo);
        }

        public static int SendWelcomeProUserEmail(HttpRequest Request, string FullName, string Email, string Password, string Memo)
        {
            return SendWelcomeUserEmail(Guid.Empty, Request, FullName, Email, Password, Memo);
        }
    }
}
