using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace GartaZo.WSTransfer
{
    /// <summary>
    /// SOAP client of the upload node's transfer service, used for files of 2 GiB and more. Callers
    /// replace the host of Url with the upload node's and keep its scheme, port and path.
    /// </summary>
    [WebServiceBinding(Name = "TransferSoap", Namespace = Transfer.Namespace)]
    public class Transfer : SoapHttpClientProtocol
    {
        private const string Namespace = "http://services.brasavex.com/ws/Transfer/";

        public Transfer()
        {
            this.Url = "https://localhost/ws/Transfer.asmx";
        }

        /// <summary>
        /// Appends one chunk to the file at destinationPath; the last chunk completes the file.
        /// </summary>
        [SoapDocumentMethod(Namespace + "AppendFile", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public void AppendFile(string accessToken, string destinationPath, byte[] data, bool isLastChunk)
        {
            this.Invoke("AppendFile", new object[] { accessToken, destinationPath, data, isLastChunk });
        }
    }
}

namespace GartaZo.WSIMFS
{
    /// <summary>
    /// Search reply of the file-system web service.
    /// </summary>
    public class SearchResults
    {
        public int SearchCount { get; set; }
        public SearchItem[] Item { get; set; }
    }

    public class SearchItem
    {
        public string ItemPath { get; set; }
        public string ItemName { get; set; }
        public DateTime CreatedDate { get; set; }
        public long SizeBytes { get; set; }
        public string FileType { get; set; }
        public bool IsFile { get; set; }
    }

    // Completion arguments of the asynchronous calls named by the delegates in GartaZo.cs.
    public class GetDownloadLinksCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetDownloadLinksCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class GetDownloadNodesCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetDownloadNodesCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class GetStorageNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetStorageNodeCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class GetUploadNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetUploadNodeCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class ListFolderCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal ListFolderCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class SearchFileSystemCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SearchFileSystemCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }
}
