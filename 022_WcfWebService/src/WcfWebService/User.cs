/*
 * Creates user accounts in the xaf_Users table through a LINQ to SQL data context, and deletes
 * users by email and domain. Each create method opens its own context and rejects an email whose
 * trimmed lowercase form already matches a stored EmailLowerCase. It then trims and length-limits
 * the names and email, stores an MD5 password hash, inserts the row with SubmitChanges and reports
 * the outcome in a result object. Exceptions never propagate: each one is caught and its message
 * is returned in Reason.
 */
using System;
using System.Linq;
using System.Web;

using System.Web.Security;
using System.Security.Cryptography;

using user;

namespace WcfWebService
{
    public class User
    {
        /// <summary>
        /// Creates a user in an existing domain with a new random GUID unless Desc carries one. On
        /// success both Reason and Context hold the new user's GUID string. On a duplicate email,
        /// Reason holds the CREATE_USER_ACCOUNT_ALREADY_EXIST name.
        /// </summary>
        public static Result CreateUser(
            string FirstName, 
            string LastName, 
            string Email, 
            string Password,
            Guid DomainId,
            bool IsAdmin,
            string Desc)
        {
            Result Result = new Result();
            Result.Success = false;
            Result.Reason = "";
            try
            {
                // Create new user and update user properties to database.
                using (DataClassesUserDataContext DB = new DataClassesUserDataContext(Config.ConnectionString))
                {
                    xaf_User User = null;

                    // check if account exist or not  
                    IQueryable<xaf_User> UserData = DB.xaf_Users.Where(u => u.EmailLowerCase == Email.Trim().ToLower());
                    // Count runs the query against the database. Any matching row, in any domain
                    // and including rows marked deleted, rejects the address, so an email stays
                    // unique across the whole table.
                    if (null != UserData && UserData.Count() > 0)
                    {
                        // Account exist
                        Result.Success = false;
                        Result.Reason = FAILED_REASON.CREATE_USER_ACCOUNT_ALREADY_EXIST.ToString("f");
                        return Result;   // Account already exist
                    }

                    User = new xaf_User();

                    // A null name throws here and ends up in Reason through the catch. Names
                    // longer than 100 characters are cut to their first 99: a 150-character name
                    // keeps 99, while a name of exactly 100 is kept whole.
                    FirstName = FirstName.Trim();
                    if (FirstName.Length > 100)
                    {
                        FirstName = FirstName.Substring(0, 99);
                    }
                    User.FirstName = FirstName;
                    User.UserGuid = Guid.NewGuid();
                    // Desc is stored as given. When it splits on ';' into at least five fields and
                    // the first field equals the fixed GUID below (ignoring case), the fifth field
                    // replaces the random UserGuid. An unparseable fifth field is ignored and the
                    // random GUID stays.
                    if (!String.IsNullOrEmpty(Desc)) {
                        String[] info = Desc.Split(';');
                        User.Description = Desc;
                        if (info.Length >= 5) {
                            if (0 == String.Compare(info[0],"569E5E4B-A5A2-4305-BADC-2815ED469D2A",true)) {
                                try {
                                    Guid userGuid = new Guid(info[4]);
                                    User.UserGuid = userGuid;
                                } catch (Exception){}
                                 
                            }
                        }
                        
                    }
                  
                    LastName = LastName.Trim();
                    if (LastName.Length > 100)
                    {
                        LastName = LastName.Substring(0, 99);
                    }
                    User.LastName = LastName;
                    String p = Password.Trim();
                    
                    
                    // A password containing "ADS:" keeps its domain part in clear text and hashes
                    // only the secret. For example, "ADS:corp:pw" splits into three parts and is
                    // stored as "ADS:corp:" plus the hash of "pw". "ADS:pw" has only two parts, so
                    // it becomes "ADS:Default:" plus the hash of everything after the first four
                    // characters.
                    int nID = p.IndexOf("ADS:");
                    if (-1 == nID)
                    {
                        User.Password = FormsAuthentication.HashPasswordForStoringInConfigFile(p, "MD5");
                    }
                    else
                    {
                        // Parsing ADS password.
                        // Format : ADS:xxDomain:Password
                        String[] obj = p.Split(new char[] { ':' }, 3);
                        if(3==obj.Length){
                            User.Password = "ADS:"+ obj[1]+":"+FormsAuthentication.HashPasswordForStoringInConfigFile(obj[2], "MD5");
                        }else{
                            User.Password = "ADS:Default:"+FormsAuthentication.HashPasswordForStoringInConfigFile(p.Substring(4), "MD5");
                        }                                                
                    }
                    User.IsActivated = true;
                    User.IsAdmin = IsAdmin;
                    User.IsRootAdmin = false;
                    // The same 200/199 limit applies here. EmailLowerCase stores the lowercase
                    // form that later duplicate checks compare against.
                    Email = Email.Trim();
                    if (Email.Length > 200)
                    {
                        Email = Email.Substring(0, 199);
                    }
                    User.Email = Email;
                    User.EmailLowerCase = Email.ToLower();
                    User.Created = DateTime.Now;
                    User.IsSubDomain = false;
                    User.LastVisit = DateTime.Now;
                    User.DomainId = DomainId;
                    User.IsDeleted = false;
                    User.UserType = "1";
                    // DBUserCache.LoadBalanceByDomainViaUserId balances only users holding this
                    // exact marker by their domain; any other value falls back to the default
                    // node.
                    User.AssignedServer = "$$LB$$";

                    // Insert user object into collections.
                    DB.xaf_Users.InsertOnSubmit(User);

                    // Send object changes to database.
                    DB.SubmitChanges();

                    Result.Context = User.UserGuid.ToString();
                    Result.Success = true;
                    Result.Reason = User.UserGuid.ToString();
                }
            }
            catch (Exception e)
            {
                Result.Reason = e.Message;
            }
            return Result;
        }

