using System;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// Contains the account info of a particular user 
	/// </summary>
	public class ContactInfo
	{
		private string firstName;
		private string lastName;
		private string middleInitial;
		private string phoneNumber;
		private string emailAddress;
		private EmailFormat emailFormat;
		private string addressLine1;
		private string addressLine2;
		private string city;
		private string state;
		private Countries country;
		private string postalCode;

		/// <summary>
		/// First name of account holder.
		/// </summary>
		public string FirstName { get{ return firstName; } }
		/// <summary>
		/// Last name of account holder.
		/// </summary>
		public string LastName { get{ return lastName; } }
		/// <summary>
		/// Middle initial of account holder.
		/// </summary>
		public string MiddleInitial { get{ return middleInitial;} }
		/// <summary>
		/// Phone number of account holder.
		/// </summary>
		public string PhoneNumber { get{ return phoneNumber;} }
		/// <summary>
		/// Email address of account holder.
		/// </summary>
		public string EmailAddress { get{ return emailAddress; } }
		/// <summary>
		/// Email format for account holder.
		/// </summary>
		public EmailFormat EmailFormat { get{ return emailFormat;} }
		/// <summary>
		/// First address line for account holder.
		/// </summary>
		public string AddressLine1 { get{ return addressLine1;} }
		/// <summary>
		/// Second address line for account holder.
		/// </summary>
		public string AddressLine2 { get{ return addressLine2;} }
		/// <summary>
		/// City specified for account holder.
		/// </summary>
		public string City { get{ return city;} }
		/// <summary>
		/// State specified for account holder.
		/// </summary>
		public string State { get{ return state;} }
		/// <summary>
		/// Country specified for account holder
		/// </summary>
		public Countries Country { get{ return country;} }
		/// <summary>
		/// Postal code for account holder.
		/// </summary>
		public string PostalCode { get{ return postalCode;} }

		/// <summary>
		/// Every listed child element must be present; a missing one makes SelectSingleNode return
		/// null and the InnerText access throws.
		/// </summary>
		internal ContactInfo(XmlNode data)
		{
			firstName = data.SelectSingleNode("FirstName").InnerText;
			lastName = data.SelectSingleNode("LastName").InnerText;
			middleInitial = data.SelectSingleNode("MiddleInitial").InnerText;
			phoneNumber = data.SelectSingleNode("PhoneNumber").InnerText;
			emailAddress = data.SelectSingleNode("EmailAddress").InnerText;
			// Parsed by name ignoring case, so "html" and "HTML" map to the same value; an unknown
			// name throws.
			emailFormat = (EmailFormat)Enum.Parse(typeof(EmailFormat), data.SelectSingleNode("EmailFormat").InnerText, true);
			addressLine1 = data.SelectSingleNode("AddressLine1").InnerText;
			addressLine2 = data.SelectSingleNode("AddressLine2").InnerText;
			city = data.SelectSingleNode("City").InnerText;
			state = data.SelectSingleNode("State").InnerText;
			// The country arrives as a numeric id and is cast without a range check, so an id with
			// no matching member still yields a Countries value.
			country = (Countries)(Int32.Parse(data.SelectSingleNode("CountryID").InnerText));
			postalCode = data.SelectSingleNode("PostalCode").InnerText;
		}
	}
}
