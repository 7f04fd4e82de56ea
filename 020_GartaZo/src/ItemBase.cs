/*
 * Holds the attributes shared by files and folders together with the account login, and sends host
 * and unhost commands for the item's path. It is built either from parsed FSItemAttributes, which
 * derives the path root from the path, or from a search result with a root given by the caller.
 */
using System;
using System.IO;
namespace GartaZo
{
	public abstract class ItemBase
	{
		// Common attributes shared by files and folders:
		protected AccountLogin accountLogin;

		protected DateTime createdDate;
		public string metaData;
		protected string name;
		protected string path;
		protected string pathRoot;

		public DateTime CreatedDate { get { return this.createdDate; } }
		public string Name { get { return this.name; } }
		public string Path { get { return this.path; } }
		public string LastModified { get; set; }
        public string MD5 { get; set; }

		protected ItemBase(AccountLogin accountLogin, FSItemAttributes itemAttributes)
		{
			this.accountLogin = accountLogin;
			this.createdDate = itemAttributes.CreatedDate;
			this.metaData = itemAttributes.MetaData;
			this.name = itemAttributes.Name;
			this.path = itemAttributes.Path;
            this.LastModified = itemAttributes.LastModified;
            this.MD5 = itemAttributes.MD5;

			// Determine path root:
			if (this.path.IndexOf("//") == 0)
			{
				int x = 0;
				int numSlashes = 0;
				for (x = 0; (path[x] == '/' && numSlashes < 3 && x < this.path.Length - 1) || (path[x] != '/' && x < this.path.Length - 1); ++x)
				{
					if (path[x] == '/') ++numSlashes;
				}
				pathRoot = path.Substring(0, x + 1);
			}
			else
			{
				pathRoot = "/";
			}
		}

		/// <summary>
		/// This constructor leaves LastModified and MD5 null and sets the metadata to empty.
		/// </summary>
		internal ItemBase(AccountLogin accountLogin, string pathRoot, SearchItem searchItem)
		{
			this.accountLogin = accountLogin;
			this.createdDate = searchItem.CreatedDate;
			this.metaData = string.Empty;
			this.name = searchItem.ItemName;
			this.path = Utilities.MakeAbsolutePath(pathRoot, searchItem.ItemPath);
			this.pathRoot = pathRoot;
		}

		public void HostItem()
		{
			APIParam[] parms = new APIParam[1];
			// Both commands identify the item only by its full path, passed under the key
			// sharePath.
			parms[0] = new APIParam("sharePath", this.path);

			Transport.ExecuteCommand(APICommands.CREATE_HOSTED_ITEM, parms, this.accountLogin);
		}
		public void RemoveHostedItem()
		{
			APIParam[] parms = new APIParam[1];
			parms[0] = new APIParam("sharePath", this.path);

			Transport.ExecuteCommand(APICommands.REMOVE_HOSTED_ITEM, parms, this.accountLogin);
		}
	}
}
