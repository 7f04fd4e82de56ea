using System;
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
        /// Mails a customer through Utils.SendCustomerEmail; returns its code (0 when sent).
        /// </summary>
        public static int SendCustomerEmail(string SendTo, string Subject, string Body, bool IsHtml)
        {
            return Utils.SendCustomerEmail(SendTo, Subject, Body, null);
        }
    }
}
