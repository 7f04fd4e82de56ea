using System;
using System.IO;
using System.Net;

namespace GartaZo
{
	/// <summary>
	/// Public class used to download file from the Brasavex grid.
	/// </summary>
	public class FileDownloader
	{
		private AccountLogin accountLogin;
		private long sizeBytes;
		private long bytesDownloaded = 0;

		private bool isDownloadInProgress = false;

		static readonly int DOWNLOAD_LINK_EXPIRATION_DEFAULT = 14400;

		internal FileDownloader(AccountLogin accountLogin)
		{
			this.accountLogin = accountLogin;
		}

		/// <summary>
		/// Returns the percentage pertaining to how much of a file has been downloaded.
		/// </summary>
		/// <returns>Percentage downloaded expressed as an integer between 0 and 100.</returns>
		public int GetPercentageDownloaded()
		{
			// Before the first download, or after one ends, this reports 0 even if the last
			// transfer completed.
			if (!isDownloadInProgress) return 0;

			// Integer division truncates, so 1023 of 2048 bytes gives 49. While the size is unknown
			// or 0 this reports 0, and the multiply is done in long so large sizes do not
			// overflow.
			if (sizeBytes == 0) return 0;
			return (int)((bytesDownloaded*100)/sizeBytes);
		}


		/// <summary>
		/// Writes the remote file to disk; any exception from the download is rethrown after the
		/// partial file is removed.
		/// </summary>
		public void DownloadToLocalFile(string path, string localFilePath, bool pathContainsNewFileName)
		{
			string  outFilePath;

            if (pathContainsNewFileName)
            {
                // localFilePath contains the full local path including the file name
                outFilePath = localFilePath;
            }
            else
            {
                // localFilePath is a folder, take the file name from path
                int idx = path.LastIndexOf('/');
                // When path has no '/', LastIndexOf returns -1 and the whole path becomes the file
                // name.
                string filename = path.Substring(idx + 1);
                // Throws on an empty localFilePath because the last character is read directly.
                if (localFilePath[localFilePath.Length - 1] == '\\')
                {
                    // just add the local name
                    outFilePath = localFilePath + filename;
                }
                else
                {
                    outFilePath = localFilePath + "\\" + filename;
                }
            }
			try
			{
				// FileMode.Create truncates an existing file of the same name before any bytes
				// arrive.
				using (FileStream fileStream = new FileStream(outFilePath, FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write))
				{
					DownloadToStream(path, fileStream);
				}
			}
			catch
			{
				//Attempt to clean up partial file
				try
				{
					// The delete runs even when the failure came from opening the file, so an
					// existing file may already have been truncated.
					FileInfo partialFile = new FileInfo(outFilePath);
					partialFile.Delete();
				}
				catch
				{ }
				throw;
			}
		}

        // The below two functions get download links for a path in Brasavex format.
        // It returns similar directory structure in the url that is stored on the Brasavex.
        // Starting user can just copy the url and paste it in the browser to download the video. 
        public string GetDownloadLink4SeveralHrs(string path)
        {
            // Relative paths are rooted under the app name and username before the link is
            // requested.
            string absolutePath = Utilities.MakeAbsolutePath(this.accountLogin.AppName, this.accountLogin.Username, path);
            string downloadLinkLocal = Utilities.GetOptimalFileDownloadLinks(this.accountLogin,
                                                                        absolutePath, DOWNLOAD_LINK_EXPIRATION_DEFAULT);
            return downloadLinkLocal;
        }
       
        public string GetDownloadLink4SeveralHrsLBA(string path, string IP)
        {
            string absolutePath = Utilities.MakeAbsolutePath(this.accountLogin.AppName, this.accountLogin.Username, path);
            // The IP is passed through as consumerIP; a null or empty IP is simply left out of the
            // request.
            string downloadLinkLocal = Utilities.GetOptimalFileDownloadLinksLBA(this.accountLogin, absolutePath, DOWNLOAD_LINK_EXPIRATION_DEFAULT, IP);
            return downloadLinkLocal;
        }
		/// <summary>
		/// Method the writes incoming file to a stream. The stream can be any .NET stream that is writable.
		/// </summary>
		/// <param name="path">Path of file to download. Path can be absolute or relative. If relative, relative root will be the username.</param>
		/// <param name="writeStream">Stream to write contents of file to.</param>
		public void DownloadToStream(string path, Stream writeStream)
		{
			// One downloader tracks a single transfer; the flag is not synchronized, so two
			// threads can both pass this check.
			if (isDownloadInProgress)
			{
				throw new SDKException("A file is already being downloaded.");
			}

			isDownloadInProgress = true;
			// Reset before sizeBytes is set, so progress reads during link lookup still divide by
			// the previous sizeBytes.
			bytesDownloaded = 0;

			try
			{
				string absolutePath = Utilities.MakeAbsolutePath(accountLogin.AppName, accountLogin.Username, path);

				using (WebClient client = new WebClient())
				{
					// assume only one url is returned since we are getting for one file
					string downloadUrl = Utilities.GetFileDownloadLinks(this.accountLogin, new string[] {absolutePath},
						DOWNLOAD_LINK_EXPIRATION_DEFAULT, null)[0];

					//The call to OpenRead only retrieves the response headers.  The body of the  response
					//must be read from the stream returned by OpenRead.
					using (Stream readStream = client.OpenRead(downloadUrl))
					{
						//Record total size of file for status reporting
						sizeBytes = Int64.Parse(client.ResponseHeaders["Content-Length"]);

						//Carry out actual file download
						int bytes;
						// A 2048 byte buffer means progress advances in steps of at most 2048
						// bytes.
						byte[] buffer = new byte[2048];

						while ((bytes = readStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							writeStream.Write(buffer, 0, bytes);

							bytesDownloaded = bytesDownloaded + bytes; //Keep tabulating operation status
						}
					}
				}
			}
			finally
			{
				// Cleared even on failure so the next call is not blocked by a stale in-progress
				// state.
				isDownloadInProgress = false;
			}
		}

	}
}
