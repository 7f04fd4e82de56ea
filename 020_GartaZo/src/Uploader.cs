/*
 * Uploads a list of local files or a whole folder tree to a destination path on the service, and
 * tracks the bytes sent so it can report a percentage. UploadFolder and UploadFiles reset the
 * counters, sum file sizes into totalUploadFileSize and choose a local root. PerformUpload then
 * places each file's path after that root under the destination. Files of 2 GiB or more go through
 * the SOAP Transfer proxy in chunks; smaller ones go as one multipart HTTP POST. Both senders add
 * to totalBytesUploaded, which GetPercentageUploaded divides by the total. HasUploadBegun is true
 * once either public method has returned or thrown, so each instance runs one upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using GartaZo.WSTransfer;
using System.Net;
using System.Xml;
using System.Text;
using System.Web.Services.Protocols;
namespace GartaZo
{
    public class Uploader
    {
        /// <summary>
        /// This is 2,147,483,648 bytes, or 2^31. A file of exactly this size or larger takes the
        /// SOAP path, so a 2,147,483,647-byte file still goes by HTTP.
        /// </summary>
        private static readonly long BYTES_IN_TWO_GIGS = 2147483648;

        /// <summary>
        /// FindCommonFolderPath returns this shared zero-length array when two paths share no
        /// leading segment; joined, it gives the root "/".
        /// </summary>
        private static readonly string[] EMPTY_STRING_ARRAY = new string[0];

        private AccountLogin accountLogin;

        private string destinationPath;

        private string[] localPaths;

        /// <summary>
        /// Running count of bytes sent across all files of the current upload. Both upload paths
        /// add to it, and the public methods reset it to zero.
        /// </summary>
        private long totalBytesUploaded = 0;

        /// <summary>
        /// Sum of all file lengths, computed before any byte is sent so the percentage has a fixed
        /// denominator.
        /// </summary>
        private long totalUploadFileSize = 0;

        /// <summary>
        /// Set when UploadFolder or UploadFiles starts and still true after they return or throw,
        /// which blocks a second upload on the same instance.
        /// </summary>
        private bool hasUploadBegun = false;

        /// <summary>
        /// Set after the last file is sent and also on failure, so true means finished, not
        /// succeeded.
        /// </summary>
        private bool isUploadDone = false;

        public bool HasUploadBegun
        {
            get
            {
                return hasUploadBegun;
            }
        }

        public bool IsUploadDone
        {
            get
            {
                return isUploadDone;
            }
        }

        /// <summary>
        /// A null or empty destination is refused here. PerformUpload later reads the destination's
        /// last character, which relies on the string being non-empty.
        /// </summary>
        internal Uploader(AccountLogin accountLogin, string destinationPath)
        {
            this.accountLogin = accountLogin;
            if (String.IsNullOrEmpty(destinationPath))
            {
                throw new SDKException("Destination path cannot be empty.");
            }
            this.destinationPath = destinationPath;
        }

        /// <summary>
        /// Returns the percentage truncated to an integer: 1,500 of 4,000 bytes gives 150,000 /
        /// 4,000 = 37. Multiplying before dividing keeps precision. Before the upload starts, or
        /// with a zero total such as an empty folder, it returns 0 instead of dividing by zero.
        /// </summary>
        public int GetPercentageUploaded()
        {
            if (!hasUploadBegun || (totalUploadFileSize == 0))
            {
                return 0;
            }
            return (int)(((totalBytesUploaded * 100) / totalUploadFileSize));
        }

        /// <summary>
        /// With shouldKeepInFolder the folder's own name is kept under the destination; otherwise
        /// only the paths below it are kept.
        /// </summary>
        public void UploadFolder(string localFolderPath, bool shouldKeepInFolder)
        {
            if (hasUploadBegun)
            {
                throw new SDKException("Download is already in progress.");
            }
            hasUploadBegun = true;
            totalUploadFileSize = 0;
            totalBytesUploaded = 0;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(localFolderPath);
                if (!dir.Exists)
                {
                    hasUploadBegun = false;
                    throw new System.Exception("The following path is invalid: " + localFolderPath);
                }
                string[] filePaths = GetFolderContentPaths(dir);
                string commonPathRoot;
                if (shouldKeepInFolder)
                {
                    // For C:\data\photos, the last "photos" starts at index 8, so the root is
                    // C:\data\ and C:\data\photos\a.jpg arrives as photos/a.jpg under the
                    // destination.
                    commonPathRoot = dir.FullName.Substring(0, dir.FullName.LastIndexOf(dir.Name));
                }
                else
                {
                    commonPathRoot = dir.FullName;
                }
                PerformUpload(filePaths, commonPathRoot);
            }
            catch (System.Exception)
            {
                // This overrides any false set by the steps below, so after a failure the instance
                // reports begun and done, and it refuses another upload.
                hasUploadBegun = true;
                isUploadDone = true;
                throw;
            }
        }

        /// <summary>
        /// Collects full paths recursively: this folder's files first, then each subfolder
        /// depth-first. It adds every file's length to totalUploadFileSize as a side effect, so it
        /// must run after that total is reset. An empty tree yields an empty array.
        /// </summary>
        private string[] GetFolderContentPaths(DirectoryInfo dir)
        {
            List<string> paths = new List<string>();
            FileInfo[] files = dir.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                paths.Add(file.FullName);
                totalUploadFileSize += file.Length;
            }
            DirectoryInfo[] directories = dir.GetDirectories();
            for (int i = 0; i < directories.Length; i++)
            {
                DirectoryInfo d = directories[i];
                paths.AddRange(GetFolderContentPaths(d));
            }
            return paths.ToArray();
        }

        /// <summary>
        /// Every path is checked and sized before anything is sent, so a missing file fails the
        /// call before any upload.
        /// </summary>
        public void UploadFiles(string[] localPaths)
        {
            if (hasUploadBegun)
            {
                throw new SDKException("Download is already in progress.");
            }
            hasUploadBegun = true;
            totalBytesUploaded = 0;
            totalUploadFileSize = 0;
            try
            {
                string[] paths = localPaths;
                for (int i = 0; i < paths.Length; i++)
                {
                    string path = paths[i];
                    FileInfo fInfo = new FileInfo(path);
                    if (!fInfo.Exists)
                    {
                        throw new System.Exception("The following path is invalid: " + path);
                    }
                    totalUploadFileSize += fInfo.Length;
                }
                // The folders the paths share make the common root; what follows it is kept under
                // the destination.
                PerformUpload(localPaths, GetCommonPathRoot(localPaths));
            }
            catch (System.Exception)
            {
                isUploadDone = true;
                hasUploadBegun = true;
                throw;
            }
        }

        /// <summary>
        /// Sends files one at a time in list order. An exception stops the loop, leaving earlier
        /// files uploaded and later ones unsent. isUploadDone is set only after all files have
        /// gone.
        /// </summary>
        private void PerformUpload(string[] localPaths, string commonPathRoot)
        {
            string[] paths = localPaths;
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                FileInfo fInfo = new FileInfo(path);
                // Checked again here because a file may be removed between listing and its turn to
                // send.
                if (!fInfo.Exists)
                {
                    throw new System.Exception("The following path is invalid: " + path);
                }
                string dPath = destinationPath;
                // The root must be strictly shorter than the file's path, or Substring would leave
                // no file name.
                if (commonPathRoot.Length >= fInfo.FullName.Length)
                {
                    throw new SDKException("There is a bug in the SDK.");
                }
                // For the root C:/a/ (5 characters), cutting the first 5 characters from
                // C:\a\b\x.txt leaves b\x.txt, because the root has one character per separator.
                string relPath = path.Substring(commonPathRoot.Length);
                // Indexing the last character works because the constructor refused an empty
                // destination. A slash is added only when missing, so /dest and /dest/ give the
                // same result.
                if (dPath[dPath.Length - 1] != '/')
                {
                    dPath = dPath + '/';
                }
                dPath = dPath + relPath.Replace("\\", "/");
                // Example: /dest plus b\x.txt gives /dest/b/x.txt. A small file is posted to the
                // folder /dest/b/; a large one is appended to the full path.
                if (ShouldPerformSOAPUpload(fInfo))
                {
                    PerformSOAPUpload(fInfo, dPath);
                }
                else
                {
                    // The form post names the file's folder, which keeps the relative path.
                    PerformHTTPUpload(fInfo, dPath.Substring(0, dPath.LastIndexOf('/') + 1));
                }
            }
            isUploadDone = true;
        }

        private bool ShouldPerformSOAPUpload(FileInfo fInfo)
        {
            return fInfo.Length >= BYTES_IN_TWO_GIGS;
        }

        /// <summary>
        /// Streams the file in 64,000-byte chunks (0x100 * 250) through the Transfer proxy, using a
        /// node obtained for this file's size. The final flag is true only on the chunk that brings
        /// the count to the file's length. A 2,147,483,648-byte file makes 33,554 full chunks and a
        /// last one of 27,648 bytes.
        /// </summary>
        private void PerformSOAPUpload(FileInfo fInfo, string destinationPath)
        {
            long bytesUploaded = 0;
            try
            {
                int bufferSize = 0x100 * 250;
                UploadNode uploadNode = Utilities.GetUploadNode(accountLogin, fInfo.Length);
                Transfer transfer = new Transfer();
                // Only the host of the proxy's URL is replaced; its scheme, port and path stay as
                // they were.
                var builder = new UriBuilder(transfer.Url);
                builder.Host = uploadNode.Host;
                transfer.Url = builder.ToString();
                FileStream sourceStream = new FileStream(fInfo.FullName, FileMode.Open, FileAccess.Read);
                try
                {
                    byte[] buffer = new byte[bufferSize];
                    while (true)
                    {
                        int bytesRead = sourceStream.Read(buffer, 0, bufferSize);
                        // Reaching end of file before the count equals the length is treated as a
                        // failure instead of looping forever.
                        if (bytesRead == 0)
                        {
                            throw new System.Exception("An error occured with the upload.");
                        }
                        byte[] chunk = buffer;
                        // A short read gets its own exact-size array so the stale tail of the
                        // shared buffer is not appended. A full read sends the buffer itself,
                        // which the next Read overwrites only after AppendFile has returned.
                        if (bytesRead < bufferSize)
                        {
                            chunk = new byte[bytesRead];
                            Array.Copy(buffer, chunk, bytesRead);
                        }
                        // Bytes are counted for progress as soon as they are read, before the
                        // append call for them runs.
                        bytesUploaded += bytesRead;
                        totalBytesUploaded += bytesRead;
                        if (bytesUploaded == fInfo.Length)
                        {
                            transfer.AppendFile(uploadNode.AccessToken, destinationPath, chunk, true);
                            break;
                        }
                        else
                        {
                            transfer.AppendFile(uploadNode.AccessToken, destinationPath, chunk, false);
                        }
                    }
                }
                finally
                {
                    if ( null != sourceStream )
                        sourceStream.Dispose();
                }
            }
            catch (SoapException e)
            {
                // Any failure marks the upload done and not begun. SOAP faults are wrapped in
                // BrasavexException.
                isUploadDone = true;
                hasUploadBegun = false;
                throw new BrasavexException(e);
            }
            catch (System.Exception)
            {
                isUploadDone = true;
                hasUploadBegun = false;
                throw;
            }
        }

        /// <summary>
        /// These three methods pass the stored login on to Utilities and do not read or change the
        /// upload fields.
        /// </summary>
        public UploadStorageNode GetUploadStorageNode()
        {
            return Utilities.GetStorageNode(accountLogin, 1048576);
        }

        public UploadStorageNode GetUploadStorageNodeEx(long fileLength, string dstpath)
        {
            return Utilities.GetStorageNodeEx(accountLogin, fileLength, dstpath);
        }

        public UploadStorageNode GetUploadStorageNodeLBA(long fileLength, string dstpath, string consuerIP)
        {
            return Utilities.GetStorageNodeLBA(accountLogin, fileLength, dstpath, consuerIP);
        }

        /// <summary>
        /// Sends the whole file in one multipart/form-data POST to the node's Upload.ashx. The
        /// upload token and the URL-encoded destination folder go in the query string. The part's
        /// field name is the file name, and its filename is the full local path.
        /// </summary>
        private void PerformHTTPUpload(FileInfo fInfo, string destinationPath)
        {
            UploadNode uploadNode = Utilities.GetUploadNode(accountLogin, fInfo.Length);
            string uploadURL = "https://" + uploadNode.Host + "/Upload.ashx?uploadToken=" + uploadNode.AccessToken + "&destFolderPath=" + HttpUtility.UrlEncode(destinationPath);
            // Create the HttpWebRequest
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uploadURL);
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webRequest.Method = "POST";
            webRequest.KeepAlive = true;
            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // The opening separator is CRLF, two dashes, the boundary and CRLF, which is the
            // boundary length n plus 6 bytes. The footer adds "--" before its CRLF, so it is n
            // plus 8 bytes.
            byte[] separatorLine = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n Content-Type: application/octet-stream\r\n\r\n";
            string heading = String.Format(headerTemplate, fInfo.Name, fInfo.FullName);
            byte[] readHeading = System.Text.Encoding.UTF8.GetBytes(heading);
            // ContentLength must equal the bytes written, and HttpWebRequest rejects a mismatch.
            // The sum is: file bytes, plus the heading's UTF-8 byte count (not its character
            // count), plus the opening separator twice, plus 2 for the footer's extra "--".
            webRequest.ContentLength = fInfo.Length +
                                       readHeading.Length +
                                       separatorLine.Length * 2 +
                                       2 /* for the closing -- */;
            Stream outputStream = webRequest.GetRequestStream();

            // Write the "header"
            outputStream.Write(separatorLine, 0, separatorLine.Length);
            outputStream.Write(readHeading, 0, readHeading.Length);

            // Write bytes
            FileStream sourceStream = new FileStream(fInfo.FullName, FileMode.Open, FileAccess.Read);
            byte[] readBuffer = new byte[4096];
            int readLen;
            // Each read of up to 4,096 bytes is written, flushed and counted toward progress once
            // it is handed to the request stream, before the server replies.
            while ((readLen = sourceStream.Read(readBuffer, 0, readBuffer.Length)) != 0)
            {
                outputStream.Write(readBuffer, 0, readLen);
                outputStream.Flush();

                totalBytesUploaded += readLen;
            }

            // "Footer"
            separatorLine = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            outputStream.Write(separatorLine, 0, separatorLine.Length);

            // Clean up
            outputStream.Close();
            sourceStream.Close();

            // Process the response
            XmlDocument xmlResponse = new XmlDocument();
            // The response is requested only after the request stream is closed and the full body
            // has been written. The reply is read as ASCII text and loaded as XML.
            WebResponse response = webRequest.GetResponse();

            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
            {
                xmlResponse.Load(reader);
            }

            // The reply must have a root Response element with a ResponseCode child; a code of
            // zero lets the method return normally.
            XmlNode responseNode = xmlResponse.SelectSingleNode("Response");
            XmlNode responseCodeNode = responseNode.SelectSingleNode("ResponseCode");

            // Parses the service's status. Any non-zero code marks the upload as done and raises
            // BrasavexException with the service's error message. The bytes were counted as sent.
            int responseCode = int.Parse(responseCodeNode.InnerText);
            if (responseCode != 0)
            {
                hasUploadBegun = false;
                isUploadDone = true;
                XmlNode errorMessageNode = responseNode.SelectSingleNode("ErrorMessage");
                throw new BrasavexException(responseCode, errorMessageNode.InnerText);
            }
        }

        /// <summary>
        /// Returns the leading folder segments (separated by backslash or slash) shared by all paths, joined with
        /// '/' and ending in '/'. The first path's final segment, the file name, is dropped. For
        /// C:\a\b\x.txt and C:\a\c\y.txt the result is "C:/a/".
        /// </summary>
        private string GetCommonPathRoot(string[] filePaths)
        {
            string[] pathSplit = null;
            string[] paths = filePaths;
            for (int i = 0; i < paths.Length; i++)
            {
                string localPath = paths[i];
                string[] path = localPath.Split(new char[]
				{
					'\\', '/'
				});
                if (pathSplit == null)
                {
                    // The first path seeds the root with all its segments except the last, and
                    // each later path can only shorten it.
                    pathSplit = new string[path.Length - 1];
                    Array.Copy(path, pathSplit, pathSplit.Length);
                }
                else
                {
                    pathSplit = FindCommonFolderPath(pathSplit, path);
                }
            }
            // Joining with '/' puts back one character for each separator that Split removed, so
            // the root's length matches the prefix of the original path, which PerformUpload
            // relies on.
            string commonRootPath = string.Join("/", pathSplit) + "/";
            return commonRootPath;
        }

        /// <summary>
        /// Compares segments with ordinal, case-sensitive equality, so C: and c: differ.
        /// ["C:","a","b"] against ["C:","a","c","y.txt"] stops at index 2 and returns ["C:","a"].
        /// If no segment differs, all of the shorter array is kept.
        /// </summary>
        private static string[] FindCommonFolderPath(string[] path1, string[] path2)
        {
            int commonSize;
            int smallerArraySize = (path1.Length < path2.Length) ? path1.Length : path2.Length;
            if (smallerArraySize == 0)
            {
                commonSize = 0;
            }
            else
            {
                commonSize = smallerArraySize;
                for (int i = 0; i < smallerArraySize; i++)
                {
                    if (path1[i] != path2[i])
                    {
                        commonSize = i;
                        break;
                    }
                }
            }
            // When no segment is shared, the method returns the shared empty array instead of
            // allocating a new one.
            if (commonSize == 0)
            {
                return EMPTY_STRING_ARRAY;
            }
            string[] str = new string[commonSize];
            Array.Copy(path1, str, commonSize);
            return str;
        }
    }
}
