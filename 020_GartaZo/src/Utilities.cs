using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;

namespace GartaZo
{
	/// <summary>
	/// Utilities concerned with file transfers.  This class is not intended to be invoked directly.  Use FileUploader
	/// and FileDownloader classes instead.
	/// </summary>
	internal class Utilities : Transport
	{
		/// <summary>
		/// Returns the address of the storage node that is ideal for uploading a file of the size specified.  This method
		/// should only be used in cases where the caller doesn't already have the upload info from the SaveFile API method.
		/// </summary>
		/// <returns>Returns address of a storage node suitable for uploading a file of fileLength bytes.</returns>
		internal static UploadNode GetUploadNode(AccountLogin accountLogin, Int64 fileLength)
		{
			APIParam sizeParam = new APIParam("sizeBytes", fileLength.ToString());
			APIParam[] parms = new APIParam[] { sizeParam };

			XmlDocument response = Transport.ExecuteCommand(APICommands.GET_UPLOAD_NODE, parms, accountLogin);

			XmlNode getUploadNodeResult = response.SelectSingleNode("Response/GetUploadNode");

			// The caller gets whatever the node holds; if the element is absent, null is passed to
			// UploadNode.
			return new UploadNode(getUploadNodeResult);
		}

        //
        // contains the new code allowing various allocation of uploadNodes instead of all one uplaodNode
        public static UploadStorageNode GetStorageNode(AccountLogin accountLogin, 
                                                        Int64 fileLength = 1048576)
        {
            APIParam sizeParam = new APIParam("sizeBytes", fileLength.ToString());
            APIParam[] parms = new APIParam[] { sizeParam };

            XmlDocument response = Transport.ExecuteCommand(APICommands.GET_STORAGE_NODE, parms, accountLogin);

            XmlNode getUploadNodeResult = response.SelectSingleNode("Response/GetStorageNode");

            return new UploadStorageNode(getUploadNodeResult);
        }
		
        // extended API command to add two more arguments, file overwrite and Dst folder path
        // This is the recommanded when the destination is known
        // Use the API command for getting the GetUploadNodeEx. This is used to set the overwrite flag.
        public static UploadStorageNode GetStorageNodeEx(AccountLogin accountLogin, Int64 fileLength, string DstPath)
        {
            APIParam sizeParam = new APIParam("sizeBytes", fileLength.ToString());
            // Overwrite is always requested as true and IP restriction as false; callers cannot
            // change either.
            APIParam overWriteParam = new APIParam("fileOverwrite", "true");
            APIParam dstFolderParam = new APIParam("destFolderPath", DstPath);
            APIParam ipRestrictedParam = new APIParam("ipRestricted", "false");

            APIParam[] parms = new APIParam[] { sizeParam, overWriteParam, dstFolderParam, ipRestrictedParam };

            XmlDocument response = Transport.ExecuteCommand(APICommands.GET_STORAGE_NODE_EX, parms, accountLogin);

            // The extended command answers under the same GetStorageNode element as the plain one.
            XmlNode getUploadNodeResult = response.SelectSingleNode("Response/GetStorageNode");

            return new UploadStorageNode(getUploadNodeResult);
        }
        /// <summary>
        /// Same request as GetStorageNodeEx, with consumerIP added only when one is supplied.
        /// </summary>
        public static UploadStorageNode GetStorageNodeLBA(AccountLogin accountLogin, Int64 fileLength, string DstPath, string ConsumerIP)
        {
            APIParam[] parms;           
            if (string.IsNullOrEmpty(ConsumerIP))
            {
                APIParam sizeParam = new APIParam("sizeBytes", fileLength.ToString());
                APIParam overWriteParam = new APIParam("fileOverwrite", "true");
                APIParam dstFolderParam = new APIParam("destFolderPath", DstPath);
                APIParam ipRestrictedParam = new APIParam("ipRestricted", "false");
                parms = new APIParam[] { sizeParam, overWriteParam, dstFolderParam, ipRestrictedParam };
            }else
            {
                APIParam sizeParam = new APIParam("sizeBytes", fileLength.ToString());
                APIParam overWriteParam = new APIParam("fileOverwrite", "true");
                APIParam dstFolderParam = new APIParam("destFolderPath", DstPath);
                APIParam ipRestrictedParam = new APIParam("ipRestricted", "false");
                APIParam consumerIP = new APIParam("consumerIP", ConsumerIP);
                parms = new APIParam[] { sizeParam, overWriteParam, dstFolderParam, ipRestrictedParam , consumerIP};
            }
            XmlDocument response = Transport.ExecuteCommand(APICommands.GET_STORAGE_NODE_EX, parms, accountLogin);

            XmlNode getUploadNodeResult = response.SelectSingleNode("Response/GetStorageNode");

            return new UploadStorageNode(getUploadNodeResult);
        }
        /// <summary>
        /// The path is sent as given; callers must make it absolute first if the server expects
        /// that.
        /// </summary>
        public static BrasavexFileInfo GetPathInfo(AccountLogin accountLogin, string path)
        {
            APIParam pathParam = new APIParam("itemPath", path);
            APIParam[] parms = new APIParam[] { pathParam };

             XmlDocument response = Transport.ExecuteCommand(APICommands.GET_PATH_INFO, parms, accountLogin);

             XmlNode pathInfoResult = response.SelectSingleNode("Response/GetPathInfo");

             return new BrasavexFileInfo(pathInfoResult);
        }

