using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace GartaZo
{
	/// <summary>
	/// Low level class engineered to handle network communications related to API invocations.
	/// </summary>
	public class Transport
	{
		/// <summary>
		/// Builds the form body: non-empty parameter strings joined with '&amp;', then the session
		/// token appended last when a login is given.
		/// </summary>
		private static string MakeParameterPOSTString(APIParam[] parms, AccountLogin accountLogin)
		{
			StringBuilder sb = new StringBuilder();
			List<string> paramStrings = new List<string>();

			foreach (APIParam parm in parms)
			{
				string paramString = parm.ToString();
				// Parameters whose ToString is null or empty are dropped so no stray '&' appears.
				if (!String.IsNullOrEmpty(paramString)) paramStrings.Add(paramString);
			}

			sb.Append(String.Join("&", paramStrings.ToArray()));

			if (accountLogin != null)
			{
				string sessionTokenParam = "sessionToken=" + accountLogin.SessionToken;

				// Avoids a leading '&' when no other parameters were written.
				if (sb.Length == 0)
				{
					sb.Append(sessionTokenParam);
				}
				else
				{
					sb.Append("&" + sessionTokenParam);
				}
			}

			return sb.ToString();
		}


		/// <summary>
		/// Core method upon which all API invocations are built.
		/// </summary>
		/// <param name="apiCommand">The identity of the API method being invoked.</param>
		/// <param name="parms">Parameters of the method being invoked.</param>
		/// <param name="accountLogin">Session information carrying information needed to login on subsequent requests.</param>
		public static XmlDocument ExecuteCommand(APICommand apiCommand, APIParam[] parms, AccountLogin accountLogin)
		{
			XmlDocument response = new XmlDocument();
			int responseCode = -1;
			XmlNode xResponse = null;

			//Base API URL prefix.  A trailing slash is required to correctly complete URL.
			string apiBaseUrl = accountLogin.ApiEndpoint + "/ws/";
			
			//If session is expired, getting XML result code 80006, log back in and retry
			do
			{
				// Built inside the loop so each retry starts from the same base URL.
				UriBuilder requestUri = new UriBuilder(apiBaseUrl + apiCommand.CmdPath);

				if (apiCommand.IsSecure)
				{
					requestUri.Scheme = "HTTPS";
					// Port -1 drops any explicit port so the scheme's default port is used after
					// switching to HTTPS.
					requestUri.Port = -1;
				}

				// Rebuilt on every pass so the session token refreshed by Login is sent on the
				// retry.
				string postStr = MakeParameterPOSTString(parms, accountLogin);
				byte[] postData = System.Text.Encoding.UTF8.GetBytes(postStr);

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri.ToString());

				// set the request headers
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = postData.Length;

				// write the POST Data to the request stream
				Stream requestWriter = request.GetRequestStream();
				requestWriter.Write(postData, 0, postData.Length);
				requestWriter.Close();

				// The response is never disposed here; only the reader around its stream is.
				WebResponse webResponse = request.GetResponse();
				using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
				{
					response.Load(responseStream);
				}

				xResponse = response.SelectSingleNode("Response");

				XmlNode xNode = xResponse.SelectSingleNode("ResponseCode");
				// A missing ResponseCode element throws rather than being treated as success.
				responseCode = Int32.Parse(xNode.InnerText);

				// 80006 marks an expired session; the loop keeps logging in and retrying for as
				// long as the server returns it, with no limit.
				if (responseCode == 80006)
				{
					accountLogin.Login(); //Session is stale, login and retry operation
				}
				
			} while (responseCode == 80006);

			// make sure the response is valid, throw exception on invalid response
			if (responseCode != 0 )
			{
				// Any non-zero code other than 80006 becomes a BrasavexException carrying the
				// server's message.
				XmlNode xErrNode = xResponse.SelectSingleNode("ErrorMessage");
				throw new BrasavexException(responseCode, xErrNode.InnerText);
			}
			return response;
		}
	}
}
