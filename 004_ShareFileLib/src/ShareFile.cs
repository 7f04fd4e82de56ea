/*
 * Wraps a remote REST file-storage service behind folder and file operations: list, create,
 * delete, rename, id lookup, upload and download. The constructor stores the credentials and then
 * fetches an auth token; every later call appends that shared token to its query string. Each
 * operation swaps the configured subdomain into a base URL, adds an op code, the token,
 * URL-encoded arguments and fmt=xml, issues a GET through the inherited HttpGetString, and scans
 * the XML reply for error, errorMessage and a result element. Outcomes come back as Result objects
 * with Success and Reason, with exceptions caught inside each operation.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Web;

using user;

namespace ShareFileLib
{
    /// <summary>
    /// Client object holding the subdomain, credentials and auth token; the token is obtained once,
    /// in the constructor, and reused by every operation.
    /// </summary>
    public class ShareFile : VelteZo.WcfClientLibBase
    {
        /// <summary>
        /// Each base URL below is turned into a request URL by replacing every occurrence of this
        /// text with the configured subdomain.
        /// </summary>
        public const string SubDomainKey = "home888";

        public const string AuthUrl = "https://home888.sharefile.com/rest/getAuthID.aspx";
        public const string FolderUrl = "https://home888.sharefile.com/rest/folder.aspx";
        public const string FileUrl = "https://home888.sharefile.com/rest/file.aspx";
        public const string UserUrl = "https://home888.sharefile.com/rest/users.aspx";
        public const string SearchUrl =  "https://home888.sharefile.com/rest/search.aspx";

        private string _subdomain;
        private string _username;
        private string _password;


        /// <summary>
        /// Only a request whose URI contains the auth path gets the username and password as
        /// headers plus a form content type; any other request passes through unchanged.
        /// </summary>
        protected override void AddHeaders( WebRequest webRequest )
        {
            // The match is a case-sensitive substring test on the absolute URI, so the credentials
            // are attached only to the token request and not to the folder or file calls.
            if( webRequest.RequestUri.AbsoluteUri.Contains( "sharefile.com/rest/getAuthID.aspx" ) )
            {
                webRequest.Headers[ "password" ] = password;
                webRequest.Headers[ "username" ] = username;
                webRequest.ContentType = "application/x-www-form-urlencoded";
            }
        }



        public string subdomain
        {
            get
            {
                return _subdomain;
            }
            set
            {
                _subdomain = value;
            }
        }
        public string username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }
        public string password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
        /// <summary>
        /// Token read by every operation when it builds its query string; it is null when
        /// authentication returned an error text.
        /// </summary>
        public string authtoken
        {
            get
            {
                return _authToken;
            }
            set
            {
                _authToken = value;
            }
        }
        /// <summary>
        /// Requests a token for the current subdomain and credentials and stores it in authtoken,
        /// where every later request URL picks it up.
        /// </summary>
        private void GetAuthToken()
        {
            // string.Replace swaps every occurrence of SubDomainKey in the auth URL, so the host
            // name changes to the configured subdomain.
            string uri = AuthUrl.Replace( SubDomainKey, subdomain );
            // Posts an empty body; the credentials travel as headers added by AddHeaders, and the
            // raw response text becomes the token.
            authtoken = HttpPostString( uri, "" );

            // Any response containing the uppercase text ERROR is treated as a failed login and
            // the token is cleared; a null token then concatenates as an empty authid value in
            // later URLs.
            if( authtoken != null && authtoken.Contains( "ERROR" ) )
            {
                authtoken = null;
            }

        }

        public bool _DuringAuth = false;
        private string _authToken = null;

        /// <summary>
        /// The three fields must be set before GetAuthToken runs, because it reads subdomain for
        /// the URL and AddHeaders reads username and password for the headers.
        /// </summary>
        public ShareFile( string SubDomain, string UserName, string Password)
        {
            subdomain = SubDomain;
            username = UserName;
            password = Password;
            GetAuthToken();
        }


        /// <summary>
        /// Lists a folder by first resolving its id with GetFolderId and then requesting op=list;
        /// each item element in the XML reply becomes a FileNode in Contents, and Reason carries
        /// any errorMessage text.
        /// </summary>
        public DirResult Dir( string folder )
        {

            //Get the folder Path and Id, id will be a GUID so it'll work fine when passed in for path for root folder
            Result res = GetFolderId( folder );


            string Id = null;

            // An id is used only when the lookup succeeded and returned non-empty text; for "File
            // Box" the lookup returns "box" without a request, so the listing uses id=box.
            if( res.Success && !string.IsNullOrEmpty( res.Context ) )
            {
                Id = "&id=" + res.Context ;
            }
            else
            {
                // fall back to path based directory traversal
                Id = "&path=" + HttpUtility.UrlEncode( folder );
            }


            // Built URL has the form base?op=list&authid=TOKEN&id=ID&fmt=xml, or &path=ENCODED in
            // place of &id when no id was found.
            string uri = FolderUrl.Replace( SubDomainKey, subdomain );
            uri += "?op=list";
            uri += "&authid=" + authtoken;
            uri += Id;
            uri += "&fmt=xml";

            DirResult dirResult = new DirResult();
            dirResult.Contents = new List<FileNode>();

            string value = HttpGetString( uri );
            // HttpGetString returns null on a WebException. A null value is reported as a failed
            // listing.
            if( value == null )
            {
                dirResult.Success = false;
                return dirResult;
            }
            // The reader walks the reply node by node; the loop below picks out the elements it
            // knows and ignores the rest.
            XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

            bool done = false;
            bool error = false;

            // A fresh instance only supplies the type for the serializer; each ReadObject call
            // returns a new item object.
            ShareFileItem shareFileItem = new ShareFileItem();

            // Root element name "item" with an empty namespace matches the DataContract(Namespace
            // = "") on ShareFileItem, so unqualified item elements in the reply deserialize
            // directly.
            var serializer = new DataContractSerializer( shareFileItem.GetType(), "item", "" );
            // ReadElementContentAs calls and ReadObject leave the reader on the node after the
            // element they consumed; done = true makes the next pass examine that node without
            // calling Read, which would otherwise skip it. When done is false, Read advances and
            // the loop ends at end of input.
            while( done || rdr.Read() )
            {
                done = false;
                if( rdr.IsStartElement( "error" ) )
                {
                    // If several error elements appear, the last one read decides the flag.
                    error = rdr.ReadElementContentAsBoolean();
                    done = true; ;
                }
                else if( rdr.IsStartElement( "errorMessage" ) )
                {
                    dirResult.Reason = rdr.ReadElementContentAsString();
                    done = true; ;
                }
                else if( rdr.IsStartElement( "item" ) )
                {

                    //Deserialize the Response
                    shareFileItem = ( ShareFileItem )serializer.ReadObject( rdr );
                    done = true;

                    if( shareFileItem != null )
                    {

                        FileNode fileNode = new FileNode();

                        // Folders and "box" entries get size 0; "file" entries copy the size; any
                        // other type leaves IsFolder and Size as the new FileNode had them.
                        if( ( shareFileItem.type == "folder" ) || ( shareFileItem.type == "box" ) )
                        {
                            fileNode.IsFolder = true;
                            fileNode.Size = 0;
                        }
                        else if( shareFileItem.type == "file" )
                        {
                            fileNode.IsFolder = false;
                            fileNode.Size = shareFileItem.size;
                        }
                        // Key holds the display name, which DownloadFile compares against the
                        // requested file name, and SPVendorData holds the item id that
                        // DownloadFile sends as id in the download request.
                        fileNode.Key = shareFileItem.displayname;
                        fileNode.LastModified = shareFileItem.creationdate;
                        fileNode.RawKey = shareFileItem.filename;
                        fileNode.SPVendorData = shareFileItem.id;

                        dirResult.Contents.Add( fileNode );
                    }
                }
            }

            // Writes the raw XML reply to the trace listeners after parsing.
            Trace.WriteLine( value );

            // Success depends only on the error element: a reply with no error element, or with
            // error false, counts as success even if it listed no items.
            if( error )
            {
                dirResult.Success = false;
            }
            else
            {
                dirResult.Success = true;
            }
            return dirResult;
        }



        /// <summary>
        /// Creates a folder by splitting the path into a parent path and a last segment and sending
        /// op=create with both.
        /// </summary>
        public Result MkDir( string folder )
        {
            Result ret = new Result();

            try
            {

                // Only one trailing slash is removed: "a/b/" becomes "a/b", while "a//" becomes
                // "a/".
                if( folder.EndsWith( "/" ) )
                {
                    folder = folder.Substring( 0, folder.Length - 1 ); // get rid of trailing back slash
                }

                string wherefolder = "";
                string foldername = folder;

                // Example: "docs/2020/q1" has its last slash at index 8, giving wherefolder
                // "docs/2020" and foldername "q1".
                int index = folder.LastIndexOf( "/" );
                // Index -1 (no slash) and index 0 (a leading slash only) both take this branch, so
                // "/q1" keeps the slash in foldername and sends an empty path.
                if( index <= 0 )
                {
                    wherefolder = "";
                    foldername = folder; // if there's no / in the name you must be a folder at base of minisite
                }
                else
                {
                    wherefolder = folder.Substring( 0, index );
                    foldername = folder.Substring( index + 1 );
                }

                string uri = FolderUrl.Replace( SubDomainKey, subdomain );
                uri += "?op=create";
                uri += "&authid=" + authtoken;
                uri += "&name=" + HttpUtility.UrlEncode( foldername );
                uri += "&path=" + HttpUtility.UrlEncode( wherefolder );
                uri += "&fmt=xml";

                // A null reply makes the StringReader constructor throw ArgumentNullException,
                // which the catch below turns into Success = false with that message.
                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                // Same read loop as Dir, but only error and errorMessage matter; other nodes fall
                // to the empty branch and Read moves on.
                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else
                    {
                    }
                }
                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }
            return ret;
        }



        /// <summary>
        /// Deletes a folder, or a file when isFolder is false, by path; the flag only picks the
        /// base URL and the query is the same.
        /// </summary>
        public Result RmDir( string folder, bool isFolder = true)
        {
            Result ret = new Result();

            try
            {

                if( folder.EndsWith( "/" ) )
                {
                    folder = folder.Substring( 0, folder.Length - 1 ); // get rid of trailing back slash
                }
                string uri = null;
                // Folder and file deletes use different endpoints, so passing the wrong flag sends
                // the path to the wrong kind of delete.
                if( isFolder )
                {
                    uri = FolderUrl.Replace( SubDomainKey, subdomain );
                }
                else
                {
                    uri = FileUrl.Replace( SubDomainKey, subdomain );
                }

                uri += "?op=delete";
                uri += "&authid=" + authtoken;
                uri += "&path=" + HttpUtility.UrlEncode( folder );
                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else
                    {
                    }
                }
                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }
            return ret;
        }

        /// <summary>
        /// Resolves a folder path to its id through op=get, returning the text of the value element
        /// in Context; Dir and UploadFile use it before their main request.
        /// </summary>
        public Result GetFolderId( string folder )
        {
            Result ret = new Result();
            // Exact, case-sensitive match that answers "box" without a network call; it runs
            // before the try, where a null folder simply fails this test and then throws inside
            // the try.
            if( folder == "File Box" )
            {
                ret.Success = true;
                ret.Context = "box";
                return ret;
            }

            try
            {

                if( folder.EndsWith( "/" ) )
                {
                    folder = folder.Substring( 0, folder.Length - 1 ); // get rid of trailing back slash
                }

                string uri = null;

                uri = FolderUrl.Replace( SubDomainKey, subdomain );

                uri += "?op=get";
                uri += "&authid=" + authtoken;
                uri += "&path=" + HttpUtility.UrlEncode( folder );

                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "value" ) )
                    {
                        ret.Context = rdr.ReadElementContentAsString();
                        done = true;
                    }
                    else
                    {
                    }
                }

                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }
            return ret;
        }



        /// <summary>
        /// Resolves a file path to its id with op=get on the file endpoint; unlike GetFolderId it
        /// reads an id element rather than value, and has no "File Box" shortcut.
        /// </summary>
        public Result GetFileId( string folder )
        {
            Result ret = new Result();


            try
            {

                if( folder.EndsWith( "/" ) )
                {
                    folder = folder.Substring( 0, folder.Length - 1 ); // get rid of trailing back slash
                }

                string uri = null;

                uri = FileUrl.Replace( SubDomainKey, subdomain );

                uri += "?op=get";
                uri += "&authid=" + authtoken;
                uri += "&path=" + HttpUtility.UrlEncode( folder );

                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "id" ) )
                    {
                        ret.Context = rdr.ReadElementContentAsString();
                        done = true;
                    }
                    else
                    {
                    }
                }

                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }
            return ret;
        }



        /// <summary>
        /// Renames the object at folder to name, choosing the folder or file endpoint by isFolder;
        /// name is the new last segment only, URL-encoded like the path.
        /// </summary>
        public Result RenameObject( string folder, string name, bool isFolder )
        {
            Result ret = new Result();

            try
            {


                if( folder.EndsWith( "/" ) )
                {
                    folder = folder.Substring( 0, folder.Length - 1 ); // get rid of trailing back slash
                }

                string uri = null;

                if( isFolder )
                {
                    uri = FolderUrl.Replace( SubDomainKey, subdomain );
                }
                else
                {
                    uri = FileUrl.Replace( SubDomainKey, subdomain );
                }


                uri += "?op=rename";
                uri += "&authid=" + authtoken;
                uri += "&path=" + HttpUtility.UrlEncode( folder );
                uri += "&name=" + HttpUtility.UrlEncode( name );
                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else
                    {
                    }
                }
                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }
            return ret;
        }


        /// <summary>
        /// Prepares an upload in two requests: GetFolderId resolves the parent folder, then
        /// op=upload returns the URL the caller must POST the file content to. No file bytes are
        /// sent here; the result only describes the next step.
        /// </summary>
        public UploadResult UploadFile( string file )
        {
            UploadResult ret = new UploadResult();

            try
            {

                if( file.EndsWith( "/" ) )
                {
                    file = file.Substring( 0, file.Length - 1 ); // get rid of trailing back slash
                }

                string wherefolder = "";
                string filename = file;

                // Splitting matches MkDir: "in/report.pdf" gives wherefolder "in" and filename
                // "report.pdf", while "report.pdf" or "/report.pdf" gives an empty wherefolder.
                int index = file.LastIndexOf( "/" );
                if( index <= 0 )
                {
                    wherefolder = "";
                    filename = file; // if there's no / in the name you must be a folder at base of minisite
                }
                else
                {
                    wherefolder = file.Substring( 0, index );
                    filename = file.Substring( index + 1 );
                }


                // get the Id for the folder 
                user.Result res = GetFolderId( wherefolder );
                if( !res.Success )
                {
                    ret.Success = false;
                    ret.Reason = res.Reason;
                    return ( ret );
                }

                // A successful lookup with no value element leaves Context null, and that case is
                // reported as a missing target directory rather than sending folderid with no
                // value.
                if( res.Context == null )
                {
                    ret.Success = false;
                    ret.Reason = FAILED_REASON.TARGET_DIRECTORY_NOT_FOUND.ToString( "f" );
                    return ( ret );
                }

                // build parameters to request prepareupload for that and file name
                string uri = null;

                uri = FileUrl.Replace( SubDomainKey, subdomain );

                uri += "?op=upload";
                uri += "&authid=" + authtoken;
                // The folder id is appended as returned, without URL encoding, while the file name
                // is encoded.
                uri += "&folderid=" + res.Context;
                uri += "&filename=" + HttpUtility.UrlEncode( filename );
                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "value" ) )
                    {
                        // Formatting the enum with "f" yields the member name as text, which is
                        // what NextStep and Reason carry.
                        ret.NextStep = NEXT_STEP.HTTPPOST.ToString( "f" );
                        ret.Url = rdr.ReadElementContentAsString();
                        // The three pairs tell the caller how to build the form POST: the target
                        // URL, the file name to send, and the form field name "File1" that holds
                        // the file content.
                        ret.Meta = new List<NamedValue>();
                        NamedValue pair1 = new NamedValue()
                        {
                            Name = "x-glad-form-action",
                            Value = ret.Url
                        };
                        ret.Meta.Add( pair1 );

                        NamedValue pair2 = new NamedValue()
                        {
                            Name = "x-glad-form-filename",
                            Value = filename
                        };

                        ret.Meta.Add( pair2 );

                        NamedValue pair3 = new NamedValue()
                        {
                            Name = "x-glad-form-filefield",
                            Value = "File1"
                        };
                        ret.Meta.Add( pair3 );

                        done = true;

                    }
                    else
                    {
                    }
                }
                // Method is set to POST only on success; on an error reply Success is false and
                // any errorMessage text is in Reason.
                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                    ret.Method = "POST";
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }

            return ret;

        }

        /// <summary>
        /// Produces a download URL in three steps: Dir lists the parent folder, the listing is
        /// searched for the file name, and the matching item id is sent with op=download; the Url
        /// in the result is the text of the reply's value element.
        /// </summary>
        public DownloadResult DownloadFile( string file )
        {
            DownloadResult ret = new DownloadResult();

            try
            {

                if( file.EndsWith( "/" ) )
                {
                    file = file.Substring( 0, file.Length - 1 ); // get rid of trailing back slash
                }

                string wherefolder = "";
                string filename = file;

                int index = file.LastIndexOf( "/" );
                if( index <= 0 )
                {
                    wherefolder = "";
                    filename = file; // if there's no / in the name you must be a folder at base of minisite
                }
                else
                {
                    wherefolder = file.Substring( 0, index );
                    filename = file.Substring( index + 1 );
                }


                // get the Dir for the folder 
                user.DirResult dirResult = Dir( wherefolder );
                if( !dirResult.Success )
                {
                    ret.Success = false;
                    ret.Reason = dirResult.Reason;
                    return ( ret );
                }

                // Find the requested file in the directory results
                bool found = false;
                string ID = null;
                // Folders are skipped, and the comparison against the display name is exact and
                // case-sensitive; the first matching file wins if names repeat.
                foreach( FileNode fn in dirResult.Contents )
                {
                    if( fn.IsFolder ) continue;
                    if( fn.Key == filename )
                    {
                        found = true;
                        ID = fn.SPVendorData; // Get the FileID at this point so I don't need to request it later to request the download
                        break;
                    }
                }
                if( !found )
                {
                    ret.Success = false;
                    ret.Reason = FAILED_REASON.FILE_NOT_FOUND.ToString( "f" );
                    return ( ret );
                }


                string uri = null;

                uri = FileUrl.Replace( SubDomainKey, subdomain );

                // The request goes by id rather than by path, so the path given by the caller is
                // used only to locate the listing.
                uri += "?op=download";
                uri += "&authid=" + authtoken;
                uri += "&id=" + ID;
                uri += "&fmt=xml";

                string value = HttpGetString( uri );
                XmlTextReader rdr = new XmlTextReader( new StringReader( value ) );

                bool done = false;
                bool error = false;

                while( done || rdr.Read() )
                {
                    done = false;
                    if( rdr.IsStartElement( "error" ) )
                    {
                        error = rdr.ReadElementContentAsBoolean();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "errorMessage" ) )
                    {
                        ret.Reason = rdr.ReadElementContentAsString();
                        done = true; ;
                    }
                    else if( rdr.IsStartElement( "value" ) )
                    {

                        ret.Url = rdr.ReadElementContentAsString();
                        // Download needs no extra form data, so Meta is an empty list rather than
                        // null.
                        ret.Meta = new List<user.NamedValue>();

                        done = true;

                    }
                    else
                    {
                    }
                }
                if( error )
                {
                    ret.Success = false;
                }
                else
                {
                    ret.Success = true;
                }
            }
        catch( Exception e )
        {
                ret.Success = false;
                ret.Reason = e.Message;
        }

            return ret;

        }
    }

    /// <summary>
    /// Data contract for one item element of a folder listing; DataContractSerializer reads child
    /// elements in the sequence given by Order, with members that share an Order value taken
    /// alphabetically.
    /// </summary>
    [DataContract( Namespace = "" )]
    [XmlRoot( "item" )]
        public class ShareFileItem
        {
            private string _id;
            private string _parentid;
            private string _parentname;
            private string _grandparentid;
            private string _type;
            private string _displayname;
            /// <summary>
            /// Only entries of type "file" have this copied into FileNode.Size by Dir.
            /// </summary>
            private long   _size;
            private string _creatorname;
            private bool _canupload;
            private bool _candownload;
            private bool _candelete;
            private string _creationdate;

            private string _filename;

            [DataMember( Order = 0 )]
            public string id
            {
                get
                {
                    return _id;
                }
                set
                {
                    _id = value;
                }
            }

            [DataMember( Order = 1 )]
            public string parentid
            {
                get
                {
                    return _parentid;
                }
                set
                {
                    _parentid = value;
                }
            }
            [DataMember( Order = 2 )]
            public string parentname
            {
                get
                {
                    return _parentname;
                }
                set
                {
                    _parentname = value;
                }
            }
            [DataMember( Order = 3 )]
            public string grandparentid
            {
                get
                {
                    return _grandparentid;
                }
                set
                {
                    _grandparentid = value;
                }
            }
            [DataMember( Order = 4 )]
            public string type
            {
                get
                {
                    return _type;
                }
                set
                {
                    _type = value;
                }
            }
            [DataMember( Order = 5 )]
            public string displayname
            {
                get
                {
                    return _displayname;
                }
                set
                {
                    _displayname = value;
                }
            }
            [DataMember( Order = 6 )]
            public long size
            {
                get
                {
                    return _size;
                }
                set
                {
                    _size = value;
                }
            }
            [DataMember( Order = 7 )]
            public string creatorname
            {
                get
                {
                    return _creatorname;
                }
                set
                {
                    _creatorname = value;
                }
            }

            /// <summary>
            /// Exposed as a string so the serializer can read the reply's text value; the getter
            /// returns "True" or "False" from the stored bool.
            /// </summary>
            [DataMember( Order = 8 )]
            public string canupload
            {
                get
                {
                    return _canupload.ToString();
                }

                set
                {
                    // Only the exact spellings True, TRUE and true set the flag; null, "1", "yes"
                    // or any other text stores false.
                    if( ( value == "True" ) || ( value == "TRUE" ) || ( value == "true" ) )
                    {
                        _canupload = true;
                    }
                    else
                    {
                        _canupload = false;
                    }
                }
            }

            [DataMember( Order = 9 )]
            public string candownload
            {
                get
                {
                    return _candownload.ToString();
                }

                set
                {
                    // Same three accepted spellings as canupload; any other text, null included,
                    // stores false.
                    if( ( value == "True" ) || ( value == "TRUE" ) || ( value == "true" ) )
                    {
                        _candownload = true;
                    }
                    else
                    {
                        _candownload = false;
                    }
                }
            }

            [DataMember( Order = 10 )]
            public string candelete
            {
                get
                {
                    return _candelete.ToString();
                }

                set
                {
                    // Same parsing rule as the other permission flags: only the three listed
                    // spellings give true.
                    if( ( value == "True" ) || ( value == "TRUE" ) || ( value == "true" ) )
                    {
                        _candelete = true;
                    }
                    else
                    {
                        _candelete = false;
                    }
                }
            }

            /// <summary>
            /// Kept as the raw text from the reply, not parsed into a date; Dir copies it into
            /// FileNode.LastModified as it stands.
            /// </summary>
            [DataMember( Order = 11 )]
            public string creationdate
            {
                get
                {
                    return _creationdate;
                }
                set
                {
                    _creationdate = value;
                }
            }

            /// <summary>
            /// Shares Order 11 with creationdate; within the same Order the serializer takes
            /// members alphabetically, so creationdate is expected before filename. Dir copies this
            /// value into FileNode.RawKey.
            /// </summary>
            [DataMember( Order = 11 )]
            public string filename
            {
                get
                {
                    return _filename;
                }
                set
                {
                    _filename = value;
                }
            }


        }


}