        /// <summary>
        /// Follows the same flow as CreateUser, with four differences. The caller supplies
        /// UserGuid, and Desc is stored only when non-empty, without any parsing. The whole trimmed
        /// password is hashed with no ADS handling, and UserType is left unset.
        /// </summary>
        public static Result CreateUserEx(
            Guid UserGuid,
            string FirstName,
            string LastName,
            string Email,
            string Password,
            Guid DomainId,
            bool IsAdmin,
            string Desc)
        {

            Result Result = new Result();
            Result.Success = false;
            Result.Reason = "";
            try
            {
                // Create new user and update user properties to database.
                using (DataClassesUserDataContext DB = new DataClassesUserDataContext(Config.ConnectionString))
                {
                    xaf_User User = null;

                    // check if account exist or not  
                    IQueryable<xaf_User> UserData = DB.xaf_Users.Where(u => u.EmailLowerCase == Email.Trim().ToLower());
                    if (null != UserData && UserData.Count() > 0)
                    {
                        // Account exist
                        Result.Success = false;
                        Result.Reason = FAILED_REASON.CREATE_USER_ACCOUNT_ALREADY_EXIST.ToString("f");
                        return Result;   // Account already exist
                    }

                    User = new xaf_User();

                    FirstName = FirstName.Trim();
                    if (FirstName.Length > 100)
                    {
                        FirstName = FirstName.Substring(0, 99);
                    }
                    User.FirstName = FirstName;
                    if (!String.IsNullOrEmpty(Desc)) User.Description = Desc;
                    LastName = LastName.Trim();
                    if (LastName.Length > 100)
                    {
                        LastName = LastName.Substring(0, 99);
                    }
                    User.LastName = LastName;
                    String p = Password.Trim();
                    User.Password = FormsAuthentication.HashPasswordForStoringInConfigFile(p, "MD5");
                    User.IsActivated = true;
                    User.IsAdmin = IsAdmin;
                    User.IsRootAdmin = false;
                    Email = Email.Trim();
                    if (Email.Length > 200)
                    {
                        Email = Email.Substring(0, 199);
                    }
                    User.Email = Email;
                    User.EmailLowerCase = Email.ToLower();
                    User.Created = DateTime.Now;
                    User.IsSubDomain = false;
                    User.LastVisit = DateTime.Now;
                    User.DomainId = DomainId;
                    User.UserGuid = UserGuid;
                    User.IsDeleted = false;
                    User.AssignedServer = "$$LB$$";

                    // Insert user object into collections.
                    DB.xaf_Users.InsertOnSubmit(User);

                    // Send object changes to database.
                    DB.SubmitChanges();

                    Result.Context = User.UserGuid.ToString();
                    Result.Success = true;
                    Result.Reason = User.UserGuid.ToString();
                }
            }
            catch (Exception e)
            {
                Result.Reason = e.Message;
            }
            return Result;
        }