		/// <summary>
		/// Returns a list of storage nodes one of which must be invoked to retrieve a file.
		/// </summary>
		internal static string GetFileDownloadNode(AccountLogin accountLogin, string filePath)
		{
			string[] absolutePaths = new string[] { filePath };

			string[] downloadAddresses = GetFileDownloadNodes(accountLogin, absolutePaths);

			// Throws IndexOutOfRangeException if the server returns no DownloadNode elements.
			return downloadAddresses[0];
		}

		/// <summary>
		/// Helper method to assemble multiple addresses of a storage nodes on which a file or set of files reside.
		/// </summary>
		private static string[] GetFileDownloadNodes(AccountLogin accountLogin, string[] filePaths)
		{
			List<APIParam> parms = new List<APIParam>();

			foreach (string filePath in filePaths)
			{
				parms.Add(new APIParam("filePath", filePath));
			}

			XmlDocument response = Transport.ExecuteCommand(APICommands.GET_DOWNLOAD_NODES, parms.ToArray(), accountLogin);

			List<string> downloadAddresses = new List<string>();

			XmlNodeList nodes = response.SelectNodes("Response/DownloadNode");
			foreach (XmlNode node in nodes)
			{
				downloadAddresses.Add(node.InnerText);
			}

			return downloadAddresses.ToArray();
		}

		/// <summary>
		/// Sends one filePath parameter per path, so the result order is whatever order the server
		/// returns the Download elements in.
		/// </summary>
		internal static string[] GetFileDownloadLinks(AccountLogin accountLogin, string[] filePaths, int expiration,
													string restrictedIP)
		{
			List<APIParam> parms = new List<APIParam>();

			foreach (string filePath in filePaths)
			{
				parms.Add(new APIParam("filePath", filePath));
			}

			parms.Add(new APIParam("expiration", expiration.ToString()));

			// The link is only IP-restricted when a non-empty IP is given.
			if (!String.IsNullOrEmpty(restrictedIP))
			{
				parms.Add(new APIParam("restrictedIP", restrictedIP));
			}

			XmlDocument response = Transport.ExecuteCommand(APICommands.GET_DOWNLOAD_LINKS, parms.ToArray(), accountLogin);

			List<string> downloadLinks = new List<string>();

			XmlNodeList nodes = response.SelectNodes("Response/Download");
			foreach (XmlNode node in nodes)
			{
				XmlNode downloadUrl = node.SelectSingleNode("DownloadURL");
				downloadLinks.Add(downloadUrl.InnerText);
			}

			return downloadLinks.ToArray();
		}

