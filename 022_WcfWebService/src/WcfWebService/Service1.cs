/*
 * Serves a WCF REST endpoint for user accounts, storage quotas, licence and account metadata,
 * domain shares and peer (email) shares. Most operations read the caller's identity token from the
 * x-glad-token header or a system token from x-glad-systok. They resolve it to a user Guid through
 * WebServiceLib.GetUserIdByIdentityToken, check admin and same-domain rules against DB and
 * DBUserCache, then call a DB routine. The outcome comes back in a Result-style object carrying
 * Success and Reason instead of an exception. Several operations are built on others: CreateUser
 * calls GetAccountInfo and EnumUser to enforce the user plan, the share calls first list the
 * caller's own shares, and PeerGetToken relies on PeerEnumShareReceived. Account info travels as
 * Base64 UTF-8 text of alternating key and value lines, which SetAcctInfoInternal and
 * SaveAcctInfoWithResellerSale parse.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Xml;
using System.Configuration;

using user;
namespace WcfWebService
{
    /// <summary>
    /// PerCall builds a fresh instance for every request and Multiple lets requests run
    /// concurrently; the class keeps only constants, so no instance state is shared between calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
public class Service1 : IUserMgmt
{
	/// <summary>
	/// Meta name and tag under which licences are stored, read and deleted through WebServiceLib's
	/// meta calls.
	/// </summary>
	private const string LicenseName="license";
	private const string LicenseSys="sys";
	/// <summary>
	/// Tag for per-user application entries, used by GetAppsByUser and SetAppsByUser.
	/// </summary>
	private const string AppSysName = "appsys";
	/// <summary>
	/// Unlike most operations here, the licence calls take Token from the request body rather than
	/// from the x-glad-token header.
	/// </summary>
	[WebInvoke(UriTemplate = "addlicense", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result AddLicense(string Token, string DomainUser, string License)
	{
		
		
		// Stores License as the value of the "license" name under the "sys" tag for DomainUser.
		return WebServiceLib.PutMeta(Token, DomainUser, LicenseName, License, LicenseSys); 
	}
	[WebInvoke(UriTemplate = "deletelicense", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result DeleteLicense(string Token, string DomainUser, string License)
	{
		// DeleteMeta takes (token, user, name, tag, value), so License is the value to remove, not
		// the name.
		return WebServiceLib.DeleteMeta(Token, DomainUser, LicenseName, LicenseSys,License);
	}
	[WebInvoke(UriTemplate = "enumlicense", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public MetaResult EnumLicense(string Token, string DomainUser)
	{
		// Passes no system token, so access depends only on Token.
		return WebServiceLib.GetMeta(Token, DomainUser, LicenseName,LicenseSys, null);
	}


	//******************** QUOTA AND USERS ********************** ///
	[WebInvoke(UriTemplate = "getquota", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public QuotaResult GetStorageQuota(string DomainUser)
	{
		// Any failure below is reported through qr rather than thrown.
		QuotaResult qr = new QuotaResult();
		
		try
		{

			// Resolves the header token and DomainUser to a target user; on any rejection the Guid
			// comes back empty.
			GuidResult gr=GetUserGuid(DomainUser);
			Guid Userid;
			
			if (gr.Guid == Guid.Empty)
			{
				// When resolution gave nothing, DomainUser itself is taken as a Guid string; null,
				// empty or non-Guid text throws here and the catch turns it into Success=false
				// with the exception message.
				gr.Guid = new Guid(DomainUser);
			}

			Userid = gr.Guid;
			// 2020/10/19 if RootAmdin check RootAdmin quota, not fundlevel admins
			DBUser user = DBUserCache.GetDBUser(Userid);

			// A Guid that is not in the user cache still gets its own quota row read.
			if (user == null)
			{
				Userid = gr.Guid;
			}
			else if (user.IsRootAdmin)
			{
				// Root admins report the domain's quota, keyed by DomainId, instead of their
				// personal row.
				Userid = user.DomainId;
			}

			// qr is replaced by the DB result, so everything set on it earlier is discarded.
			qr = DB.xaf_get_quota_by_user(Userid);


			// Negative usage is clamped to zero before domain totals are copied from it.
			if (qr.Used < 0)
			{
				qr.Used = 0;
			}

			// For an ordinary user (Userid is the user's own Guid, not DomainId D) the domain
			// totals come from D's row; if that read fails, DomainQuota and DomainUsed stay as the
			// DB call left them.
			if (user != null && Userid != user.DomainId)
			{
				// 2022/07/01, add domain quota if not RootAdmin/FunctionLevelAdmin
				QuotaResult qrRoot = DB.xaf_get_quota_by_user(user.DomainId);
				if (qrRoot.Success)
				{
					qr.DomainQuota = qrRoot.Quota;
					qr.DomainUsed = qrRoot.Used;
				}
			}
			else
			{
				// Reached for root admins (Userid equals DomainId) and for uncached Guids, where
				// the user's own figures double as the domain figures.
				qr.DomainUsed = qr.Used;
				qr.DomainQuota = qr.Quota;
			}

			// Profile fields are filled only on a cache hit.
			if (user != null)
			{
				qr.IsRootAdmin = user.IsRootAdmin;
				qr.DomainId = user.DomainId;
				qr.Fullname = user.FirstName + " " + user.LastName;
				qr.Email = user.EmailLowerCase;
				qr.IsDeletd = user.IsDeleted;
			}
		}
		catch (Exception ex)
		{
			// qr may already hold partial quota data from before the exception.
			qr.Success = false;
			qr.Reason = ex.Message;
		}

		return qr;
	}
		/// <summary>
		/// Decides which user an operation acts on. Empty, "self" or "." means the caller. A Guid
		/// string needs a valid system token and a cached user. Any other text is a user name that
		/// must share the caller's domain, and the caller must be an admin.
		/// </summary>
		private static GuidResult GetUserGuid(string DomainUser)
		{
			GuidResult Gr = new GuidResult();
			string Token=GetTokenFromHeader();
			string Systok = GetSysTokenFromHeader();
			Guid Uid = Guid.Empty;
			// A token that does not resolve is returned unchanged, carrying the lookup's own
			// Reason.
			Gr = WebServiceLib.GetUserIdByIdentityToken(Token);
			if (!Gr.Success)
			{
				return Gr;
			}
			Uid = Gr.Guid;

			// The caller's name is only needed for the same-domain test below.
			string CallerName = DB.xaf_get_username(Gr.Guid);
				
				// DomainUser=="" is the same as === self
			if (String.IsNullOrEmpty(DomainUser) || DomainUser=="self" || DomainUser==".")
			{
			
			}
			else
			{
				// Test Guid
				Guid TargetGuid = Guid.Empty;;
				// IsGuid yields Guid.Empty for non-Guid text, so the assignment inside the
				// condition is also the test.
				if (DomainUser != null && (TargetGuid = WebServiceLib.IsGuid(DomainUser)) != Guid.Empty)
				{
					// Targeting by Guid crosses users, so it requires a system token rather than
					// an admin check.
					bool OK = AccessTicket.CheckSystemToken(Systok);
					if (OK == false)
					{
						Gr.Success = false;
						Gr.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
						Gr.Guid = Guid.Empty;
						return Gr;
					}
					// 2021/01/21 Fix. (pers are not return in 'SysEnumShareForUser')
					DBUser SharedUser = DBUserCache.GetDBUser(TargetGuid);
					// A Guid not present in the user cache is refused as user-not-found.
					if (SharedUser == null)
					{
						Gr.Success = false;
						Gr.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
						Gr.Guid = Guid.Empty;
						return Gr;
					}

					// The target is the cached record's own UserGuid.
					Uid = SharedUser.UserGuid;
				}
				else
				{
					// Domain membership is checked before admin rights, so a foreign-domain name
					// reports DONOTMATCH even for admins.
					bool OK = DB.same_domain(CallerName, DomainUser);
					if (!OK)
					{
						Gr.Success = false;
						Gr.Reason = FAILED_REASON.FAILED_DONOTMATCH.ToString("f");
						Gr.Guid = Guid.Empty;
						return Gr;
					}
					// Within the same domain, only admins may act on another user by name.
					if (!DB.isAdmin(Uid))
					{
						Gr.Success = false;
						Gr.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
						Gr.Guid = Guid.Empty;
						return Gr;
					}
					Uid = DB.xaf_get_userid(DomainUser);
				}
			}


			// Every path that reaches here reports success with the resolved Uid.
			Gr.Success = true;
			Gr.Guid=Uid;
			return Gr;
		}
	[WebInvoke(UriTemplate = "setquota", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result SetStorageQuota(string DomainUser, Int64 Quota)
	{
		Result r = new Result();
		Guid Uid = Guid.Empty;
		// Uses the same target rules as GetUserGuid, so setting someone else's quota needs admin
		// rights in their domain or a system token with a Guid.
		GuidResult GR = GetUserGuid(DomainUser);
		if (!GR.Success)
		{
			r.Success = false;
			r.Reason = GR.Reason;
			return r;
		}
		Uid = GR.Guid;
		try
		{
			// The quota value is written as given; root admin targets are not redirected to the
			// domain here, unlike the StoragePlan key in SetAcctInfoInternal.
			DB.xaf_set_quota(Uid, Quota);
			r.Success = true;
			r.Reason = "";
			return r;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
	}

	// 2021/01/19
    [WebInvoke(UriTemplate = "reportchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public QuotaResult ReportChange(bool AddOrDelete, string path, Int64 OldSize, Int64 NewSize)
	{
		// Applies a file size change to the caller's usage and then to the caller's domain total.
		QuotaResult rr = new QuotaResult();

		try
		{
			
			string st = GetTokenFromHeader();
			GuidResult GR = WebServiceLib.GetUserIdByIdentityToken(st);
			Guid UserGuid = Guid.Empty;
			if (!GR.Success)
			{
				try
				{
					// When the header is not a valid identity token, the header text itself is
					// tried as a raw user Guid; if that also fails the token lookup's Reason is
					// returned.
					UserGuid = new Guid(st);
				}
				catch (Exception)
				{
					rr.Success = false;
					rr.Reason = GR.Reason;
					return rr;
				}
			}
			else
			{
				UserGuid = GR.Guid;
			}

			// The delta is NewSize - OldSize, e.g. old 100 and new 250 give +150; the third
			// argument is +1 for add and -1 for delete, while the domain update below passes 0.
			QuotaResult rnew=DB.xaf_set_quota_delta_usage_by_user(UserGuid, (NewSize - OldSize), AddOrDelete ? 1 : -1, 0);
			DBUser dbUser = DBUserCache.GetDBUser(UserGuid);
			if (rnew.Success)
			{
				if (dbUser != null)
				{
					try
					{
						// Domain update failures are only logged; the caller still receives the
						// user-level result.
						Guid Domainid2 = DBUserCache.GetDomainId(UserGuid);
						QuotaResult r2 = DB.xaf_set_quota_delta_usage_by_user(Domainid2, (NewSize - OldSize), 0, 0);
					}
					catch (Exception ex)
					{
						Debug.WriteLine("report domain change exception:"+ex.Message);
					}
				}

			}
			else
			{
				// Even when the user update fails, the domain total is still adjusted, and its
				// result replaces rnew.
				Debug.WriteLine("report change failed for user:" + UserGuid.ToString() + "," + rnew.Reason);
				try
				{
					Guid Domainid2 = DBUserCache.GetDomainId(UserGuid);
					rnew = DB.xaf_set_quota_delta_usage_by_user(Domainid2, (NewSize - OldSize), 0, 0);
				}
				catch (Exception ex)
				{
					Debug.WriteLine("report domain change exception:" + ex.Message);
				}
			}
			// The returned result is the user update, or the domain update when the user update
			// failed.
			rr = rnew;
		}
		catch (Exception ex)
		{
			Debug.WriteLine("report change exception:"+ex.Message);
			rr.Success = false;
			rr.Reason = ex.Message;
				return rr;
		}
		return rr;
	}
	
	
	[WebInvoke(UriTemplate = "reportdirchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public void ReportDirChange(string path)	
	{
		
		// This operation returns nothing, so every failure below ends silently or only in a trace
		// line.
		Result rr = new Result();
		
		try
		{
			
			// Any size-change headers on the request are applied first, independent of the
			// directory scan.
			TryReportSizeChange(path);
			
			Guid UserGuid = Guid.Empty;
			string st = GetTokenFromHeader();
			GuidResult GR = WebServiceLib.GetUserIdByIdentityToken(st);
		
			if (!GR.Success)
			{
				try
				{
					UserGuid = new Guid(st);
				}
				catch (Exception)
				{
					rr.Success = false;
					rr.Reason = GR.Reason;
					return;
				}
			} else {
				UserGuid = GR.Guid;
			}
			
			
			// The scan runs only when the DB reports quota activity for this user and path.
			rr=DB.xaf_has_quota_activity(UserGuid, path);
			if (!rr.Success)
			{
				return;
			}
			
			// The caller's home storage service descriptor supplies the connection settings for
			// the storage client.
			NamedValue nv = WebServiceLib.GetUserHomeStorageService(st);
			if(nv==null) {
				return;
			}
			VelteZoDescriptor gd = new VelteZoDescriptor();
			gd.fromXml(nv.Value);
			VelteZo.WcfClientLibStorage wc= new VelteZo.WcfClientLibStorage(st, gd.RawXml);
			string marker=null;
			
			Int64 total_size=0;
			// Pages through the listing: each Storage_Dir call returns a marker, and the loop
			// continues until the marker is empty.
			do {
				DirResult dr = wc.Storage_Dir(path, marker, 0, false);
				if (!dr.Success)
				{
					return;
				}
				
				List<FileNode>  f = dr.Contents;
		
				foreach(FileNode fn in f){
					// Folders contribute nothing; only the sizes of file entries in each page are
					// added.
					if(fn.IsFolder) {
						continue;
					}
					
					total_size+=fn.Size;
				}
				
				marker = dr.Marker;
			} while (!String.IsNullOrEmpty(marker));
			
			// Records the summed size of all pages against the user and path.
			DB.xaf_add_quota_activity(UserGuid, path, total_size);
			
			}
			catch(Exception ex) {
				Trace.WriteLine(ex.Message);
			}
	}
	
	/// <summary>
	/// Reads the new size from x-glad-size and the previous size from x-glad-original-size; both
	/// must be present, and any parse error is swallowed so the directory report still proceeds.
	/// </summary>
	private void TryReportSizeChange(string path)
	{
		try {
		 string  strOldsize = WebOperationContext.Current.IncomingRequest.Headers["x-glad-size"];
			string strOriginalsize= WebOperationContext.Current.IncomingRequest.Headers["x-glad-original-size"];
			Int64 oldSize=0;
			Int64 newSize=0;
			if(!String.IsNullOrEmpty(strOldsize) && !String.IsNullOrEmpty(strOriginalsize)){
				newSize = Int64.Parse(strOldsize);
				oldSize = Int64.Parse(strOriginalsize);
				
				// Always reported as an add, so the delta is new size minus original size.
				ReportChange(true, path, oldSize, newSize);
			}
		}
		catch(Exception) {
			
		}
	}
	
	
	[WebInvoke(UriTemplate = "disablelicense", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result DisableLicense(string Token, string License)
	{
		Result r = new Result();
		return r;
	}

	#region PEER_SHARE_HELPER_SERVICES
	///////////////// PEER POWER ///////////////////////
	//3.7.0
	[WebInvoke(UriTemplate = "addshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result AddShare(string Name, string DirLocation, bool WillExpire, Int64 Minutes)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
			
		// Paths inside the peer share folder are refused, with or without a leading slash.
		if (DirLocation.StartsWith(Common.PeerShareFolderGuidString))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_EXISTSHAREWITHOTHERUSER.ToString("f");
			return r;
		}

		if (DirLocation.StartsWith("/"+Common.PeerShareFolderGuidString))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_EXISTSHAREWITHOTHERUSER.ToString("f");
			return r;
		}

		// EnumPublishedShare reads the same header token again, so the duplicate-name check covers
		// only the caller's own shares.
		ShareResult sr = EnumPublishedShare();
		
		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		// Names are compared exactly, so shares differing only in letter case are both accepted.
		foreach (Share share in sr.ShareList)
		{
			if (share.ShareName == Name)
			{
				share_exist = true;
				break;
			}
		}
		if (share_exist)
		{
			r = new Result();
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_EXISTSHARENAME.ToString("f");
			return r;
		}
		Guid MemberOf=Gr.Guid;
		Guid DomainId = DBUserCache.GetDomainId(Gr.Guid);
		// Expire is a fixed base date plus Minutes, not an offset from the current time as in
		// PeerAddShare.
		DateTime Expire = new DateTime(8888, 8, 8, 8, 8, 0).AddMinutes(Minutes);

		try
		{
			// The new share's Guid is returned as text in Context.
			Guid LastGuid = DB.xaf_add_share(Name, MemberOf, DirLocation, WillExpire, Expire, DomainId);
			r.Success = true;
			r.Context=LastGuid.ToString();
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		
		return r;
	}

           
	//3.7.0
	[WebInvoke(UriTemplate = "removeshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result RemoveShare(Guid ShareGuid)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		Guid MemberOf = Gr.Guid;

		try
		{
			// The caller's Guid is passed as the owner alongside the share id.
			DB.xaf_delete_share(ShareGuid, MemberOf);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}

		return r;
	}

	//3.7.0
	[WebGet(UriTemplate = "enumshare", BodyStyle =WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public ShareResult EnumPublishedShare()
	{
		// Also called internally by AddShare and AddShareACL to look up the caller's shares.
		ShareResult r = new ShareResult();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Reason = Gr.Reason;
			r.Success = false;
			return r;
		}
		Guid MemberOf = Gr.Guid;

		try
		{
			List<Share> ShareList=DB.xaf_enum_share(MemberOf);
			r.ShareList = ShareList;
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;

	}

	// Policy: ALL_USERS applies. Takes latest. If test passes break, in the middle
	//3.7.0
	[WebInvoke(UriTemplate = "addshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result AddShareACL(Guid UserGuid, Guid ShareGuid, bool AllowDeny, bool CanRead, bool CanWrite)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}


		// Only shares listed for the caller can receive ACLs; any other ShareGuid yields
		// CANNOTACCESSSHARE.
		ShareResult sr = EnumPublishedShare();


		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		Share share = null;
		foreach (Share s in sr.ShareList)
		{
			if (s.ShareUid == ShareGuid)
			{
				share_exist = true;
				share = s;
				break;
			}
		}
		if (!share_exist || share==null)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_CANNOTACCESSSHARE.ToString("f");
			return r;
		}

		Guid ReceiverDomainId = UserGuid;

		// The all-users group is stored as an ACL for the caller's domain id; EnumShareACL maps it
		// back for display.
		if(UserGuid==Common.AllUsersGroupGuid)
			ReceiverDomainId = DBUserCache.GetDomainId(Gr.Guid);

		// An empty receiver (e.g. an all-users request from a user with no domain) is refused as
		// user-not-found.
		if (ReceiverDomainId == Guid.Empty)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
			return r;
		}

		try
		{

			// Flags go write first, then read, the same order used for xaf_peer_add_share_acl; the
			// share's own DomainId is passed, not the caller's.
			DB.xaf_add_share_acl(share.ShareUid, ReceiverDomainId, AllowDeny, CanWrite, CanRead, share.DomainId);
			
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		r.Success = true;
		return r;
	}

	//3.7.0
	[WebInvoke(UriTemplate = "removeshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result RemoveShareACL(Guid UserGuid, Guid ShareGuid)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}

		
		try
		{
			Guid ReceivedGuid = UserGuid;
			// Applies the same all-users to domain-id mapping as AddShareACL, so an add and its
			// remove target the same row.
			if(UserGuid==Common.AllUsersGroupGuid)
				ReceivedGuid = DBUserCache.GetDomainId(Gr.Guid);


			DB.xaf_delete_share_acl(ReceivedGuid, ShareGuid);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		
		return r;
	}

	//3.7.0
	[WebInvoke(UriTemplate = "enumshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public ACLResult EnumShareACL(Guid Uid, bool ByShare, bool ByUser)
	{
		ACLResult r = new ACLResult();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		// The caller's domain id is what identifies an all-users entry in the listing.
		Guid ReceivedGuid = DBUserCache.GetDomainId(Gr.Guid);
		List<ShareACL> aclList=null;
		ACLResult aclr = new ACLResult();
		try
		{
			// ByUser is not read; any false ByShare lists by user.
			if (ByShare)
			{
				aclList = DB.xaf_enum_share_acl_by_share(Uid);
			}
			else
			{
				aclList = DB.xaf_enum_share_acl_by_user(Uid);
			}
		}
		catch (Exception e)
		{
			aclr.Success = false;
			aclr.Reason = e.Message;
			return aclr;
		}
		aclr.Success = true;
		if (aclList == null)
		{
			aclr.ACLList = null;
			return aclr;
		}

		//2017/03/30, for friendly display
		foreach (ShareACL acl in aclList)
		{
			// Entries keyed by the domain id are shown as the all-users group with the label
			// ALL_USERS, reversing the mapping done in AddShareACL.
			if(acl.UserUid==ReceivedGuid)
			{
				acl.UserUid = Common.AllUsersGroupGuid;

				acl.FirstName = "ALL_USERS";
				acl.LastName = "";
				acl.Email = "ALL_USERS";
				
			}
			// Entries still without an email are filled from LDAP when a user with that id is
			// found there.
			if (String.IsNullOrEmpty(acl.Email))
			{
				SingleUser su = user.LDAPAuthenticator.GetUserFromLDAP(acl.UserUid.ToString());
				if (su != null)
				{
					acl.FirstName = su.FirstName;
					acl.LastName = su.LastName;
					acl.Email = su.Email;
				}
			}
				
		}



		aclr.ACLList=aclList;
		return aclr;
	}
	
	
	/// <summary>
	/// Collapses per-ACL rows into one effective share per ShareUid. Each round takes the first
	/// remaining row's ShareUid, ORs in rights from allow rows, then clears rights named by deny
	/// rows, so deny wins. It then removes all consumed and expired rows. For share S with rows
	/// allow-read, allow-write, deny-write the result is CanRead true, CanWrite false. The input
	/// list is emptied in place.
	/// </summary>
	private List<ShareForSys> MergeForSameShareId(List<ShareForSys> shares) {
		List<ShareForSys> new_shares= new List<ShareForSys>();
		// Null stays null and an empty list is returned as-is rather than a new empty list.
		if (shares == null || shares.Count == 0)
		{
			return shares;
		}
		
		int left=0;
		// right is the starting row count; count caps the loop at right+1 rounds, though each
		// round removes at least the row it started from.
		int right=shares.Count;
		int count=0;
		while(left < shares.Count) {
			Guid ShareUid=shares[left].ShareUid;
			ShareForSys new_share = new ShareForSys(); 
	                // Starts with no rights; share metadata is copied from the first row of the
	                // group.
	                new_share.AllowDeny = true;
	                new_share.CanRead = false;
	                new_share.CanWrite = false;
	                new_share.Config = shares[left].Config;
	                new_share.CreateDate = shares[left].CreateDate;
	                new_share.Dir = shares[left].Dir;
	                new_share.DomainId = shares[left].DomainId;
	                new_share.Expiration = shares[left].Expiration;
	                new_share.PublisherId = shares[left].PublisherId;
	                new_share.ShareName = shares[left].ShareName;
	                new_share.ShareUid = shares[left].ShareUid;
			
			
			for(int i=left;i<shares.Count;i++) {
				// Expired rows are marked for removal whatever share they belong to, so they never
				// seed a later round.
				if(shares[i].Expiration.Subtract(DateTime.Now).Ticks<=0) {// Expired
					shares[i].ShareUid = Guid.Empty;
					continue;
				}
				
				
				if(!shares[i].AllowDeny) { // Deny
					continue;
				}
				if(shares[i].ShareUid==ShareUid) {
					if(shares[i].CanRead) {
						new_share.CanRead=true;
					}
					if(shares[i].CanWrite) {
						new_share.CanWrite=true;
					}
					// CanShare is taken from the last matching row rather than combined.
					new_share.CanShare = shares[i].CanShare;
					
					
					shares[i].ShareUid = Guid.Empty;
				}
			}
			
			// Runs after the allow pass, so a deny row's read or write flag always overrides an
			// allow.
			for(int i=left;i<shares.Count;i++) {
				
				if(shares[i].Expiration.Subtract(DateTime.Now).Ticks<=0) {// Expired
					continue;
				}
				
				if(shares[i].AllowDeny) { // Allowed, not Deny
					continue;
				}
				if(shares[i].ShareUid==ShareUid) {
					if(shares[i].CanRead) {
						new_share.CanRead=false;
					}
					if(shares[i].CanWrite) {
						new_share.CanWrite=false;
					}
					new_share.CanShare = shares[i].CanShare;
					shares[i].ShareUid = Guid.Empty;
				}
			}
			
			// Walks backwards so removals do not shift the indexes still to be checked; left stays
			// 0, so the loop ends when the list is empty.
			for(int i=shares.Count-1;i>=left;i--) {
				if(shares[i].ShareUid==Guid.Empty) {
					shares.RemoveAt(i);
				}
			}
			
			// A share left with neither read nor write is dropped.
			if(new_share.CanRead || new_share.CanWrite) {
				new_shares.Add(new_share);
			}
			
			count++;
			if(count>right) {
				break;
			}
		}
		return new_shares;
		
	}


	// 3.7.0
	// Can be non "memberoOf" acl shares
	// Order by ShareUid, and Allowed First
	[WebGet(UriTemplate = "sysenumshare?uid={UserGuid}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public ShareForSysResult SysEnumShareForUser(Guid UserGuid)
	{
		ShareForSysResult r = new ShareForSysResult();
		string token = GetTokenFromHeader();
		string Systok = GetSysTokenFromHeader();
		Guid Useruid = Guid.Empty;

		// UserGuid is honoured only with a valid system token; otherwise it is ignored and the
		// caller's identity token decides the user.
		if (UserGuid != Guid.Empty && AccessTicket.CheckSystemToken(Systok))
		{
			Useruid = UserGuid;
		}
		else
		{
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

			if (!Gr.Success)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				return r;
			}
			Useruid=Gr.Guid;
		}
		try
		{
		
//2017/03/30, for ALL SHARE
			r = new ShareForSysResult();
			
			List<ShareForSys> shares =DB.xaf_enum_share_by_user(Useruid);
			
			// Raw per-ACL rows are merged into one effective entry per share before returning.
			List<ShareForSys> new_shares=MergeForSameShareId(shares);
			r.ShareList =new_shares;
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;
	}
	
	//3.7.0
		[WebGet(UriTemplate = "usrenumshare", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public ShareForUserResult EnumShareForUser()
	{
		// Guid.Empty forces the identity-token path, so users see only their own received shares.
		ShareForSysResult r = SysEnumShareForUser(Guid.Empty);

		ShareForUserResult rr = new ShareForUserResult();
		if (!r.Success)
		{
			rr.Success = false;
			rr.Reason = r.Reason;
			rr.Context = r.Context;
			return rr;
		}
		rr.ShareList = new List<ShareForUser>();
		ShareForUser sfu;
		foreach (ShareForSys sfs in r.ShareList)
		{
			sfu = new ShareForUser(sfs);
			rr.ShareList.Add(sfu);
		}
		rr.Success = true;
		return rr;
	}

	[WebGet(UriTemplate = "echo/{*value}")]
	public string Echo(string value)
	{
		// Returns the captured path text, plus the "echo" header when one was sent.
		string echoHeader = WebOperationContext.Current.IncomingRequest.Headers["echo"];
		if (echoHeader != null)
		{
			return string.Format("You entered: {0}, and also echo header {1}",
			value, echoHeader);
		}
		return string.Format("You entered: {0}", value);
	}

	
	[WebGet(UriTemplate = "helloworld")]
	public string HelloWorld()
	{
		// Reports the request path and the namespace server of the current load-balancer node.
		return "Hello World @"+HttpContext.Current.Request.Path + " @ user management@Namespace = " + LoadBalancer.GetCurrentNode().m_NameSpaceServer;
	}
	

	[WebInvoke(UriTemplate = "weblogout", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public Result WebLogout()
	{
		Result r = new Result();
		r.Success = true;
		return r;
	}
	public void CheckAllProfileStatus()
	{

		// Walks every domain id; if the id list cannot be read, nothing is checked.
		QuotaGuidsResult usersR = DB.xaf_get_all_domainid();


		if (!usersR.Success)
		{
			return;
		}
		
		foreach (Guid ID in usersR.Guids)
		{
			try
			{
				// The status result is not used here, and a failure on one domain does not stop
				// the others.
				CheckProfileStatus(ID);
			}
			catch (Exception)
			{
			}

		}
	}

		/// <summary>
		/// Decides whether a domain's account is active from its "acct_info" values, scanning them
		/// in list order. A status entry counts only if it is "ACTIVE" and updated within 24 hours;
		/// otherwise the scan stops and falls to the profile query. A reseller expiry entry seen
		/// first decides at once.
		/// </summary>
		private bool CheckProfileStatus(Guid DomainGuid)
		{
			string name = "PaypalProfileId_Status";
			
			List<NamedValue> NamedValueSpace = DB.xaf_get_named_value_byuid(DomainGuid, "*", "acct_info");
			if (NamedValueSpace == null || NamedValueSpace.Count == 0)
			{
				return false;
			}

			foreach (NamedValue nv in NamedValueSpace)
			{
				NamedValue v = nv;

				#region PAYPAL_PROFILE_BY_PUT
				// After this entry the loop always breaks, so a reseller expiry entry later in the
				// list is never reached.
				if (v.Name == name)
				{
					// EX & RAW
					TimeSpan t = DateTime.Now.Subtract(v.LastAccessTime);
					// Example: a value last written 30 hours ago gives TotalHours 30, so it is not
					// trusted and the profile is queried instead.
					if(t.TotalHours<=24) {
						if(v.Value=="ACTIVE") {
							return true;
						}
					}
					break;
				}
				#endregion


				#region RESELLER,EXPIREDATE
				// Returns from inside the loop, so the profile query below is skipped.
				if (v.Name == "ResellerExpireDate")
				{
					try {
						if(Common.IsTallanorInstallation()) {
							DateTime dtExpire = DateTime.Parse(v.Value);
							TimeSpan ts = dtExpire.Subtract(DateTime.Now);
							// TimeSpan.Days truncates toward zero, so 1.5 days past expiry gives
							// -1 and still passes, while 2.2 days gives -2 and fails.
							if (ts.Days + 1 < 0)
							{
								return false;
							}
						} else {
							// Other installations ignore the stored date and compare the licence's
							// expiry ticks against the current UTC ticks.
							TallanorLicense lic=new TallanorLicense();
							lic.FromDatabase();
							if(lic.ExpireTimeTick<DateTime.UtcNow.Ticks) {
								return false;
							}
						}
					}
					catch (Exception)
					{
						// An unparsable date or licence read counts as inactive.
						return false;
					}
					return true;
				}
				#endregion
			}
			#region PAYPAL_PROFILE_BY_QUERY
			// Falls back to the stored payment profile id; without one the domain counts as
			// inactive.
			string profileID = null;
			foreach (NamedValue nvv in NamedValueSpace)
			{
				NamedValue v = nvv;
				if (v.Name == "PaypalProfileId")
				{
					profileID = v.Value;
					break;
				}
			}
			if(profileID==null) {
				return false;
			}
			return GladPayProfileMgr.IsProfileActive(profileID);
			#endregion
		}

	[WebInvoke(UriTemplate = "getuserbyid", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public LoginResult GetUserById(Guid UserId)
	{
		LoginResult Lr = new LoginResult();
		DBUser user = null;
		
		try {		
			// A DB exception is recorded but not returned, so the LDAP lookup below still runs and
			// can override it.
			user=DB.xaf_get_user_by_guid(UserId);
		} catch (Exception e) {
			Lr.Success=false;
			Lr.Reason=e.Message;
		}
		
		if(user==null) {
			// It can be LDAP user or static user. Has true email
			SingleUser susrx=LDAPAuthenticator.GetUserFromLDAP(UserId.ToString());
			// Returns Lr as it stands, with only a Reason set if the DB call threw.
			if (susrx == null) return Lr;
			Lr.Success = true;
			Lr.User = susrx;
			return Lr;
		}
		
		Lr.Success=true;
		SingleUser susr = new SingleUser();
		CopyDbUser(user, susr);
		Lr.User=susr;
		return Lr;
	}

	
	
	/********** OLD SSO LOGIN + Support PRO *************/
	[WebInvoke(UriTemplate = "weblogin", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public LoginResult WebLogin(string username, string password)
	{
		return AuthenticationManager.Login(username, password);
		
	}

	public static string GetTallanorSetting(string name)
	{
		// Reads an appSettings entry; a missing key gives null.
		return ConfigurationManager.AppSettings[name];
		
	}
		/// <summary>
		/// Copies profile and quota fields field by field, taking the email from its lower-cased
		/// form; the enumeration methods then replace the quota for root admins.
		/// </summary>
		private static void CopyDbUser(DBUser dbUser, SingleUser suser)
		{
			suser.AssignedServer = dbUser.AssignedServer;
			suser.Created = dbUser.Created;
			suser.Email = dbUser.EmailLowerCase;
			suser.FirstName = dbUser.FirstName;
			suser.IsActivated = dbUser.IsActivated;
			suser.IsAdmin = dbUser.IsAdmin;
			suser.IsDeleted = dbUser.IsDeleted;
			suser.LastName = dbUser.LastName;
			suser.LastVisit = dbUser.LastVisit;
			suser.UserGuid = dbUser.UserGuid;
			suser.DomainId = dbUser.DomainId;
			suser.IsRootAdmin = dbUser.IsRootAdmin;
			suser.Quota = dbUser.Quota;
			suser.QuotaUsed = dbUser.QuotaUsed;
		}

		[WebInvoke(UriTemplate = "jsonlogin", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
		public LoginResult JsonLogin(string username, string password)
	{
		return WebLogin(username, password);
		
	}

	//////////////// BASE META SUPPORT /////////////////////////

	[WebInvoke(UriTemplate = "putmeta", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result PutMeta(string DomainUser, string Name, string Value, string Tag)
	{
		
		string Token = GetTokenFromHeader();
		return WebServiceLib.PutMeta(Token, DomainUser, Name, Value, Tag);
	}

	private static string GetTokenFromHeader()
	{
		// Both header readers need an active web operation context and return null when the header
		// is absent.
		string Token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
		return Token;
	}
	private static string GetSysTokenFromHeader()
	{
		string Token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
		return Token;
	}
	[WebInvoke(UriTemplate = "getmeta", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public MetaResult GetMeta(string DomainUser, string Name, string Tag)
	{
		string Token = GetTokenFromHeader();
		string Systok= GetSysTokenFromHeader();
		// The system token is forwarded so WebServiceLib can decide on cross-user reads.
		return WebServiceLib.GetMeta(Token, DomainUser, Name, Tag, Systok);
		
	}

	//now accept xml
	// 2016/02/09, support arbitrary chars. Not only say 'acctinfo=xx', but also '#4545' 
	[WebInvoke(UriTemplate = "setacctinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result SetAccountInfo(string AcctInfo)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		try
		{
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

			if (!Gr.Success)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				return r;
			}
			// Applies the info to the caller; Base64 or DB errors are caught below.
			SetAcctInfoInternal(AcctInfo, Gr.Guid);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;
	}

	[WebInvoke(UriTemplate = "getacctinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public MetaResult GetAccountInfo(string DomainUser)
	{
		MetaResult mr=GetMeta(DomainUser, null, "acct_info");
		if (mr.Success) {
			// On success, mr.Reason is reused as the user identifier for the quota lookup.
			DomainUser = mr.Reason;

			QuotaResult qr=GetStorageQuota(DomainUser);
			if (qr.Success) {
				NamedValue nv1 = new NamedValue();
				nv1.Name = "STORAGE_USED(GB)";
				// Four derived entries are appended from the quota result, each converted with
				// ToString.
				nv1.Value = qr.Used.ToString();
				mr.MetaList.Add(nv1);
				NamedValue nv2 = new NamedValue();
				nv2.Name = "QUOTA_TOTALFILE";
				nv2.Value = qr.TotalFile.ToString();
				mr.MetaList.Add(nv2);
				NamedValue nv3 = new NamedValue();
				nv3.Name = "QUOTA_TOTALDIR";
				nv3.Value = qr.TotalDir.ToString();
				mr.MetaList.Add(nv3);
				NamedValue nv4 = new NamedValue();
				nv4.Name = "StoragePlan";
				// StoragePlan is reported from the quota, matching SetAcctInfoInternal, which
				// writes the StoragePlan key into the quota.
				nv4.Value = qr.Quota.ToString();
				mr.MetaList.Add(nv4);
			}
		}
		return mr;
	}

	[WebInvoke(UriTemplate = "deletemeta", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result DeleteMeta(string DomainUser, string Name, string Tag, string Value)
	{
		string Token = GetTokenFromHeader();
		
		return WebServiceLib.DeleteMeta(Token, DomainUser, Name, Tag, Value);
		
	}

	//////////////// Domain Super Admin /////////////////////////
		[WebInvoke(UriTemplate = "registeruser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
		public Result RegisterAdminUser(string FirstName, string LastName, string Email, string Password, string Organization, string AcctInfo)
	{
		Result r = new Result();

		// A missing field returns with only Reason set, leaving Success at its default.
		if (FirstName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOFIRSTNAME.ToString("f");
			return r;
		}
		if (LastName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOLASTNAME.ToString("f");
			return r;
		}
		if (Email == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOEMAIL.ToString("f");
			return r;
		}
		if (Password == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOPASSWORD.ToString("f");
			return r;
		}


		// Registration needs a valid system token; field checks come first, so a missing field is
		// reported even without one.
		string SysToken = GetSysTokenFromHeader();
		if (!AccessTicket.CheckSystemToken(SysToken))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
			return r;
		}

		try
		{
			RegisterAdminResult ra=User.RegisterAdminUser(FirstName, LastName, Email, Password, Organization);

			if (!ra.Success)
			{
				r.Success = false;
				r.Reason = ra.Reason;
				return r;
			}
			// On success the new user's Guid arrives as text in ra.Reason.
			Guid Uid = new Guid(ra.Reason);
			// The account info is decoded twice, first to store its values and then to record a
			// reseller sale.
			SetAcctInfoInternal(AcctInfo, Uid);
			SaveAcctInfoWithResellerSale(AcctInfo, Uid);
			
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;

	}
	
	/// <summary>
	/// AcctInfo is Base64 of UTF-8 lines alternating key and value. For "StoragePlan", "1000",
	/// "UserPlan", "5", the quota becomes 1000 and UserPlan is stored as a named value under
	/// "acct_info".
	/// </summary>
	private static void SetAcctInfoInternal(string AcctInfo, Guid UserGuid)
	{
		
		if (String.IsNullOrEmpty(AcctInfo))
		{
			return;
		}
		
		// Invalid Base64 throws FormatException to the caller.
		byte[] bres = Convert.FromBase64String(AcctInfo);
		
		using (MemoryStream memstream = new MemoryStream(bres))
		{
			TextReader textReader = new StreamReader(memstream, Encoding.UTF8);
			string key=null;
			string value=null;

			// The user must exist; a root admin's values are written against the domain id
			// instead.
			DBUser user = DB.xaf_get_user_by_guid(UserGuid);
			if (user.IsRootAdmin)
			{
				UserGuid = user.DomainId;
			}
			
			while ((key=textReader.ReadLine())!=null) {
				// An odd line count leaves the last key with a null value.
				value=textReader.ReadLine();
				
				if (key == "StoragePlan")
				{
					Int64 ll=0;
					// TryParse sets ll to 0 on failure, so an unparsable plan sets the quota to 0.
					Int64.TryParse(value, out ll);
					
					DB.xaf_set_quota(UserGuid, ll);
					
				} else {
					// Every other key is stored as a named value; the row count is not checked.
					int res = DB.xaf_put_named_value2(UserGuid, key, value, "acct_info");
				}
			}
		}
	}

	// 2021/01/28 (Save in user.dll, because it is not base web. includes UserSign.aspx)
		private static void SaveAcctInfoWithResellerSale(string AcctInfo, Guid UserGuid)
		{
			// Records a reseller sale when the decoded account info carries a ResellerGuid and is
			// not the expire resale type. All keys go into a dictionary where a repeated key keeps
			// its last value.
			if (String.IsNullOrEmpty(AcctInfo))
			{
				return;
			}

			byte[] bres = Convert.FromBase64String(AcctInfo);
			string buyerEmail = "";
			string buyerUsername = "";
			DBUser user = DB.xaf_get_user_by_guid(UserGuid);
			if (user.IsRootAdmin)
			{
				UserGuid = user.DomainId;
			}

			// The email comes from the original user record even when UserGuid has been redirected
			// to the domain.
			buyerEmail = user.EmailLowerCase;

			Dictionary<string, string> dic = new Dictionary<string, string>();
			bool bFound = false;

			string rtype = "";

			using (MemoryStream memstream = new MemoryStream(bres))
			{
				TextReader textReader = new StreamReader(memstream, Encoding.UTF8);
				string key = null;
				string value = null;
				
				while ((key = textReader.ReadLine()) != null)
				{
					value = textReader.ReadLine();
					// Every pair is kept; the flags and type are noted while reading.
					dic[key] = value;
					if (key == "ResellerGuid")
					{
						bFound = true;
					}
					if (key == "ResaleType")
					{
						rtype = value.Trim();
					}
				}
			}
			
			// ResaleType is compared as trimmed text against the integer value of the expire type.
			if (bFound)
			{
				if (rtype != ((int)ResaleType.RESALETYPE_EXPIRE).ToString())
				{
					// Any missing key or parse error inside this block skips the insert silently.
					try {

/// Save Reseller Info
					Guid res = new Guid(dic["ResellerGuid"]);
					// UserPlan, AccountProdType, RecurringPeriod and RecurringAmount are required;
					// StoragePlan is optional and defaults to 0.
					int sel = int.Parse(dic["UserPlan"]);
					int selStorage = 0;

					try
					{
						selStorage=int.Parse(dic["StoragePlan"]);
					}
					catch (Exception)
					{
					}
					
					string s1 = dic["AccountProdType"];
					string s2 = dic["RecurringPeriod"];
					DateTime dtPurchase = DateTime.Now;
					// Has to be a bug in PayPal where shows the date
					DateTime CurrentAmountDate = DateTime.Now;
					string s3 = dic["RecurringAmount"];
					bool BybyLink = true;
					int SaleType = (int)(Sale_Type.SALE_UPGRADE); // ADMIN QUERY PAY RECURRING VIA INVOICE

					// The ResellerSelf key, whatever its value, marks a direct sale and clears the
					// link flag.
					if (dic.ContainsKey("ResellerSelf"))
					{
						BybyLink = false;
						SaleType = (int)(Sale_Type.SALE_DIRECT);
					}

					Guid effectid = UserGuid;
					// For all payment contact me in 30 days
					DateTime dtAdminContact = dtPurchase.AddDays(30);
					bool bLastDateCheck=false;
					bool isAutoRenew=false;
					string ssTicket = "";
					if (dic.ContainsKey("PaypalProfileId"))
					{
						ssTicket = dic["PaypalProfileId"];
					}

// 2021/02/01 fix
					Guid RefReseller = Guid.NewGuid();


					// For first name F, email e, user plan 5 and storage plan 2 the label is
					// "(F,e) u=5 s=2".
					buyerUsername = "(" + user.FirstName + "," + buyerEmail + ") u=" + sel + " s=" + selStorage;
					DB.txt_insert_reseller_sale(RefReseller, res, buyerUsername, sel, selStorage, s1, s2, dtPurchase, true, CurrentAmountDate, "", s3, BybyLink, effectid, dtAdminContact, bLastDateCheck, isAutoRenew, SaleType, ssTicket);
					} catch(Exception) {

					}
				}
			}
		}
		
		
		
	// 2017/03/02
		[WebInvoke(UriTemplate = "deletestorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
		public Result DeleteStorage(string Name)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		// A missing or empty token is refused before any lookup.
		if (String.IsNullOrEmpty(token))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		// Deletes the named storage entry under the "service_storage" tag for the caller (null
		// DomainUser).
		return WebServiceLib.DeleteMeta(token, null, Name, "service_storage", null);
		

	}
		// 2017/03/02
		[WebInvoke(UriTemplate = "jsondeletestorage", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
		public Result JsonDeleteStorage(string Name)
	{
		return DeleteStorage(Name);
		
	}

	[WebInvoke(UriTemplate = "queryuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public QueryUserResult QueryUserInformation(Guid UserGuid)
	{
		QueryUserResult r = new QueryUserResult();
		string Token = GetTokenFromHeader();
		string Systok= GetSysTokenFromHeader();
		bool bAllow=false;
		// Either a valid system token or a valid identity token is accepted; the user returned is
		// UserGuid, not the caller.
		if (AccessTicket.CheckSystemToken(Systok))
		{
			bAllow = true;
		}
		if(bAllow==false) {
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(Token);
			if (!Gr.Success || Gr.Guid == Guid.Empty)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				r.Context = Gr.Context;
				return r;
			}
		}
		// Only the cached record is consulted here, with no LDAP fallback.
		DBUser user = DBUserCache.GetDBUser(UserGuid);

		if (user == null)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
			return r;
		}

		r.Success = true;

		r.FirstName = user.FirstName;
		r.LastName = user.LastName;
		r.Email = user.EmailLowerCase;
		
		return r;
	}

	[WebInvoke(UriTemplate = "jsonqueryuser", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
	public QueryUserResult JsonQueryUserInformation(Guid UserGuid)
	{
		return QueryUserInformation(UserGuid);
		
	}
     // 3.5.0, private bool AutoDomain, AcctInfo is new user info
    [WebInvoke(UriTemplate = "createuserex", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result CreateUserEx(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, string AcctInfo, string Desc)
	{
		Result r = new Result();

		// Reads the caller's own account info to find the domain's user plan.
		MetaResult acctr=GetAccountInfo(null); // Domain request, not new user
		if (!acctr.Success)
		{
			r.Success = false;
			r.Reason = acctr.Reason;
			return r;
		}
		int userCount = 0;
		// UserPlan caps the number of users; a missing or unparsable value leaves 0 and fails as
		// NOUSERPLAN.
		foreach (NamedValue nv in acctr.MetaList)
		{
			if (nv.Name == "UserPlan")
			{
				int.TryParse(nv.Value, out userCount);
				break;
			}
		}
		if (userCount == 0)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_NOUSERPLAN.ToString("f");
			return r;
		}

		// Counts every user in the caller's domain, root admins included; with a plan of 5 and 5
		// existing users creation is refused.
		EnumUserResult eur = EnumUser(false, null);
		if (!eur.Success)
		{
			r.Success = false;
			r.Reason = eur.Reason;
			return r;
		}
		// The plan check runs before the field checks and before the admin check, each of which
		// needs the caller's token through the nested calls.
		if (eur.UserList.Count >= userCount)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_USERQUOTAEXCEEDED.ToString("f");
			return r;
		}

		// As in RegisterAdminUser, a missing field sets only Reason.
		if (FirstName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOFIRSTNAME.ToString("f");
			return r;
		}
		if (LastName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOLASTNAME.ToString("f");
			return r;
		}
		if (Email == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOEMAIL.ToString("f");
			return r;
		}
		if (Password == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOPASSWORD.ToString("f");
			return r;
		}



		string Token = GetTokenFromHeader();



		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(Token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}

		// Only admins may create users, and the new user joins the admin's domain.
		if (!DB.isAdmin(Gr.Guid))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
			return r;
		}

		Guid DomainId = DBUserCache.GetDomainId(Gr.Guid);

		// On success, Context holds the new user's Guid as text.
		r=User.CreateUser(FirstName, LastName, Email, Password, DomainId, IsAdmin, Desc);

		if (!r.Success)
		{
			return r;
		}

		Guid child = new Guid(r.Context);
		
		try
		{
			SetAcctInfoInternal(AcctInfo, child);
			if (CreateHomeDir)
			{
				// The home storage settings come from the caller's own home storage service entry.
				NamedValue nv=WebServiceLib.GetUserHomeStorageService(Token);
				if (nv == null)
				{
					r.Success = false;
					r.Reason = FAILED_REASON.FAILED_NOTFOUNDSTORAGESERVICE.ToString("f");
					return r;
				}
				VelteZoDescriptor gsd = new VelteZoDescriptor();
				gsd.fromXml(nv.Value);


				VelteZo.WcfClientLibStorage gc = new VelteZo.WcfClientLibStorage(Token, gsd.RawXml);

				// The home folder is derived from the new user's Guid text.
				string homeAdminDir = GetHomeDirName(child.ToString());

				// If the first mkdir fails, the part before the first slash is created and the
				// mkdir is retried once.
				r = gc.Storage_MkDir(homeAdminDir);
				if (!r.Success)
				{
					string[] ss = homeAdminDir.Split(new char[] { '/' });

					// ss[0] is the text before the first '/' of the home path.
					gc.Storage_MkDir(ss[0]);
					r = gc.Storage_MkDir(homeAdminDir);
				}
	// 2015/02/04 AUTO CREATE DOCUMENT/PICTURE DIRECTORY DERIVED FROM CLOUD_PRO_WIN32 
				if (!r.Success)
				{
					return r;
				}
				// Results of the Documents and Pictures folders are not checked.
				gc.Storage_MkDir(homeAdminDir+"/Documents");
				gc.Storage_MkDir(homeAdminDir + "/Pictures");


				// update /users
				VelteZoDescriptor gsdUser = new VelteZoDescriptor();
				// The child's storage entry points at the new home folder, with the creating admin
				// as publisher and the caller's storage entry id as the source.
				gsdUser.Guid = Common.HomeStorageServiceGuid.ToString();
				gsdUser.Publisher_UserGuid = Gr.Guid.ToString();
				gsdUser.Publisher_NvGuid = nv.NvGuid.ToString();
				gsdUser.Folder = homeAdminDir;
				gsdUser.ServiceType = (int)StorageType.STORAGETYPE_FILESYSTEM;
				// The new user's id is looked up by email to key the storage entry.
				Guid childUserId = DB.xaf_get_userid(Email);
				if (childUserId == Guid.Empty)
				{
					r.Success = false;
					r.Reason = "new userid not found";
					return r;
				}

				// Stored under "service_storage" with the home storage service Guid as the name; a
				// non-positive row count fails.
				int result2=DB.xaf_put_named_value2(childUserId, gsdUser.Guid.ToString(), gsdUser.toXml(), "service_storage");
				
				if (!(result2 > 0))
				{
					r.Success = false;
					r.Reason = FAILED_REASON.FAILED_ADDHOMEACLFAILED.ToString("f");
					return r;
				}

				r.Success = true;
				r.Context = childUserId.ToString();
			}
			// Without CreateHomeDir, the result from User.CreateUser is returned as-is.
			return r;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
	}
	
	[WebInvoke(UriTemplate = "createuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result CreateUser(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, string AcctInfo)
	{
		// Same flow as CreateUserEx, but without a description and with home storage settings read
		// from the domain's sub-user storage config.
		Result r = new Result();
		
		MetaResult acctr=GetAccountInfo(null); // Domain request, not new user
		if (!acctr.Success)
		{
			r.Success = false;
			r.Reason = acctr.Reason;
			return r;
		}
		int userCount = 0;
		foreach (NamedValue nv in acctr.MetaList)
		{
			if (nv.Name == "UserPlan")
			{
				int.TryParse(nv.Value, out userCount);
				break;
			}
		}
		if (userCount == 0)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_NOUSERPLAN.ToString("f");
			return r;
		}

		EnumUserResult eur = EnumUser(false, null);
		if (!eur.Success)
		{
			r.Success = false;
			r.Reason = eur.Reason;
			return r;
		}
		if (eur.UserList.Count >= userCount)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_USERQUOTAEXCEEDED.ToString("f");
			return r;
		}

		if (FirstName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOFIRSTNAME.ToString("f");
			return r;
		}
		if (LastName == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOLASTNAME.ToString("f");
			return r;
		}
		if (Email == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOEMAIL.ToString("f");
			return r;
		}
		if (Password == null)
		{
			r.Reason = FAILED_REASON.FAILED_NOPASSWORD.ToString("f");
			return r;
		}



		string Token = GetTokenFromHeader();

		
		
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(Token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}

		if (!DB.isAdmin(Gr.Guid))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
			return r;
		}

		Guid DomainId = DBUserCache.GetDomainId(Gr.Guid);

		r=User.CreateUser(FirstName, LastName, Email, Password, DomainId, IsAdmin, null);

		if (!r.Success)
		{
			return r;
		}

		Guid child = new Guid(r.Context);
		
		try
		{
			SetAcctInfoInternal(AcctInfo, child);
			if (CreateHomeDir)
			{
				// An empty domain config fails as NOTFOUNDSTORAGESERVICE after the user has
				// already been created.
				string json = GladCloudDomain.GetSubUserStorageConfig(DomainId);
				if (String.IsNullOrEmpty(json))
				{
					r.Success = false;
					r.Reason = FAILED_REASON.FAILED_NOTFOUNDSTORAGESERVICE.ToString("f");
					return r;
				}
				VelteZoDescriptor gsd = new VelteZoDescriptor();
				gsd.fromXml(json);

				VelteZo.WcfClientLibStorage gc = new VelteZo.WcfClientLibStorage(Token, gsd.RawXml);

				string homeAdminDir = GetHomeDirName(child.ToString());
	

				r = gc.Storage_MkDir(homeAdminDir);
				if (!r.Success)
				{
				
					string[] ss = homeAdminDir.Split(new char[] { '/' });

					gc.Storage_MkDir(ss[0]);
					r = gc.Storage_MkDir(homeAdminDir);
				}

				if (!r.Success)
				{
					return r;
				}
				
				gc.Storage_MkDir(homeAdminDir+"/Documents");
				gc.Storage_MkDir(homeAdminDir + "/Pictures");


				// update /users
				VelteZoDescriptor gsdUser = new VelteZoDescriptor();
				gsdUser.Guid = Common.HomeStorageServiceGuid.ToString();
				gsdUser.Publisher_UserGuid = Gr.Guid.ToString();
				// Uses default(Guid) for the publisher entry id and copies StorageName from the
				// domain config.
				gsdUser.Publisher_NvGuid = default(Guid).ToString();
				gsdUser.Folder = homeAdminDir;
				gsdUser.ServiceType = (int)StorageType.STORAGETYPE_FILESYSTEM;
				gsdUser.StorageName = gsd.StorageName;
				Guid childUserId = DB.xaf_get_userid(Email);
				if (childUserId == Guid.Empty)
				{
					r.Success = false;
					r.Reason = "new userid not found";
					return r;
				}

				int result2=DB.xaf_put_named_value2(childUserId, gsdUser.Guid.ToString(), gsdUser.toXml(), "service_storage");
				
				if (!(result2 > 0))
				{
					r.Success = false;
					r.Reason = FAILED_REASON.FAILED_ADDHOMEACLFAILED.ToString("f");
					return r;
				}

				r.Success = true;
				r.Context = childUserId.ToString();
			}
			return r;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
	}

	private static string GetHomeDirName(string email)
	{
		// Keeps the text before '@', strips < > : / \ | ? *, replaces '.' with '_' and lowercases;
		// "A.B@x" becomes "a_b". The callers here pass a Guid string, giving the prefix, a slash
		// and the lower-case Guid.
		int res = email.IndexOf('@');
		if (res >= 0)
		{
			email = email.Substring(0, res);
		}
		email = email.Replace("<", "");
		email = email.Replace(">", "");
		email = email.Replace(":", "");
		email = email.Replace("/", "");
		email = email.Replace("\\", "");
		email = email.Replace("|", "");
		email = email.Replace("?", "");
		email = email.Replace("*", "");
		email = email.Replace(".", "_"); // FIR supports "."
		return Common.HomeStorageServiceString + "/" + email.ToLower();
	}




	/// <summary>
	/// Accepts a parsable date no more than 4 hours in the past and no more than 1 hour in the
	/// future.
	/// </summary>
	private static Result CheckDate(string Date)
	{
		Result r = new Result();
		DateTime dt;
		if (
			!DateTime.TryParse(Date, out dt)
		)
		{
			r.Reason = "FAILED=TryParse";
			return r;
		}
		// Example at 12:00: 08:30 passes (3.5 h), 07:30 fails (4.5 h), 13:30 fails (-1.5 h).
		TimeSpan ts = DateTime.Now.Subtract(dt);
		if (ts.TotalHours > 4 || ts.TotalHours < (-1))
		{
			r.Reason = "FAILED=TIMESPAN";
			return r;
		}
		r.Success = true;
		return r;
	}

	[WebInvoke(UriTemplate = "deleteuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result DeleteUser(string Email, bool Delete)
	{
		Result r = new Result();
		try
		{
			string token = GetTokenFromHeader();
			
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
			
			if (!Gr.Success)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				return r;
			}

			// A non-admin gets only a Reason, with Success left at its default.
			if (!DB.isAdmin(Gr.Guid))
			{
				r.Reason =FAILED_REASON.FAILED_SYSINVALID.ToString("f");
				return r;
			}

			Guid DomainId = DBUserCache.GetDomainId(Gr.Guid);
			if (DomainId == Guid.Empty)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_DOMAINNOTFOUND.ToString("f");
				return r;
			}

			// The Delete flag is passed through, and the user is located by email within the
			// caller's domain.
			User.DeleteUser(Email, DomainId, Delete);

			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;
	}


	[WebGet(UriTemplate = "sysenumuser?p={Pattern}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public EnumUserResult SysEnumUser(string Pattern)
	{
		EnumUserResult r = new EnumUserResult();
		string SysToken = GetSysTokenFromHeader();
		// A request with no system token header is rejected before the pattern is examined.
		if(SysToken==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		// Patterns shorter than three characters are refused before any DB query.
		if (Pattern.Length < 3)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_UNSUBPATTERN.ToString("f");
			return r;
		}



		Result ra = new Result();
		try
		{
			DataTable dt = DB.get_users_by_pattern(Pattern);
			
			if (dt == null || dt.Rows == null) {
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
				return r;
			}

			List<SingleUser> list = new List<SingleUser>();
			
			foreach (DataRow row in dt.Rows)
			{
				DBUser dbUser = DB.GetUserFromDataRow(row);
				SingleUser su = new SingleUser();
				CopyDbUser(dbUser, su);
	// 2020/08/03, for root admin support, include the domain incaring quota
				// so same method can be used for both user/UI sub.account
				if (dbUser.IsRootAdmin)
				{
					QuotaResult qr=DB.xaf_get_quota_by_user(dbUser.DomainId);
					if (qr.Success)
					{
						su.Quota = qr.Quota;
						su.QuotaUsed = qr.Used;
					}
				}
				list.Add(su);
			}
			r.UserList = list;
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;

	}

	[WebGet(UriTemplate = "enumuser?noroot={NoRoot}&p={Pattern}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public EnumUserResult EnumUser(bool NoRoot, string Pattern)
	{
		EnumUserResult r = new EnumUserResult();
		string token = GetTokenFromHeader();
		if(token==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}

		if (!DB.isAdmin(Gr.Guid))
		{
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_SYSINVALID.ToString("f");
			return r;
		}

		Guid DomainId = DBUserCache.GetDomainId(Gr.Guid);
		if (DomainId == Guid.Empty)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_DOMAINNOTFOUND.ToString("f");
			return r;
		}
		
		try
		{
			DataTable dt = DB.xaf_get_users_by_domain(DomainId);
			
			
			if (dt == null || dt.Rows == null) {
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
				return r;
			}

			List<SingleUser> list = new List<SingleUser>();
			
			foreach (DataRow row in dt.Rows)
			{
				DBUser dbUser = DB.GetUserFromDataRow(row);
				// NoRoot hides root admins; CreateUser passes false so they count toward the plan.
				if (NoRoot && dbUser.IsRootAdmin) {
					continue;
				}
				
				if(!String.IsNullOrEmpty(Pattern)) {
					// A substring test against the lower-cased email, and case-sensitive, so an
					// upper-case pattern matches nothing.
					if (!dbUser.EmailLowerCase.Contains(Pattern)) {
						continue;
					}
				}
				
				SingleUser su = new SingleUser();
				CopyDbUser(dbUser, su);
	// 2020/08/03, for root admin support, include the domain incaring quota
				// so same method can be used for both user/UI sub.account
				if (dbUser.IsRootAdmin)
				{
					QuotaResult qr = DB.xaf_get_quota_by_user(dbUser.DomainId);
					
					if (qr.Success)
					{
						su.Quota = qr.Quota;
						su.QuotaUsed = qr.Used;
					}
				}
				list.Add(su);
			}
			r.UserList = list;
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;

	}
	[WebInvoke(UriTemplate = "removestorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result RemoveStorage(string Name)
	{
		string token = GetTokenFromHeader();
		// Same delete as DeleteStorage, without the empty-token check.
		return WebServiceLib.DeleteMeta(token, null, Name, "service_storage", null);
	}

	[WebInvoke(UriTemplate = "addstorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result AddStorage(string Name, string Value)
	{
		string token = GetTokenFromHeader();

		Result r = new Result();
		

		try
		{
			VelteZoDescriptor gd = new VelteZoDescriptor();
			
			// Value must be a descriptor XML with a non-empty Endpoint.
			gd.fromXml(Value);
			if (String.IsNullOrEmpty(gd.Endpoint))
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_ENDPOINTEMPTY.ToString("f");
				return r;
			}
			
			
			MetaResult mr = WebServiceLib.GetMeta(token, null, null, "service_storage", null);
			if (!mr.Success)
			{
				r.Success = false;
				r.Reason = mr.Reason;
				return r;
			}
			
			bool bExists = false;
			foreach (NamedValue nv in mr.MetaList)
			{
				// Names are compared without regard to case, so "Main" and "main" count as the
				// same storage.
				if (nv.Name.ToLower() == Name.ToLower())
				{
					bExists = true;
					break;
				}
			}
			if (bExists)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_STORAGENAMEEXISTS.ToString("f");
				return r;
			}
			
			return WebServiceLib.PutMeta(token, null, Name, Value, "service_storage");
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
	}

	[WebInvoke(UriTemplate = "resetpassword", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result UserResetPassword(string Username, string NewPassword)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		string Systok = GetSysTokenFromHeader();
		Guid Uid = Guid.Empty;
		// Username may be a user name or a password-reset token; the token lookup runs only when
		// no user has that name.
		DBUser user = DB.xaf_get_user_by_name(Username);
		if (user == null) {
			// Maps a reset token back to its user.
			Guid UidFromToken = DB.xaf_get_userid_by_pwdtoken(Username);
			if(UidFromToken != Guid.Empty) {
				user=DB.xaf_get_user_by_guid(UidFromToken);
			}
			if(user==null) {
				r.Success=false;
				r.Reason=FAILED_REASON.FAILED_USERNOTEXIST.ToString("f");
				return r;
			}
		}
		// A valid system token can reset any user; otherwise the caller must be an admin in the
		// same domain as the target.
		if(!String.IsNullOrEmpty(Systok) && AccessTicket.CheckSystemToken(Systok)){
			Uid = user.UserGuid;
		} else {
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

			if (!Gr.Success)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				return r;
			}

			// Admin status is read from the caller's DB record here, not through DB.isAdmin.
			DBUser u_owner = DB.xaf_get_user_by_guid(Gr.Guid);
			if (u_owner == null)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_USERNOTEXIST.ToString("f");
				return r;
			}
			
			if (!u_owner.IsAdmin)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
				return r;
			}
			
			if (u_owner.DomainId != user.DomainId)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_DONOTMATCH.ToString("f");
				return r;
			}
			Uid = user.UserGuid;
		}
		try
		{
			// Stored as the hex MD5 produced by FormsAuthentication; a null NewPassword throws and
			// is caught.
			string newPasswordHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(NewPassword, "md5");
			DB.xaf_reset_password(Uid, newPasswordHash);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;
	}

	[WebInvoke(UriTemplate = "getchangepasswordtoken", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result UserGetChangePasswordToken(string Username)
	{
		Result r = new Result();
		try
		{
			
			
			string Systok = GetSysTokenFromHeader();
			// Issuing tokens requires a valid system token.
			if (String.IsNullOrEmpty(Systok) || !AccessTicket.CheckSystemToken(Systok))
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
				return r;
			}
			
			Guid Uid = DB.xaf_get_userid(Username);
			if (Uid == Guid.Empty)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
				return r;
			}
			
			// The token is stored against the user and returned in Context.
			string ss2 = Utils2.GenerateToken();
			
			DB.xaf_add_activate_token(Uid, ss2);
			r.Success = true;
			r.Context = ss2;
			return r;

			
		}

		catch (Exception e)
		{
			r.Reason = e.Message;
			return r;
		}
	}
	[WebInvoke(UriTemplate = "changepassword", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result UserChangePassword(string OldPassword, string NewPassword)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		if(token==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		
		string Username = DB.xaf_get_username(Gr.Guid);
		// The old password is verified by a full login with the caller's user name before anything
		// changes.
		LoginResult lr = WebLogin(Username, OldPassword);

		if (!lr.Success)
		{
			r.Success = false;
			r.Reason = lr.Reason;
			
			return r;
		}
		
		try
		{
			string oldPasswordHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(OldPassword, "md5");
			string newPasswordHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(NewPassword, "md5");
			// Both hashes are passed, so the DB update can also match on the old hash.
			DB.xaf_update_password(Gr.Guid, oldPasswordHash, newPasswordHash);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;

	}

	[WebInvoke(UriTemplate = "changeemail", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result UserChangeEmail(Guid UserId, string Email)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		if(token==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		DBUser user=null;
		try {
			user=DB.xaf_get_user_by_guid(UserId);
			if(user==null) {
				r.Reason="User Not Found";
							return r;
			}
		} catch (Exception e) {
			r.Reason=e.Message;
			return r;
		}
		if (!CanManageUser(Gr.Guid, user))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
			return r;
		}
		try
		{
			// An empty description is filled with the current email before it is overwritten.
			if (String.IsNullOrEmpty(user.Description)) {
				user.Description=user.EmailLowerCase;
			}
			DB.xaf_update_user(UserId, Email, Email.ToLower(), user.Description);
			r.Success = true;

			// The cached record is patched in place so later cache reads see the new email without
			// a reload.
			DBUser dbusercached = DBUserCache.GetDBUser(UserId);
			if (dbusercached != null)
			{
				dbusercached.EmailLowerCase = Email.ToLower();
			}
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;

	}

	[WebInvoke(UriTemplate = "changename", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public Result UserChangeName(Guid UserId, string FirstName, string LastName)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		if(token==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return r;
		}
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
		
		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		try
		{
			DBUser user = DB.xaf_get_user_by_guid(UserId);
			if (user == null)
			{
				r.Reason = "User Not Found";
				return r;
			}
			if (!CanManageUser(Gr.Guid, user))
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_SYSINVALID.ToString("f");
				return r;
			}

			DB.xaf_update_username(UserId, FirstName, LastName);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}

		return r;
	}

	/// <summary>
	/// Users may always manage themselves; otherwise the caller must be an admin in the target's
	/// domain.
	/// </summary>
	private static bool CanManageUser(Guid CallerUid, DBUser target)
	{
		if (target.UserGuid == CallerUid)
		{
			return true;
		}
		// An unknown caller fails the test.
		DBUser caller = DB.xaf_get_user_by_guid(CallerUid);
		return caller != null && caller.IsAdmin && caller.DomainId == target.DomainId;
	}

	//**************** Peer Share ************ //
	
//// PEER POWER // 2014/07/29, ADD REDIRECT FUNCTION to speed up accessing share
	[WebGet(UriTemplate = "peerhelloworld")]
	public string HelloWorldPeer()
	{
		return "Hello World Peer Share";
	}
	//3.8.0
	[WebInvoke(UriTemplate = "peeraddshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public GuidResult PeerAddShare(string Name, string PathLocation, bool IsDir, string Memo, string Password, bool WillExpire, Int64 Minutes, Int64 FileSize)
	{
		GuidResult r = new GuidResult();
		// Passwords are trimmed and stored as an MD5 hash, never as given.
		if(!String.IsNullOrEmpty(Password)) {
			Password = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(Password.Trim(), "MD5");
		}
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}

		// 2017/03/30, fix, share/ not the id		
		if (PathLocation.StartsWith(Common.PeerShareFolderGuidString))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SHAREFOLDERNOTALLOWED.ToString("f");
			return r;
		}

		if (PathLocation.StartsWith("/" + Common.PeerShareFolderGuidString))
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_SHAREFOLDERNOTALLOWED.ToString("f");
			return r;
		}
		
		PeerShareResult sr = PeerEnumPublishedShare();

		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		PeerShare ps = null;
		foreach (PeerShare share in sr.ShareList)
		{
			// A share counts as a duplicate by name or by path, and the existing share's Guid is
			// returned with the failure.
			if (share.ShareName == Name || share.PathLocation==PathLocation)
			{
				share_exist = true;
				ps = share;
				break;
			}
		}
		if (share_exist)
		{
			r= new GuidResult();
			r.Success = false;
			r.Guid = ps.ShareUid;
			r.Reason = FAILED_REASON.FAILED_EXISTSHARENAME.ToString("f");
			return r;
		}

		// Expiry here is relative to the current time.
		DateTime Expire = DateTime.Now.AddMinutes(Minutes);

		try
		{
			Guid LastGuid = DB.xaf_peer_add_share(Name, Gr.Guid, PathLocation, IsDir, WillExpire, Expire, Memo, Password, FileSize);
			r.Success = true;
			r.Guid = LastGuid;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;
	}

	//3.8.0
	[WebInvoke(UriTemplate = "peerremoveshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result PeerRemoveShare(string PathLocation)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		Guid MemberOf = Gr.Guid;

		try
		{
			// The share is identified by the owner plus its path, not by its Guid.
			DB.xaf_peer_delete_share(MemberOf, PathLocation);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}

		return r;
	}

	//3.8.0
	[WebGet(UriTemplate = "enumpeershare", BodyStyle =WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public PeerShareResult PeerEnumPublishedShare()
	{
		PeerShareResult r = new PeerShareResult();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Reason = Gr.Reason;
			r.Success = false;
			return r;
		}
		Guid MemberOf = Gr.Guid;

		try
		{
			List<PeerShare> ShareList=DB.xaf_peer_owner_enum_share(MemberOf);
			r.ShareList = ShareList;
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;

	}


	//3.8.0
	[WebInvoke(UriTemplate = "peeraddshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result PeerAddShareACL(string UserEmail, Guid ShareGuid, bool CanRead, bool CanWrite, bool CanDelete, string Password, Int64 ExpireMinutes)
	{
		Result r = new Result();
		
		if (!String.IsNullOrEmpty(UserEmail))
		{
			UserEmail = UserEmail.Trim().ToLower();
		}
		
		DateTime ExpirationUtc;
		// Zero or negative minutes mean no practical expiry: 100 years from DateTime.Now.
		if (ExpireMinutes <= 0)
		{
			ExpirationUtc = DateTime.Now.AddYears(100);
		}
		else
		{
			ExpirationUtc = DateTime.Now.AddMinutes(ExpireMinutes);
		}
		// The share password is trimmed and hashed as in PeerAddShare.
		if(!String.IsNullOrEmpty(Password)) {
			Password = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(Password.Trim(), "MD5");
		}


		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		Guid LocalOwnerdUid = Gr.Guid;
		DBUser dbm=DBUserCache.GetDBUser(LocalOwnerdUid);
		if(dbm==null) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_USERNOTEXIST.ToString("f");
			return r;
		}
		// Owners cannot grant a share to their own email.
		if(UserEmail==dbm.EmailLowerCase) {
			r.Success=false;
			r.Reason=FAILED_REASON.FAILED_NOTOWNERASUSER.ToString("f");
			return r;
		}
		// Only shares the caller owns can receive ACLs.
		PeerShareResult sr = PeerEnumPublishedShare();


		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		PeerShare sharev = null;
		foreach (PeerShare s in sr.ShareList)
		{
			if (s.ShareUid == ShareGuid)
			{
				share_exist = true;
				sharev = s;
				break;
			}
		}
		if (!share_exist || sharev == null)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_CANNOTACCESSSHARE.ToString("f");
			return r;
		}

		try
		{
			// The new ACL row's Guid is returned in Context.
			Guid xSQLGuid = DB.xaf_peer_add_share_acl(sharev.ShareUid, UserEmail, CanWrite, CanRead, CanDelete, Password, ExpirationUtc);
			r.Context = xSQLGuid.ToString();

			try {
				// The email carries a ticket built from the ACL row id; a failure while mailing is
				// ignored and the ACL stays.
				string Ticket = AccessTicket.GetPeerShareTicket(xSQLGuid, DateTime.Now);
				
				LoadbalanceInfo lbInfo = DBUserCache.LoadBalanceByDomainViaUserId(sharev.OwnerUid, out Guid DomainId);
				EmailUtils.SendShareFileEmail(Guid.Empty, HttpContext.Current.Request, UserEmail, dbm.EmailLowerCase, dbm.FirstName, dbm.LastName,
	sharev.IsDir, Ticket, false, sharev.ShareName, lbInfo.m_PortalServerRootUri, DomainId.ToString(), null);
			} catch(Exception ) {
			}
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		r.Success = true;
		return r;
	}

	//3.8.0
	[WebInvoke(UriTemplate = "peerremoveshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result PeerRemoveShareACL(Guid ShareUid, string UserEmail)
	{
		Result r = new Result();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		if (!String.IsNullOrEmpty(UserEmail))
		{
			UserEmail = UserEmail.Trim().ToLower();
		}
		// As with adding, the share must be owned by the caller before an ACL is removed by share
		// and normalized email.
		PeerShareResult sr = PeerEnumPublishedShare();
		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		PeerShare sharev = null;
		foreach (PeerShare s in sr.ShareList)
		{
			if (s.ShareUid == ShareUid)
			{
				share_exist = true;
				sharev = s;
				break;
			}
		}
		if (!share_exist || sharev == null)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_CANNOTACCESSSHARE.ToString("f");
			return r;
		}

		
		try
		{

			// Removal uses the share Guid from the request with the trimmed, lower-cased email.
			DB.xaf_peer_delete_share_acl(ShareUid, UserEmail);
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		
		return r;
	}

	//3.8.0
	[WebInvoke(UriTemplate = "peerenumshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public PeerACLResult PeerEnumShareACL(string PathLocation)
	{
		PeerACLResult r = new PeerACLResult();
		string token = GetTokenFromHeader();
		GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);

		if (!Gr.Success)
		{
			r.Success = false;
			r.Reason = Gr.Reason;
			return r;
		}
		PeerShareResult sr = PeerEnumPublishedShare();
		if (!sr.Success)
		{
			r.Success = false;
			r.Reason = sr.Reason;
			r.Context = sr.Context;
			return r;
		}
		bool share_exist = false;
		PeerShare sharev = null;
		foreach (PeerShare s in sr.ShareList)
		{
			// Here the share is matched by its path rather than by its Guid.
			if (s.PathLocation == PathLocation)
			{
				share_exist = true;
				sharev = s;
				break;
			}
		}
		if (!share_exist || sharev == null)
		{
			r.Success = false;
			r.Reason = FAILED_REASON.FAILED_CANNOTACCESSSHARE.ToString("f");
			return r;
		}

		//2014/07/30, re-confirm server instance GUID. In case being mirrored
		Guid ServerGuid;
		// Fills ServerGuid through the out parameter; it becomes the d= value of every link.
		LoadbalanceInfo lbi = DBUserCache.LoadBalanceByDomainViaUserId(sharev.OwnerUid, out ServerGuid);
		try
		{
			string BaseUrl = lbi.m_PortalServerRootUri;
			if (BaseUrl == null) {
				BaseUrl = "";
			}
			// A base of "root" becomes "root/" so the page name appends cleanly; a null base
			// yields a relative link.
			if (!BaseUrl.EndsWith("/"))
			{
				BaseUrl += "/";
			}
			List<PeerShareACL> aclList = DB.xaf_peer_enum_share_acl_by_share(sharev.ShareUid);
			
			r.ShareObject = sharev;
			r.ACLList=aclList;
			foreach (PeerShareACL acl in aclList)
			{
				String link = null;
				// A fresh ticket is issued per ACL on every call, so the links differ each time
				// they are listed.
				string Ticket1 = AccessTicket.GetPeerShareTicket(acl.PkId, DateTime.Now);
				link = BaseUrl + "ShareFile.aspx?t=" + HttpUtility.UrlEncode(Ticket1)
					+ "&e=" + HttpUtility.UrlEncode(acl.UserEmail) + "&d=" + ServerGuid.ToString();
				acl.PublicLink = link;
			}
			r.Success = true;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
			return r;
		}
		return r;
	}

	
	
	//3.8.0
	//Policy: ALL_USERS applies. Allow sharing with private, because sysenum won't be able to retrieve IM_Me share info
	//Must be consistent to UI where 'share manage' allows toggle not only include receive and write
	[WebInvoke(UriTemplate = "peerenumsharereceived", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public PeerReceivedResult PeerEnumShareReceived(string UserEmail)
	{
		PeerReceivedResult r = new PeerReceivedResult();

// 2024/10/22, public share needs to find the user info by question

		if (!String.IsNullOrEmpty(UserEmail))
		{
			// By e-mail or id only for a signed-in caller, or for a peer's link (peertoken) with its share ticket.
			DateTime Issued;
			// Both the header token and the "t" query ticket are tried, so a peertoken request
			// passes through its own t parameter.
			if (!WebServiceLib.GetUserIdByIdentityToken(GetTokenFromHeader()).Success
				&& AccessTicket.GetShareInfoByTicket(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["t"], out Issued) == Guid.Empty)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.INVALID_TOKEN.ToString("f");
				return r;
			}
			UserEmail = UserEmail.Trim().ToLower();
			Guid Uida = Guid.Empty;
			// A Guid given instead of an email is swapped for that user's cached email.
			if ((Uida = WebServiceLib.IsGuid(UserEmail)) != Guid.Empty)
			{
				DBUser dbm2 = DBUserCache.GetDBUser(Uida);
				if (dbm2 == null)
				{
					r.Success = false;
					r.Reason = FAILED_REASON.FAILED_USERNOTEXIST.ToString("f");
					return r;
				}
				UserEmail = dbm2.EmailLowerCase;
			}
		} else {
			// With no email given, the caller's own email is used.
			string token = GetTokenFromHeader();
			GuidResult Gr = WebServiceLib.GetUserIdByIdentityToken(token);
			if (!Gr.Success)
			{
				r.Success = false;
				r.Reason = Gr.Reason;
				return r;
			}
			Guid ReceiverUid = Gr.Guid; 
			DBUser dbm = DBUserCache.GetDBUser(ReceiverUid);
			if (dbm == null)
			{
				r.Success = false;
				r.Reason = FAILED_REASON.FAILED_USERNOTEXIST.ToString("f");
				return r;
			}
			UserEmail = dbm.EmailLowerCase;
		}

		try
		{
			List<PeerShareReceived> _rlist=DB.xaf_peer_enum_share_acl_by_receiver_email(UserEmail);
			List<PeerShareReceived> _rlist2 = new List<PeerShareReceived>();
			foreach(PeerShareReceived pppsr in _rlist) {
				// Entries the DB flags as expired are dropped from the result.
				if(pppsr.MineExpired) {
					continue;
				}
				_rlist2.Add(pppsr);
			}
			r.Success = true;
			r.ACLList = _rlist2;
		}
		catch (Exception e)
		{
			r.Success = false;
			r.Reason = e.Message;
		}
		return r;
	}

	//3.8.0
	[WebGet(UriTemplate = "peertoken?t={Ticket}&e={UserEmail}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
	public LoginResult PeerGetToken(string Ticket, string UserEmail)
	{
		LoginResult ret = new LoginResult();
		
		DateTime dtExpire=DateTime.Now;
		
		// An unreadable ticket yields Guid.Empty and the request is refused.
		Guid PkId = AccessTicket.GetShareInfoByTicket(Ticket, out dtExpire);
		if (PkId == Guid.Empty)
		{
			ret.Reason = FAILED_REASON.FAILED_INVALIDINPUT.ToString("f");
			return ret;
		}
		//private -> ALL -> private. 3.7.2
		PeerReceivedResult prr = PeerEnumShareReceived(UserEmail);

		if (!prr.Success)
		{
			ret.Success = false;
			ret.Reason = prr.Reason;
			return ret;
		}
		bool share_exist = false;
		PeerShareReceived targetShare = null;
		foreach (PeerShareReceived psr in prr.ACLList)
		{
			// The ticket's ACL row must be one of those received shares.
			if (psr.PkId == PkId)
			{
				share_exist = true;
				targetShare = psr;
				break;
			}
		}
		if (!share_exist)
		{
			ret.Success = false;
			ret.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
			return ret;
		}

		// The descriptor is built from the received share, with its Guid replaced by the ACL row
		// id.
		VelteZoDescriptor gsd_copy = new VelteZoDescriptor(targetShare); 
		gsd_copy.Guid = PkId.ToString();
		gsd_copy.IsDir = targetShare.IsDir; // in case obj.Dir is NA, like TransferShare, which means to root always for TransferShare
		gsd_copy.toRawXml();
		
		// The encrypted raw XML is returned to the client as the cookie.
		string xx = AccessTicket.Encrypt(gsd_copy.RawXml, 1); // No owner id
		ret.Success = true;
		ret.Cookie = xx;
		return ret;
	}
	#endregion

#region TALLANOR_CLOUD_APPS
	[WebGet(UriTemplate = "enumapps", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public List<AppNode> EnumApps()
	{
		return WebServiceLib.DBGetApplications();
	}
	[WebGet(UriTemplate = "enumstorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public List<AppNode> EnumStorage()
	{
		return WebServiceLib.DBGetStorageServices();
	}
	[WebGet(UriTemplate = "getstorage?uid={Guid}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
	public AppNode GetStorage(string Guid)
	{
		List<AppNode> list = WebServiceLib.DBGetStorageServices();
		if (list == null || list.Count == 0)
		{
			return null;
		}
		// Non-Guid text throws out of the operation; a Guid with no matching service returns null.
		Guid Uid = new Guid(Guid);
		foreach (AppNode node in list)
		{
			if (node.Uid == Uid)
			{
				return node;
			}
		}
		return null;
	}
	[WebInvoke(UriTemplate = "getappbyuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public MetaResult GetAppsByUser(string Token ,string DomainUser)
	{
		// "*" asks for every entry under the application tag.
		return WebServiceLib.GetMeta(Token, DomainUser, "*",AppSysName, null);
	}
	[WebInvoke(UriTemplate = "getssbyuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public MetaResult GetStorageServiceByUser(string Token, string DomainUser)
	{
		// Entry names are storage service Guids; each is replaced by the service's name and its
		// value by the action URL.
		MetaResult mr= WebServiceLib.GetMeta(Token, DomainUser, "*", "service_storage", null); // list is name+guid
		List<AppNode> nodes=WebServiceLib.DBGetStorageServices();
		if (mr != null && mr.MetaList != null)
		{


			foreach (NamedValue nv in mr.MetaList)
			{

				nv.Value = "undefined";
				// Entries matching no known service keep the Guid as their name and "undefined" as
				// their value.
				Guid g = new Guid(nv.Name);
				foreach (AppNode node in nodes)
				{
					if (g == node.Uid)
					{
		//2012/09/28
		nv.Name = node.Name;
						nv.Value = node.ActionUrl;
						break;
					}
				}
			}
		
		}
		return mr;
	}

	[WebInvoke(UriTemplate = "jsongetssbyuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
	public MetaResult JsonGetStorageServiceByUser(string Token, string DomainUser)
	{
		return GetStorageServiceByUser(Token,DomainUser);
		
	}
	[WebInvoke(UriTemplate = "setappbyuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
	public Result SetAppsByUser(string Token, string DomainUser, Guid AppGuid, string AppName, bool AddOrDelete)
	{
		// Adding stores AppName under the app's Guid text.
		if (AddOrDelete)
		{
			return WebServiceLib.PutMeta(Token, DomainUser, AppGuid.ToString(), AppName, AppSysName);
		}
		else
		{
			// Removing passes "*" as the value to delete.
			return WebServiceLib.DeleteMeta(Token, DomainUser, AppGuid.ToString(), AppSysName, "*");
		}
	}

#endregion
	
}
}
