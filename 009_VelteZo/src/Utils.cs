/*
 * Sends customer email over SMTP and provides helpers for app settings, daily log files and cached
 * text templates filled by {tag} substitution. SendCustomerEmail takes the server and sender from
 * appSettings, with fallbacks. It decrypts the stored password on demand into a shared static
 * field, adds a fixed CC and hands the message to SendSmtpEmail. SendSmtpEmail clears that field
 * when a send fails, so the next call reads and decrypts the password again. log and ReadTemplate
 * both find their folders relative to the current request's physical path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;

namespace VelteZo 
{
    public class Utils
    {
        /// <summary>
        /// Failure codes returned by SendCustomerEmail, which returns 0 on success.
        /// </summary>
        public static int SendEmailFail_ActionNull = 1;
        public static int SendEmailFail_Template = 2;
        public static int SendEmailFail_Email = 3;
        public static int SendEmailFail_Send = 4;
        public static int SendEmailFail_Url = 5;

        /// <summary>
        /// Passed as the ssl flag, so EnableSsl is set on every SmtpClient.
        /// </summary>
        private static bool StartTls = true;
        /// <summary>
        /// Holds the decrypted password; null means it has not been loaded yet or was cleared after
        /// a failed send.
        /// </summary>
        private static string _EmailPassword = null;

        /// <summary>
        /// Keyed by template file name. A null entry records a failed read, which ReadTemplate
        /// treats as a miss and retries.
        /// </summary>
        public static Hashtable TemplateCache = new Hashtable();

        private static string GetOutgoingSMTP()
        {
            string result = null;
            // An absent or empty setting falls back to the built-in host.
            result = GetTallanorSetting("SMTPServer");
            if (string.IsNullOrEmpty(result))
                result = "smtp.gmail.com";
            return result;
        }

        private static string GetEmailCustUser()
        {
            string result = null;
            result = GetTallanorSetting("EmailCustUser");
            if (string.IsNullOrEmpty(result))
                result = "custservice@mail.example";
            return result;
        }

        public static string GetTallanorSetting(string name)
        {
            // Returns null when the key is not in appSettings.
            return ConfigurationManager.AppSettings[name];
        }
        //Only decrypt the email passwords when we need to use it
        private static void GetEmailPassword()
        {
            // Decrypts only once per load; if EmailPwd is absent the field stays null, which
            // SendCustomerEmail reports as SendEmailFail_Email.
            if (_EmailPassword == null)
            {
                string pwd = GetTallanorSetting("EmailPwd");
                if (pwd != null)
                {
                    _EmailPassword = Des.Decrypt(pwd);
                }
            }
        }

        static string GetFunctionName()
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this method and frame 1 is log, so frame 2 names log's caller.
            StackFrame sf = st.GetFrame(2);
            MethodBase mb = sf.GetMethod();
            return mb.Name;
        }

        public static void log(string s)
        {
            // Read outside the try, so calling log without a current HTTP context throws instead
            // of being traced.
            HttpRequest Request = HttpContext.Current.Request;
            try
            { 
            String file = Request.PhysicalPath;
            FileInfo fi = new FileInfo(file);
            string logDir = fi.DirectoryName + "\\log";

            DirectoryInfo di = new DirectoryInfo(logDir);
            if (!di.Exists)
                di.Create();

            DateTime dt = DateTime.Now;
            // Names the file year_month_day.txt without zero padding, giving one file per day.
            string fileName = logDir + "\\" + dt.Year + "_" + dt.Month + "_" + dt.Day + ".txt";

            // Append creates the file if it does not exist.
            using (FileStream fs = new FileStream(fileName, FileMode.Append))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                string funcName = GetFunctionName();
                sw.WriteLine(funcName + ":" + dt + ":" + s);
            }
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(error.Message);
            }
        }

        static bool SendSmtpEmail(string ActivationTicket, HttpRequest Request,
            bool ssl, string OutgoingSmtp, string EmailUser, MailMessage mail)
        {
            SmtpClient smtp = new SmtpClient(OutgoingSmtp);
            if (ssl)
                smtp.EnableSsl = true;
            NetworkCredential netCred = new NetworkCredential(EmailUser, _EmailPassword);

            smtp.UseDefaultCredentials = false;
            smtp.Credentials = netCred;
            try
            {
                smtp.Send(mail);
            }
            catch (System.Exception error)
            {
                // log needs a request context, so a failure is logged only when a request was
                // passed.
                if (Request != null)
                {
                    log(error.Message);
                }
                // Forces the next send to re-read and re-decrypt the password.
                _EmailPassword = null;
                return false; 
            } 
            return true;
        }


        public static string Replace(string master, string tag, string value)
        {
            // For example, Replace("Hi {name}", "name", "Ann") gives "Hi Ann". Every occurrence is
            // replaced, and matching is case-sensitive.
            tag = "{" + tag + "}";
            return master.Replace(tag, value);
        } 

        public static string ReadTemplate(HttpRequest Request, string filename)
        {
            if (TemplateCache.ContainsKey(filename) && TemplateCache[filename] != null)
                return TemplateCache[filename] as string;
            try
            {
                String file = Request.PhysicalPath;
                FileInfo fi = new FileInfo(file);
                string dir = fi.Directory.FullName;

                // Templates live in a template folder beside the requested page.
                string templateFile = dir + "\\template\\" + filename;

                using (StreamReader reader = new StreamReader(templateFile))
                {
                    TemplateCache[filename] = reader.ReadToEnd();
                }
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(error.Message);
                // A failed read returns null to the caller and leaves the entry to be retried.
                TemplateCache[filename] = null;
            }

            return TemplateCache[filename] as string;
        }

        public static string GetContentByTemplate(string template 
            , IDictionary<string, string> parameters)
        {
            string body = template;

            // Pairs are applied in enumeration order, so a value that contains another pair's
            // {tag} can be replaced again by a later pair.
            foreach (KeyValuePair<string, string> pair in parameters)
                body = Replace(body, pair.Key, pair.Value); 
            return body;
        }

        public static int SendCustomerEmail(string SendTo, 
            string Subject, 
            string Comment, 
             System.Web.HttpRequest Request)
        {
            string OutgoingSmtp = GetOutgoingSMTP();
            string EmailUser = GetEmailCustUser();
            // Fills _EmailPassword if it is not already set.
            GetEmailPassword();
            if (_EmailPassword == null)
                return SendEmailFail_Email;

            string body = Comment;

            using (MailMessage mail = new MailMessage(
                new MailAddress(EmailUser), new MailAddress(SendTo)))
            {
                mail.Subject = Subject;
                mail.Body = body;
                mail.BodyEncoding = System.Text.Encoding.UTF8;

                // Every customer email is also copied to this fixed address.
                MailAddress addrCc = new MailAddress("cc@mail.example");
                mail.CC.Add(addrCc);

                bool SendMailResult = SendSmtpEmail(null, Request, StartTls, OutgoingSmtp, EmailUser, mail);
                if (!SendMailResult)
                    return SendEmailFail_Send;
            }

            // 0 means the message was sent.
            return 0;
        }
    }
}