        // For several hours,  the link would probabaly be working. But any new client would have to 
        // request the below function to download the file.
        public static string GetOptimalFileDownloadLinks(AccountLogin accountLogin, string filePath, int expiration)
        {
            List<APIParam> parms = new List<APIParam>();
            parms.Add(new APIParam("filePath", filePath));
            parms.Add(new APIParam("expiration", expiration.ToString()));
           
            XmlDocument response = Transport.ExecuteCommand(APICommands.GET_OPTIMAL_URLS, parms.ToArray(), accountLogin);

            XmlNodeList nodes = response.SelectNodes("Response/Download");
            // Only the first Download element is used; null means the server returned none.
            foreach (XmlNode node in nodes)
            {
                XmlNode downloadUrl = node.SelectSingleNode("DownloadURL");
                return downloadUrl.InnerText;
            }

            return null;
        }

        public static string GetOptimalFileDownloadLinksLBA(AccountLogin accountLogin, string filePath, int expiration,
                                                            string ConsumerIP)
        {
            List<APIParam> parms = new List<APIParam>();
            parms.Add(new APIParam("filePath", filePath));
            // Empty or null ConsumerIP is left out so the server chooses without a consumer
            // address.
            if (!string.IsNullOrEmpty(ConsumerIP)) parms.Add(new APIParam("consumerIP", ConsumerIP));
            parms.Add(new APIParam("expiration", expiration.ToString()));
            parms.Add(new APIParam("ipRestricted", "false"));

            XmlDocument response = Transport.ExecuteCommand(APICommands.GET_OPTIMAL_URLS, parms.ToArray(), accountLogin);

            XmlNodeList nodes = response.SelectNodes("Response/Download");
            foreach (XmlNode node in nodes)
            {
                XmlNode downloadUrl = node.SelectSingleNode("DownloadURL");
                return downloadUrl.InnerText;
            }

            return null;
        }
		/// <summary>
		/// Make an absolute path from a relative path.  This method will not have an effect on absolute paths.
		/// </summary>
		internal static string MakeAbsolutePath(string appName, string username, string path)
		{
			// A path starting with "//" counts as absolute and is returned unchanged. Otherwise
			// "docs/a.txt" with app "app" and user "bob" becomes "//app/bob/docs/a.txt". An empty
			// path throws on path[0].
			string absolutePath = path.IndexOf("//") == 0 ? path : "//" + appName + "/" + username + (path[0] == '/' ? "" : "/") + path;
			return absolutePath;
		}
        //make absolute path for sky drive.
        internal static string MakeAbsolutePath(string pathRoot, string path)
        {
            StringBuilder sb = new StringBuilder();
            // A path starting with "//" is taken as already absolute and ignores pathRoot.
            if (path.IndexOf("//") == 0)
            {
                sb.Append(path);
            }
            else
            {
                // pathRoot is //FIRST_APP/username/SkyDrive

                sb.Append(pathRoot);
                // need root's end with "/"
                if (pathRoot[pathRoot.Length - 1] != '/')
                {
                    // Ensures exactly one '/' between root and path: root "//a/b" with "/x" gives
                    // "//a/b/x".
                    sb.Append("/");
                }
                if (path[0] == '/')
                {
                    // Only one leading slash is removed, so "//" paths never reach this branch.
                    sb.Append(path.Substring(1));
                }
                else
                {
                    sb.Append(path);
                }

            }
            return sb.ToString();
        }
        /// <summary>
        /// Asks the server to fetch targetUrl into destinationPath; the callback is sent only when
        /// non-empty, and the response body is not read beyond the error check in ExecuteCommand.
        /// </summary>
        internal static void PerformSideload(string targetUrl, string destinationPath, string callbackURL,
                                           AccountLogin accountLogin)
        {
            List<APIParam> apiParamList = new List<APIParam>();

            apiParamList.Add(new APIParam("targetURL", targetUrl));
            apiParamList.Add(new APIParam("destFilePath", destinationPath));

            if (!string.IsNullOrEmpty(callbackURL))
            {
                apiParamList.Add(new APIParam("callbackURL", callbackURL));
            }

            Transport.ExecuteCommand(APICommands.SIDELOAD_URL, apiParamList.ToArray(), accountLogin);

        }

	}
}
