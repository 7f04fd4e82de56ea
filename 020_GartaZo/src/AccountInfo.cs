using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// Contains account information for a particular user account.
	/// </summary>
	public class AccountInfo
	{
		private string userName;
		private ContactInfo contactInfo;

		/// <summary>
		/// Username for the specified account
		/// </summary>
		public string UserName { get{ return userName; } }
		/// <summary>
		/// Contains a dictionary of items having to do with contact info like email address, city, state, phone number etc.
		/// </summary>
		public ContactInfo ContactInfo { get{ return contactInfo; } }

		/// <summary>
		/// Requires Username and Contact children; a missing Contact passes null to ContactInfo,
		/// which then throws.
		/// </summary>
		internal AccountInfo(XmlNode accountData)
		{
			userName = accountData.SelectSingleNode("Username").InnerText;
			contactInfo = new ContactInfo(accountData.SelectSingleNode("Contact"));
		}
	}
}
