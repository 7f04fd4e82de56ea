namespace VelteZo
{
    /// <summary>
    /// The namespace's download helper: the content type of a file name, as user.MimeType gives it.
    /// </summary>
    public class DownloadHandler
    {
        public static string GetMimeType(string FileName)
        {
            return user.MimeType.GetMimeType(FileName);
        }
    }
}
