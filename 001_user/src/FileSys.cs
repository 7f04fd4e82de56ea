using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace user
{
    /// <summary>
    /// The file-server back end (005 and the /storage upload and download handlers): folders and
    /// files of a local or network path, as the callers write it (with '\' separators). RmDir and
    /// DelFile answer false for a path that is not there and leave the Win32 last error at
    /// ERROR_FILE_NOT_FOUND (2) or ERROR_PATH_NOT_FOUND (3), which the callers read.
    /// </summary>
    public static class FileSys
    {
        const int ERROR_FILE_NOT_FOUND = 2;
        const int ERROR_PATH_NOT_FOUND = 3;

        /// <summary>
        /// How long an upload or download ticket stays good after 005 hands it out.
        /// </summary>
        static readonly TimeSpan TicketLifetime = TimeSpan.FromMinutes(30);

        static void SetLastError(int code)
        {
            // The framework's own setter, reached without a platform call.
            typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { code });
        }

        /// <summary>
        /// Folders first, then files; a folder that is not there throws DirectoryNotFoundException.
        /// </summary>
        public static DirResult ListDir(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            DirResult res = new DirResult();
            res.Contents = new List<FileNode>();
            foreach (DirectoryInfo sub in dir.GetDirectories())
            {
                FileNode node = new FileNode(sub.Name);
                node.LastModified = sub.LastWriteTimeUtc.ToString("R");
                res.Contents.Add(node);
            }
            foreach (FileInfo file in dir.GetFiles())
            {
                FileNode node = new FileNode();
                node.Key = file.Name;
                node.Size = file.Length;
                node.LastModified = file.LastWriteTimeUtc.ToString("R");
                node.ETag = GetETag(file);
                node.IsFolder = false;
                res.Contents.Add(node);
            }
            res.Success = true;
            return res;
        }

        static string GetETag(FileInfo file)
        {
            return file.Length.ToString("x") + "-" + file.LastWriteTimeUtc.Ticks.ToString("x");
        }

        public static bool CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>
        /// Removes an empty folder; one with contents throws IOException.
        /// </summary>
        public static bool RmDir(string path)
        {
            if (!Directory.Exists(path))
            {
                SetLastError(ERROR_PATH_NOT_FOUND);
                return false;
            }
            Directory.Delete(path);
            return true;
        }

        public static bool DelFile(string path)
        {
            if (!File.Exists(path))
            {
                SetLastError(ERROR_FILE_NOT_FOUND);
                return false;
            }
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// Moves a file or a folder; false when the source is not there or the target is.
        /// </summary>
        public static bool MoveFile(string from, string to)
        {
            if (File.Exists(to) || Directory.Exists(to))
                return false;
            if (File.Exists(from))
                File.Move(from, to);
            else if (Directory.Exists(from))
                Directory.Move(from, to);
            else
                return false;
            return true;
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static BasicFileInfo GetFileInfo(string path)
        {
            BasicFileInfo info = new BasicFileInfo();
            FileInfo file = new FileInfo(path);
            info.FileExist = file.Exists;
            if (file.Exists)
            {
                info.Size = file.Length;
                info.ETag = GetETag(file);
                info.LastModified = file.LastWriteTimeUtc.ToString("R");
            }
            info.Success = true;
            return info;
        }

        /// <summary>
        /// Reads a ticket 005 hands out: AccessTicket.Encrypt(slot 1) of "path\nuser\nsecret\ntime"
        /// with '+' written as ':'. SUCCESS only for a ticket of this install that is not older than
        /// TicketLifetime.
        /// </summary>
        public static FAILED_REASON ReadTicket(string ticket, out string path, out string userName, out string secret)
        {
            path = userName = secret = null;
            string plain = string.IsNullOrEmpty(ticket) ? null : AccessTicket.Decrypt(ticket.Replace(':', '+'), 1);
            string[] parts = plain == null ? null : plain.Split('\n');
            DateTime issued;
            if (parts == null || parts.Length != 4 ||
                !DateTime.TryParseExact(parts[3], "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out issued))
                return FAILED_REASON.INVALID_TOKEN;
            if (DateTime.Now - issued > TicketLifetime)
                return FAILED_REASON.INVALID_TOKEN_EXPIRED;
            path = parts[0];
            userName = parts[1];
            secret = parts[2];
            return FAILED_REASON.SUCCESS;
        }

        /// <summary>
        /// Writes Length bytes of Input to the file the ticket names, making its folders.
        /// </summary>
        public static FAILED_REASON UploadFilebyTicket(string ticket, Stream Input, long Length)
        {
            string path, userName, secret;
            FAILED_REASON reason = ReadTicket(ticket, out path, out userName, out secret);
            if (reason != FAILED_REASON.SUCCESS)
                return reason;
            try
            {
                using (new Impersonation(userName, secret, path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream output = File.Create(path))
                    {
                        byte[] buffer = new byte[16384];
                        long left = Length;
                        int read;
                        while (left > 0 && (read = Input.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                        {
                            output.Write(buffer, 0, read);
                            left -= read;
                        }
                        return left == 0 ? FAILED_REASON.SUCCESS : FAILED_REASON.UNKNOWN_REASON;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return FAILED_REASON.ACCESS_DENIED;
            }
            catch (IOException)
            {
                return FAILED_REASON.UNKNOWN_REASON;
            }
        }

        public static FAILED_REASON UploadFilebyTicket(string ticket, byte[] Data)
        {
            using (MemoryStream input = new MemoryStream(Data))
                return UploadFilebyTicket(ticket, input, Data.Length);
        }
    }
}
