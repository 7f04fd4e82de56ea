/*
 * Declares the WCF contract for path-based storage calls: listing, creating and removing folders,
 * deleting and renaming files, download and upload sessions, and basic file info.
 * SessionMode.NotAllowed requires a binding without sessions, so each call stands alone and any
 * state between calls must travel in the arguments or the returned result. IStorageService2
 * inherits every base operation and adds calls for moving files and folders and for plugin info.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;
using System.Security.Cryptography;

using user;


namespace VelteZo
{
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
   public interface IStorageService
    {

        [OperationContract]
        string HelloWorld();

        [OperationContract]
        string Echo(string value, bool folder);

        /// <summary>
        /// Each Json operation here and below takes the same arguments and returns the same type as
        /// its plain counterpart, so a change to one signature has to be made to the other as well.
        /// </summary>
        [OperationContract]
        user.DirResult Dir(string path, bool folderonly);

        [OperationContract]
        user.DirResult JsonDir(string path, bool folderonly);

        [OperationContract]
        user.Result MkDir(string path);

        [OperationContract]
        user.Result JsonMkDir(string path);

        [OperationContract]
        user.Result RmDir(string path);

        [OperationContract]
        user.Result JsonRmDir(string path);

        [OperationContract]
        user.Result DeleteFile(string path);

        [OperationContract]
        user.Result JsonDeleteFile(string path);

        /// <summary>
        /// Returning a Stream makes the file content the response itself, with no result object, so
        /// this call carries no failure reason as the result-typed calls do.
        /// </summary>
        [OperationContract]
        Stream DownloadFile(string path);

        [OperationContract]
        user.DownloadResult CreateDownloadSession(string path);

        [OperationContract]
        user.DownloadResult JsonCreateDownloadSession(string path);

        [OperationContract]
        user.UploadResult UploadFile(string path, string useragent);

        [OperationContract]
        user.UploadResult CreateUploadSession(string path, string useragent);

        [OperationContract]
        user.UploadResult JsonCreateUploadSession(string path, string useragent);

        [OperationContract]
        user.Result Rename(string path, string name);

        [OperationContract]
        user.Result JsonRename(string path, string name);

        [OperationContract]
        user.BasicFileInfo GetBasicFileInfo(string path);

    }

    
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IStorageService2 : IStorageService
    {
        [OperationContract]
        user.Result MoveFile(string File);

        [OperationContract]
        user.StoragePluginInfo GetStoragePluginInfo();

        [OperationContract]
        user.Result MoveFolderFiles(string Folder);

    }
  
}