        /// <summary>
        /// Registers a root administrator of a brand-new domain whose GUID is generated here rather
        /// than passed in. On success, Reason holds the user GUID, Context holds the activation
        /// token and DomainGuid holds the new domain.
        /// </summary>
        public static RegisterAdminResult RegisterAdminUser(string FirstName, string LastName, string Email, string Password, string Organization)
        {
            RegisterAdminResult Result = new RegisterAdminResult();
            Result.Success = false;
            Result.Reason = "";
            try
            {
                // Create new user and update user properties to database.
                using (DataClassesUserDataContext DB = new DataClassesUserDataContext(Config.ConnectionString))
                {
                    // check if account exist or not  
                    IQueryable<xaf_User> UserData = DB.xaf_Users.Where(u => u.EmailLowerCase == Email.Trim().ToLower());
                    if (null != UserData && UserData.Count() > 0)
                    {
                        // Account exist
                        Result.Success = false;
                        Result.Reason = FAILED_REASON.CREATE_USER_ACCOUNT_ALREADY_EXIST.ToString("f");
                        return Result;   // Account already exist
                    }

                    xaf_User User = new xaf_User();

                    FirstName = FirstName.Trim();
                    if (FirstName.Length > 100)
                    {
                        FirstName = FirstName.Substring(0, 99);
                    }
                    User.FirstName = FirstName;
                    LastName = LastName.Trim();
                    if (LastName.Length > 100)
                    {
                        LastName = LastName.Substring(0, 99);
                    }
                    User.LastName = LastName;
                    User.Password = FormsAuthentication.HashPasswordForStoringInConfigFile(Password.Trim(), "MD5");
                    User.IsActivated = true;
                    User.IsAdmin = true;
                    User.IsRootAdmin = true;
                    Email = Email.Trim();
                    if (Email.Length > 200)
                    {
                        Email = Email.Substring(0, 199);
                    }
                    User.Email = Email;
                    User.EmailLowerCase = Email.ToLower();
                    User.Created = DateTime.Now;
                    User.IsSubDomain = false;
                    User.LastVisit = DateTime.Now;
                    Guid DomainId = Guid.NewGuid();
                    User.UserGuid = System.Guid.NewGuid();
                    User.DomainId = DomainId;
                    User.IsDeleted = false;
                    // Organization goes into Description only when non-null; an empty string is
                    // still stored.
                    if (null != Organization)
                    {
                        User.Description = Organization;
                    }

                    User.AssignedServer = "$$LB$$";

                    // Insert user object into collections.
                    DB.xaf_Users.InsertOnSubmit(User);

                    // Send object changes to database.
                    DB.SubmitChanges();

                    // The token is generated and stored only after SubmitChanges returns, so a
                    // failed insert creates no token. If storing the token throws, the user row
                    // already exists while Result still reports failure.
                    String Token = Utils2.GenerateToken();
                    // Qualified with the namespace because the local data context variable named
                    // DB hides the class of that name inside this using block.
                    user.DB.xaf_add_activate_token(User.UserGuid, Token);

                    Result.Success = true;
                    Result.Reason = User.UserGuid.ToString();
                    Result.Context = Token;
                    Result.DomainGuid = DomainId;
                }
            }
            catch (Exception e)
            {
                Result.Reason = e.Message;
            }
            return Result;
        }

        /// <summary>
        /// Passes Email, DomainId and the Delete flag straight through. Success becomes true only
        /// when the call returns without throwing, and Reason is set only on an exception.
        /// </summary>
        public static Result DeleteUser(string Email, Guid DomainId, bool Delete)
        {
            Result Result = new Result();
            try
            {
                DB.delete_user(Email, DomainId, Delete);
                Result.Success = true;
            }
            catch (Exception e)
            {
                Result.Reason = e.Message;
            }
            return Result;
        }
    }
}
