using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace GartaZo
{
    //-------------------------------------------
    // public call to the master account object
    public class MasterAccountSession : Session
    {
        // constructor
        internal MasterAccountSession(AccountLogin accountLogin) : base(accountLogin) { }

        //---------------------------
        // USER Impersonation commands

        // Master account methods have the option to impersonate a user, so these actions are executed aginst the selected users account rather
        // than the master account.  Just call ImpersonateUser() and set the username you wish to impersonate.  All commands will now be 
        // ran against that user's account until you stop impersonating that use by calling StopUserImpersonation()
        
        // start impersonating a user account
        public void ImpersonateUser(string username)
        {
            // Later commands send this name in place of the master account's own, until
            // StopUserImpersonation restores the login username.
            this.username = username;
        }

        // stop impersonating a user account and go back to using the master account
        public void StopUserImpersonation()
        {
            // Restoring the login username is what ListHostedItems compares against,
            // case-insensitively, to decide whether impersonation is active.
            this.username = this.AccountLogin.Username;
        }

        //-------------------
        // Account Management

        // creates a child account
        public void CreateChildAccount(string userName, string password, string firstName, string lastName,
            string middleInitial, string phoneNumber, string emailAddress, EmailFormat emailFormat, string addressLine1,
            string addressLine2, string city, string state,  Countries country, string postalCode)
        {
            // Username, password, country and email format are always sent; every other field is
            // sent only when it is neither null nor empty.
            List<APIParam> parms = new List<APIParam>();

            parms.Add(new APIParam("userName", userName));
            parms.Add(new APIParam("password", password));
            // The country goes out as the enum's numeric value, while the email format goes out as
            // its member name.
            parms.Add(new APIParam("countryID", ((int)country).ToString()));
            parms.Add(new APIParam("emailFormat", emailFormat.ToString()));

            if (!string.IsNullOrEmpty(firstName))
                parms.Add(new APIParam("firstName", firstName));
            if (!string.IsNullOrEmpty(lastName))
                parms.Add(new APIParam("lastName", lastName));
            if (!string.IsNullOrEmpty(emailAddress))
                parms.Add(new APIParam("emailAddress", emailAddress));
            if (!string.IsNullOrEmpty(postalCode))
                parms.Add(new APIParam("postalCode", postalCode));
            if (!string.IsNullOrEmpty(middleInitial))
                parms.Add(new APIParam("middleInitial", middleInitial));
            if (!string.IsNullOrEmpty(phoneNumber))
                parms.Add(new APIParam("phoneNumber", phoneNumber));
            if (!string.IsNullOrEmpty(addressLine1))
                parms.Add(new APIParam("addressLine1", addressLine1));
            if (!string.IsNullOrEmpty(addressLine2))
                parms.Add(new APIParam("addressLine2", addressLine2));
            if (!string.IsNullOrEmpty(city))
                parms.Add(new APIParam("city", city));
            if (!string.IsNullOrEmpty(state))
                parms.Add(new APIParam("state", state));

            // Execute Command
            Transport.ExecuteCommand(APICommands.CREATE_CHILD_ACCOUNT, parms.ToArray(), this.AccountLogin);
        }

        // delete a child account
        public void DeleteChildAccount(string username)
        {
            APIParam[] parms = new APIParam[] {
				new APIParam("userName", username)
			};

            // Execute Command - no need to return results.
            Transport.ExecuteCommand(APICommands.DELETE_CHILD_ACCOUNT, parms, this.AccountLogin);
        }

        // set account thresholds limits
        public void SetAccountLimits(string username, AccountLimitData[] limitsToSet)
        {
            List<APIParam> parms = new List<APIParam>();

            parms.Add(new APIParam("userName", username));
            // A null limits array throws here, before anything is sent.
            foreach (AccountLimitData data in limitsToSet)
            {
                // Each limit is sent with its type name as the parameter name, so two entries of
                // the same type put that name in the request twice.
                parms.Add(new APIParam(data.Type.ToString(), data.Value.ToString()));
            }

            // Execute Command - no need to return results
            Transport.ExecuteCommand(APICommands.SET_ACCOUNT_LIMITS, parms.ToArray(), this.AccountLogin);
        }

        // Get account notes
        public XmlDocument GetAccountNotes(string username)
        {
            XmlDocument notesXML = null;
            APIParam[] parms = new APIParam[] {
				new APIParam("userName", username)
			};

            // Execute Command
            XmlDocument xml = Transport.ExecuteCommand(APICommands.GET_ACCOUNT_NOTES, parms, this.AccountLogin);
            // The notes are expected to arrive URL-encoded inside this element; if the element is
            // missing, node is null and InnerText throws.
            XmlNode node = xml.SelectSingleNode("Response/GetAccountNotes");

            // if the customer does have account notes, load the custom xml
            if (!string.IsNullOrEmpty(node.InnerText))
            {
                // UrlDecode also turns '+' into a space, so notes whose raw text holds '+' come
                // back changed.
                string htmlDecodedData = System.Web.HttpUtility.UrlDecode(node.InnerText);
                notesXML = new XmlDocument();
                // With no resolver, external entities and DTDs in the decoded notes are not
                // fetched while loading.
                notesXML.XmlResolver = null;
                notesXML.LoadXml(htmlDecodedData);
            }

            // Null here means the account has no notes, not an error.
            return notesXML;
        }

        // set account notes
        public void SetAccountNotes(string username, XmlDocument xmlNotes)
        {
            // The notes are sent as raw InnerXml; a null document throws before the request.
            APIParam[] parms = new APIParam[] {
				new APIParam("userName", username),
                new APIParam("xmlNotes", xmlNotes.InnerXml)
			};

            // execute command - no need to return results.
            Transport.ExecuteCommand(APICommands.SET_ACCOUNT_NOTES, parms, this.AccountLogin);        
        }

        // get a file uploader object
        public Uploader GetFileUploader(string username, string destinationFolderPath)
        {
            // Only the username is checked; a null or empty folder path means the user's root.
            if (string.IsNullOrEmpty(username))
                throw new BrasavexException(101, "The username cannot be blank.");

            StringBuilder builder = new StringBuilder();
            // Example: app "docs", user "bob", folder "/a/b" gives "//docs/bob/a/b".
            builder.Append("//" + this.AccountLogin.AppName + "/" + username + "/");

            if (!string.IsNullOrEmpty(destinationFolderPath) && destinationFolderPath != "/")
            {
                // validate that there's no beginning / 
                if (destinationFolderPath[0] != '/')
                {
                    builder.Append(destinationFolderPath);
                }
                else
                {
                    // Only one leading slash is removed, so "//a" still leaves "/a" after the user
                    // segment.
                    builder.Append(destinationFolderPath.Substring(1));                   
                }
            }

            return new Uploader(this.AccountLogin, builder.ToString());
        }

        //------------------
        // Listing Functions

        // list all hosted items in the customers account
        // This call pages the results in a reasonable manner.  Please be cognizant of your result set size.
        public override HostedItem[] ListHostedItems(int pageNumber, int pageSize)
        {
            // Validate not impersonating a user
            if(string.Compare(this.AccountLogin.Username, this.username, true ) != 0)
                throw new SDKException("Cannot list hosted items while impersonating a user.");

            // Listing always uses the master login, which is why an impersonated user is refused
            // above.
            return HostedItem.ListHostedItems(this.AccountLogin, pageNumber, pageSize);
        }

        // This call paginates the list of child account names.  Please be cognizant of the resultset length you retreive.
        public string[] ListChildAccounts(int pageNumber, int pageSize)
        {
            APIParam[] parms = new APIParam[] {
				new APIParam("pageNumber", pageNumber.ToString()),
                new APIParam("pageSize", pageSize.ToString())
		    };

            // Execute Command
            XmlDocument xml = Transport.ExecuteCommand(APICommands.LIST_CHILD_ACCOUNTS, parms, this.AccountLogin);

            // Create return object
            List<string> childAccounts = new List<string>();

            // Every Account element adds one name; an empty page returns an empty array, not null.
            XmlNodeList nodes = xml.SelectNodes("Response/Account");
            foreach (XmlNode node in nodes)
            {
                childAccounts.Add(node.InnerText);
            }

            return childAccounts.ToArray();
        }
    }
}
