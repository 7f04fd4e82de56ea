/*
 * Collects one user's file-system change events in two in-memory buffers and drains them on
 * request. The first is a text change log, appended to a log file in the user's storage. The
 * second is a queue of notifications sent as email. AddChangeLogEntry formats one tab-separated
 * line per event into m_PendingChangeLogs. WriteChangeLog reads the current remote log through
 * LoadFile, appends the buffered text and uploads the whole text through WriteFile.
 * AddNotificationToQ queues events, and SendNotification takes the queue and hands it to
 * InternalSendNotification. Each buffer is swapped out under CACHE_LOCK, while the storage and
 * email calls run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using user;

namespace VelteZo
{
    public class ChangeManager
    {
        /// <summary>
        /// Owner of both buffers: its UserId gets the identity ticket for storage and account
        /// checks, and its UserEmail receives every notification email.
        /// </summary>
        FileSysUser m_User = null;
        /// <summary>
        /// Queue filled by AddNotificationToQ and taken whole by SendNotification or by the
        /// overflow check; null stands for an empty queue, and the list is created lazily on the
        /// first add.
        /// </summary>
        public List<FileSysNotification> PendingNotification = null;

        /// <summary>
        /// Guards m_PendingChangeLogs and PendingNotification; every read-and-replace of either
        /// buffer in this class happens inside it, so producers and drains may run on different
        /// threads.
        /// </summary>
        private readonly object CACHE_LOCK = new object();
        /// <summary>
        /// Change-log text not yet written to storage, one line per event; null until the first
        /// entry and again after each drain or size-cap drop.
        /// </summary>
        public StringBuilder m_PendingChangeLogs = null;

        public ChangeManager(FileSysUser User)
        {
            m_User = User;
        }
        public void AddChangeLogEntry(Guid OrigUserId, FileSysOperationType OpType, string Target, string Desc)
        {            
            // Comments and description changes are left out of the change log entirely and return
            // before any lookup or locking.
            if (OpType == FileSysOperationType.Comment || OpType == FileSysOperationType.ChangeDescription)
                return;
            FileSysNotification n = new FileSysNotification();
            n.OpType = OpType;
            n.Target = Target;
            n.Desc = Desc;
            // The log records the acting user's full name rather than the id; an id the cache
            // cannot resolve is logged as 'Unknown'.
            FileSysUser who = FileSysUserCache.GetFileSysUserObject(OrigUserId);
            if (who == null)
                n.OrigUserId = "Unknown";
            else
                n.OrigUserId = who.UserFullName;
            lock (CACHE_LOCK)
            {
                try
                {
                    // Created lazily and set back to null by WriteChangeLog, so a null buffer
                    // means nothing is pending.
                    if (m_PendingChangeLogs == null)
                        m_PendingChangeLogs = new StringBuilder();
                    // Each entry is one line of five tab-separated fields: long date and time,
                    // user name, operation text, target and description, ending in a newline, for
                    // example '<date> <time>\tUnknown\tdelete file\tdocs/a.txt\tnull'.
                    m_PendingChangeLogs.Append(n.TimeStamp.ToLongDateString());
                    m_PendingChangeLogs.Append(" " + n.TimeStamp.ToLongTimeString());
                    m_PendingChangeLogs.Append("\t");
                    m_PendingChangeLogs.Append(n.OrigUserId);
                    m_PendingChangeLogs.Append("\t");
                    // File and folder renames both become the plain word 'rename'; an operation
                    // type with no case adds nothing, leaving an empty field between the tabs.
                    switch (n.OpType)
                    {
                        case FileSysOperationType.ChangeDescription:
                            m_PendingChangeLogs.Append("update description");
                            break;
                        case FileSysOperationType.Comment:
                            m_PendingChangeLogs.Append("added new comment");
                            break;
                        case FileSysOperationType.DeleteDirectory:
                            m_PendingChangeLogs.Append("delete folder");
                            break;
                        case FileSysOperationType.DeleteFile:
                            m_PendingChangeLogs.Append("delete file");
                            break;
                        case FileSysOperationType.MkDir:
                            m_PendingChangeLogs.Append("create new folder");
                            break;
                        case FileSysOperationType.RenameDirectory:
                            m_PendingChangeLogs.Append("rename");
                            break;
                        case FileSysOperationType.RenameFile:
                            m_PendingChangeLogs.Append("rename");
                            break;
                        case FileSysOperationType.Update:
                            m_PendingChangeLogs.Append("update");
                            break;
                    }                    
                    m_PendingChangeLogs.Append("\t");
                    m_PendingChangeLogs.Append(n.Target);
                    m_PendingChangeLogs.Append("\t");
                    // A missing description is written as the literal text 'null', so the line
                    // keeps all five fields.
                    if (n.Desc != null)
                        m_PendingChangeLogs.Append(n.Desc);
                    else
                        m_PendingChangeLogs.Append("null");
                    m_PendingChangeLogs.Append("\n");
                }
                catch (Exception ggg)
                {
                }
            }
        }        
        /// <summary>
        /// Appends the buffered text to the current hour's log file in five steps: check for
        /// pending text, resolve the storage target, read the existing file, take the buffer, then
        /// upload the old content plus the new lines. The file is read before the buffer is taken,
        /// so a failed lookup or read leaves the pending text in place for the next call unless it
        /// has passed the size cap.
        /// </summary>
        public void WriteChangeLog()
        {            
            lock (CACHE_LOCK)
            {
                if (m_PendingChangeLogs == null)
                    return;
            }
            string clString = null;
            string identityTicket = AccessTicket.GetIdentityTicket(0, m_User.UserId);
            string logContent = "";

            // The path is a fixed folder followed by the local year, month, day and hour, with
            // zero-padded parts. Month 3, day 5 and hour 9 become '_03_05_09' after the year, so
            // each hour gets its own log file.
            string targetPath = "224C2C35-44DC-4E23-8F5E-E948AC746C6D/";
            targetPath += DateTime.Now.Year;
            targetPath += "_";
            DateTime tDT = System.DateTime.Now;
            if (tDT.Month < 10) { targetPath += "0"; targetPath += tDT.Month; }
            else
                targetPath += tDT.Month;
            targetPath += "_";
            if (tDT.Day < 10) { targetPath += "0"; targetPath += tDT.Day; }
            else
                targetPath += tDT.Day;
            targetPath += "_";

            if (tDT.Hour < 10) { targetPath += "0"; targetPath += tDT.Hour; }
            else
                targetPath += tDT.Hour;
            // Without a descriptor nothing is written. The pending text is kept for a later call
            // unless it has grown past 50 * 1024 = 51,200 characters; at that size it is dropped,
            // so the buffer cannot grow without bound.
            FileSysObjectDescriptor fsd = FileSysUserCache.GetStorageDescriptor(targetPath, identityTicket, false);
            if (fsd == null)
            {
                // this user has not setup a storage log system, do nothing
                // clearn all the pending build up log to save the memory
                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_PendingChangeLogs != null && m_PendingChangeLogs.Length > 50 * 1024)
                        {
                            m_PendingChangeLogs = null;
                        }
                    }
                    catch (Exception dddd)
                    {
                    }
                }
                return;
            }
            // The client is built from the descriptor's resolved settings, so LoadFile and
            // WriteFile address the same storage and path.
            WcfClientLibStorage client = new WcfClientLibStorage(identityTicket, fsd.ResolvedGsd.RawXml,
                fsd.ResolvedDomainId);
            client.x_glad_homeconfig = fsd.ResolvedGsdHome.RawXml;
            // LoadFile gives an empty string for a log that does not exist yet and null only when
            // reading failed.
            logContent = LoadFile(fsd, client);

            // Nothing is uploaded without the old content, because the upload sends the full file
            // text built from logContent. The same 51,200-character cap decides whether the
            // pending text survives.
            if (logContent == null)
            {
                //log could not be read

                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_PendingChangeLogs != null && m_PendingChangeLogs.Length > 50 * 1024)
                        {
                            m_PendingChangeLogs = null;
                        }
                    }
                    catch (Exception dddd)
                    {
                    }
                }
                return;
            }


            // The buffer is taken and cleared in one locked step, so entries added during the
            // upload start a fresh buffer for the next call.
            lock (CACHE_LOCK)
            {
                if (m_PendingChangeLogs != null)
                {
                    clString = m_PendingChangeLogs.ToString();
                    m_PendingChangeLogs = null;
                }
            }
            // Another caller may have drained the buffer since the first check, leaving nothing to
            // append.
            if (string.IsNullOrEmpty(clString))
                return;
          
            logContent += clString;

            try
            {
                WriteFile(fsd, client, logContent);
            }
            catch (Exception bbbb)
            {
            }
        }

        /// <summary>
        /// Emails the given notifications to the owner. Up to three are sent as one email each,
        /// built from an action sentence and an HTML-encoded detail. Larger batches are joined into
        /// a single email of encoded sentences. Nothing is sent when the owner's account is marked
        /// deleted; if the ticket or user lookup throws, sending goes ahead.
        /// </summary>
        public void InternalSendNotification(List<FileSysNotification> q)
        {
            if (q == null)
                return;
            string identityTicket = null;
            try
            {
                identityTicket = AccessTicket.GetIdentityTicket(0, m_User.UserId);
                SingleUser sUser = AccessTicket.GetUserFromTicker(identityTicket);
                if (sUser != null)
                {
                    if (sUser.IsDeleted)
                        return;
                }              
            }
            catch (Exception e1)
            { 
            }
            // The split is at three: a batch of 3 gives three emails, a batch of 4 gives one
            // combined email.
            if (q.Count <= 3)
            {
                foreach (FileSysNotification n in q)
                {
                    try
                    {
                        // Each sentence starts with OrigUserId and a space, for example "<name>
                        // delete file 'docs/a.txt'".
                        string s = n.OrigUserId + " ";
                        string target = n.Target;
                        int p = target.LastIndexOf('/');
                        // The description stays the detail for comments and description changes;
                        // the other listed operations replace it with 'Full Path:' and the target,
                        // and renames put the new name from Desc into the sentence.
                        string extraInfo = n.Desc;
                        switch (n.OpType)
                        {
                            case FileSysOperationType.ChangeDescription:
                                s += "updated description for '" + target + "'";
                                break;
                            case FileSysOperationType.Comment:
                                s += "added new comment for '" + target + "'";
                                break;
                            case FileSysOperationType.DeleteDirectory:
                                s += "delete folder '" + target + "'";
                                extraInfo = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.DeleteFile:

                                s += "delete file '" + target + "'";
                                extraInfo = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.MkDir:

                                s += "create new folder '" + target + "'";
                                extraInfo = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.RenameDirectory:
                            case FileSysOperationType.RenameFile:

                                s += "rename '" + target + "' to '" + n.Desc + "'";
                                extraInfo = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.Update:

                                s += "updated file '" + target + "'";
                                extraInfo = "Full Path:" + n.Target;
                                break;
                        }
                        // The detail is HTML-encoded before sending, and an exception for one
                        // notification does not stop the rest of the batch.
                        EmailUtils.SendCustomerEmail(m_User.UserEmail, s, WebUtility.HtmlEncode(extraInfo), true);
                    }
                    catch (Exception eew)
                    {
                    }
                }
            }
            else
            {// send as one message
                // The combined body holds only the sentences, each HTML-encoded and followed by
                // '<br>', for example 'a updated file 'x'<br>b delete file 'y'<br>'.
                string extraInfo = "";
                foreach (FileSysNotification n in q)
                {
                    try
                    {
                        string s = n.OrigUserId + " ";
                        string target = n.Target;
                        string extra = n.Desc;
                        switch (n.OpType)
                        {
                            case FileSysOperationType.ChangeDescription:
                                s += "updated description for '" + target + "'";
                                break;
                            case FileSysOperationType.Comment:
                                s += "added new comment for '" + target + "'";
                                break;
                            case FileSysOperationType.DeleteDirectory:
                                s += "delete folder '" + target + "'";
                                extra = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.DeleteFile:

                                s += "delete file '" + target + "'";
                                extra = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.MkDir:

                                s += "create new folder '" + target + "'";
                                extra = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.RenameDirectory:
                            case FileSysOperationType.RenameFile:

                                s += "rename '" + target + "' to '" + n.Desc + "'";
                                extra = "Full Path:" + n.Target;
                                break;
                            case FileSysOperationType.Update:

                                s += "updated file '" + target + "'";
                                extra = "Full Path:" + n.Target;
                                break;
                        }
                        extraInfo += WebUtility.HtmlEncode(s);
                        extraInfo += "<br>";
                    }
                    catch (Exception bbbbb)
                    {
                    }
                }
                try
                {
                    // The combined email goes out once even if every item threw while formatting,
                    // in which case its body is empty.
                    EmailUtils.SendCustomerEmail(m_User.UserEmail, "Tallanor Cloud Folder Change Notification", extraInfo, true);
                }
                catch (Exception bbbb)
                {
                }
            }
        }
        /// <summary>
        /// Takes the whole queue under the lock and leaves the field null, so notifications added
        /// meanwhile start a new queue; the email work then runs outside the lock.
        /// </summary>
        public void SendNotification()
        {
            List<FileSysNotification> q = null;
            lock (CACHE_LOCK)
            {
                q = PendingNotification;
                PendingNotification = null;
            }
            if (q == null)
                return;

            try
            {
                InternalSendNotification(q);
            }
            catch (Exception ww)
            {
            }
        }

        /// <summary>
        /// Queues one notification. An earlier entry with the same user, target and operation,
        /// compared case-insensitively, is replaced, so a burst of edits to one item yields a
        /// single email line.
        /// </summary>
        public void AddNotificationToQ(FileSysNotification n)
        {
            List<FileSysNotification> q = null;
            lock (CACHE_LOCK)
            {
                // A queue holding more than 50 entries, that is 51 or more, is sent right away
                // before the new item is added, so the queue stays bounded even when
                // SendNotification is not being called.
                if (PendingNotification != null && PendingNotification.Count > 50)
                {
                    q = PendingNotification;
                    PendingNotification = null;
                }
            }
            if (q != null)
            {
                // this must be a problem with the user's setting
                // we should start from clean slate
                InternalSendNotification(q);
            }
            lock (CACHE_LOCK)
            {
                try
                {
                    if (PendingNotification == null)
                        PendingNotification = new List<FileSysNotification>();
                    // Removing inside the foreach works only because the loop breaks right after;
                    // continuing would throw on the changed list. The new entry goes to the end,
                    // so queue order follows each item's latest change.
                    foreach (FileSysNotification comp in PendingNotification)
                    {
                        if (string.Compare(comp.OrigUserId, n.OrigUserId, true) == 0
                                && string.Compare(comp.Target, n.Target, true) == 0
                                && comp.OpType == n.OpType)
                        {
                            PendingNotification.Remove(comp);
                            break;
                        }
                    }
                    PendingNotification.Add(n);
                }
                catch (Exception soo)
                {
                }
            }
        }
        // this type of atomic op only handles Stream
        public static Result WriteFile(FileSysObjectDescriptor fsd, WcfClientLibStorage client, string content)
        {
            // Uploads content as the file at fsd.ResolvedPath. It opens an upload session and
            // sends the text through the multipart helper, or as one PUT or POST of its UTF-8
            // bytes to the session URL with headers from the session's Meta. A session refused for
            // over-capacity returns NOT_ENOUGH_STORAGE, and Success is set only when the storage
            // answers without an exception.
            Result result = new Result();
            UploadResult ur = client.Storage_CreateUploadSession(fsd.ResolvedPath, null);
            if (ur.Reason != null
                && ur.Reason == FAILED_REASON.OVERCAPACITY.ToString("f"))
            {//If it failed because OverCapcacity
                result.Success = false;
                result.Reason = FAILED_REASON.NOT_ENOUGH_STORAGE.ToString("f");
                return result;
            }            
            // In multipart mode the helper's result is returned as it stands.
            if (ur.Success && ur.NextStep == NEXT_STEP.MULTIPART.ToString("f"))
            {
                return PutUploadHandler.UploadStringToRemoteUrl(ur.Url, ur.FormPostFileField, ur.FormPostFileName, content);
            }
            string url = "";

            // A 'url' entry in Para, matched case-insensitively, takes precedence over ur.Url, and
            // the last such entry wins; with neither, the result is returned untouched.
            foreach (NamedValue nv in ur.Para)
            {
                if (string.Compare(nv.Name, "url", true) == 0)
                {
                    url = nv.Value;
                }
            }
            if (string.IsNullOrEmpty(url))
            {
                url = ur.Url;
                if (string.IsNullOrEmpty(url))
                    return result;
            }

            byte[] Content = System.Text.Encoding.UTF8.GetBytes(content);
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
            ((System.Net.HttpWebRequest)webRequest).ServicePoint.ConnectionLeaseTimeout = 20000;
            ((System.Net.HttpWebRequest)webRequest).ServicePoint.MaxIdleTime = 60000;
            // The content type starts empty and is set only when Meta supplies one; the method is
            // PUT unless the session asks for POST.
            webRequest.ContentType = "";
            webRequest.Method = "PUT";
            if (ur.Method == "POST")
            {
                webRequest.Method = ur.Method;
            }

            webRequest.ContentLength = Content.Length;

            if (ur.Meta != null)
            {
                foreach (NamedValue nv in ur.Meta)
                {
                    // A Meta value that is empty or the text 'null' clears that header instead of
                    // setting it, with Content-Type cleared through the property; any other entry
                    // sets or overwrites its header.
                    if (string.IsNullOrEmpty(nv.Value) || string.Compare(nv.Value, "null", true) == 0)
                    {
                        if (string.Compare(nv.Name, "Content-Type", true) == 0)
                            webRequest.ContentType = "";
                        else
                        {
                            try
                            {
                                webRequest.Headers.Remove(nv.Name);
                            }
                            catch (Exception ddd)
                            {
                            }
                        }
                        continue;
                    }
                    if (string.Compare(nv.Name, "Content-Type", true) == 0)
                        webRequest.ContentType = nv.Value;
                    else webRequest.Headers[nv.Name] = nv.Value;
                }
            }

            Stream stream = null;
            try
            {
                stream = webRequest.GetRequestStream();
                stream.Write(Content, 0, Content.Length);
                stream.Flush();

                // The response is fetched and disposed to complete the request and release its
                // connection; an error status throws, skipping the Success assignment.
                WebResponse webResponse = webRequest.GetResponse();
                using (HttpWebResponse httpWebResponse = ((HttpWebResponse)webResponse))
                {
                }
                result.Success = true;
            }
            catch (Exception ceep)
            {
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return result;
        }
        /// <summary>
        /// Returns the log file's text, an empty string when the log does not exist yet, or null
        /// when it cannot be read. An 'Invalid path' answer makes it create every parent folder of
        /// the path, one level at a time, and the log is then treated as empty.
        /// </summary>
        public string LoadFile(FileSysObjectDescriptor fsd, WcfClientLibStorage client)
        {
            string s = "";
            DownloadResult dr = client.Storage_CreateDownloadSession(fsd.ResolvedPath);
            if (!dr.Success)
            {
                if (string.Compare("Invalid path", dr.StatusDescription, true) == 0)
                {
                    //need to create all these folders
                    string[] Adirs = fsd.ResolvedPath.Split(new char[] { '/' });
                    // For 'a/b/c/log' the calls create 'a', 'a/b' and 'a/b/c'; the loop stops at
                    // Length - 2, so the last part, the file itself, is left out.
                    string adirs = Adirs[0];
                    client.Storage_MkDir(adirs);
                    for (int i = 1; i <= Adirs.Length - 2; i++)
                    {
                        adirs += "/";
                        adirs += Adirs[i];
                        client.Storage_MkDir(adirs);
                    }
                    return s; //just return empty string
                }
                // A storage that reports the file missing (the file server) has no log yet, as a 404 below.
                if (dr.Reason == FAILED_REASON.FILE_NOT_EXIST.ToString("f"))
                    return s;
                return null;
            }
            try
            {
               
                HttpWebRequest webRequest = ((HttpWebRequest)System.Net.WebRequest.Create(dr.Url));
                webRequest.ServicePoint.ConnectionLeaseTimeout = 20000;
                webRequest.ServicePoint.MaxIdleTime = 60000;
                webRequest.Method = "GET";
                // Empty Meta values are skipped rather than sent as empty headers.
                if (dr.Meta != null)
                {                    
                    foreach (NamedValue nv in dr.Meta)
                    {
                        if (string.IsNullOrEmpty(nv.Value))
                        {
                            continue;
                        }
                        webRequest.Headers.Add(nv.Name, nv.Value);
                    }
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        StreamReader sr = new StreamReader(stream);
                        s = sr.ReadToEnd();
                        sr.Close();
                        stream.Close();
                    }
                    webResponse.Close();
                }
            }
            catch (Exception e)
            {
                // An exception whose message contains '404' keeps the empty string, treating a
                // missing file as an empty log; any other failure returns null, so WriteChangeLog
                // uploads nothing.
                if (-1 == e.Message.IndexOf("404"))
                    s = null;
            }
            return s;
        }
    }
}
