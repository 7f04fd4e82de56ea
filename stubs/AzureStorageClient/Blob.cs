// Stands in for the Azure SDK 1.x blob types (namespace Microsoft.WindowsAzure.StorageClient,
// assembly Microsoft.WindowsAzure.StorageClient): client, container, directory and blob with the
// members their callers use, each wrapping the WindowsAzure.Storage 9.3.3 type it hands on to.
// Listings are hierarchical ("/" delimits directories), as in 1.x.
extern alias azure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure;
using RBlob = azure::Microsoft.WindowsAzure.Storage.Blob;

namespace Microsoft.WindowsAzure.StorageClient
{
    public interface IListBlobItem
    {
        Uri Uri { get; }
    }

    public class ResultSegment<TElement>
    {
        internal ResultSegment(IEnumerable<TElement> results)
        {
            Results = results;
        }

        public IEnumerable<TElement> Results { get; private set; }
    }

    [Flags]
    public enum SharedAccessPermissions
    {
        Read = 1
    }

    public class SharedAccessPolicy
    {
        public SharedAccessPermissions Permissions { get; set; }
        public DateTime? SharedAccessStartTime { get; set; }
        public DateTime? SharedAccessExpiryTime { get; set; }
    }

    public class CloudBlobClient
    {
        readonly RBlob.CloudBlobClient real;

        internal CloudBlobClient(Uri baseUri, StorageCredentialsAccountAndKey credentials)
        {
            real = new RBlob.CloudBlobClient(baseUri, credentials.Real());
            Credentials = credentials;
        }

        public StorageCredentialsAccountAndKey Credentials { get; private set; }

        public CloudBlobContainer GetContainerReference(string containerAddress)
        {
            return new CloudBlobContainer(real.GetContainerReference(containerAddress), this);
        }

        public IEnumerable<CloudBlobContainer> ListContainers()
        {
            return real.ListContainers().Select(c => new CloudBlobContainer(c, this));
        }

        /// <summary>The items one level under the prefix, which starts with the container's name.</summary>
        public IEnumerable<IListBlobItem> ListBlobsWithPrefix(string prefix)
        {
            return Wrap(real.ListBlobs(prefix), this);
        }

        internal static IEnumerable<IListBlobItem> Wrap(IEnumerable<RBlob.IListBlobItem> items, CloudBlobClient client)
        {
            foreach (RBlob.IListBlobItem item in items)
            {
                RBlob.CloudBlobDirectory dir = item as RBlob.CloudBlobDirectory;
                if (dir != null)
                    yield return new CloudBlobDirectory(dir, client);
                else if (item is RBlob.CloudBlockBlob)
                    yield return new CloudBlockBlob((RBlob.CloudBlob)item);
                else
                    yield return new CloudBlob((RBlob.CloudBlob)item);
            }
        }
    }

    public class CloudBlobContainer
    {
        readonly RBlob.CloudBlobContainer real;

        internal CloudBlobContainer(RBlob.CloudBlobContainer real, CloudBlobClient client)
        {
            this.real = real;
            ServiceClient = client;
        }

        public CloudBlobClient ServiceClient { get; private set; }

        public string Name
        {
            get { return real.Name; }
        }

        public Uri Uri
        {
            get { return real.Uri; }
        }

        public void Create()
        {
            real.Create();
        }

        public CloudBlob GetBlobReference(string blobAddressUri)
        {
            return new CloudBlob(real.GetBlobReference(blobAddressUri));
        }

        public CloudBlobDirectory GetDirectoryReference(string relativeAddress)
        {
            return new CloudBlobDirectory(real.GetDirectoryReference(relativeAddress), ServiceClient);
        }

        public IEnumerable<IListBlobItem> ListBlobs()
        {
            return CloudBlobClient.Wrap(real.ListBlobs(), ServiceClient);
        }
    }

    public class CloudBlobDirectory : IListBlobItem
    {
        readonly RBlob.CloudBlobDirectory real;
        readonly CloudBlobClient client;

        internal CloudBlobDirectory(RBlob.CloudBlobDirectory real, CloudBlobClient client)
        {
            this.real = real;
            this.client = client;
        }

        public Uri Uri
        {
            get { return real.Uri; }
        }

        public IEnumerable<IListBlobItem> ListBlobs()
        {
            return CloudBlobClient.Wrap(real.ListBlobs(), client);
        }

        /// <summary>The first maxResults items one level under the directory; 1.x's continuation token
        /// and request options are taken and not used.</summary>
        public ResultSegment<IListBlobItem> ListBlobsSegmented(int maxResults, object continuationToken, object options)
        {
            RBlob.BlobResultSegment segment = real.ListBlobsSegmented(false, RBlob.BlobListingDetails.None, maxResults, null, null, null);
            return new ResultSegment<IListBlobItem>(CloudBlobClient.Wrap(segment.Results, client).ToList());
        }

        public CloudBlockBlob GetBlockBlobReference(string itemName)
        {
            return new CloudBlockBlob(real.GetBlockBlobReference(itemName));
        }
    }

    public class BlobAttributes
    {
        internal BlobAttributes(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class BlobProperties
    {
        readonly RBlob.BlobProperties real;

        internal BlobProperties(RBlob.BlobProperties real)
        {
            this.real = real;
        }

        public long Length
        {
            get { return real.Length; }
        }

        public string ETag
        {
            get { return real.ETag; }
        }

        public DateTime LastModifiedUtc
        {
            get { return real.LastModified.HasValue ? real.LastModified.Value.UtcDateTime : DateTime.MinValue; }
        }
    }

    public class CloudBlob : IListBlobItem
    {
        internal readonly RBlob.CloudBlob real;

        internal CloudBlob(RBlob.CloudBlob real)
        {
            this.real = real;
        }

        public string Name
        {
            get { return real.Name; }
        }

        public Uri Uri
        {
            get { return real.Uri; }
        }

        public BlobAttributes Attributes
        {
            get { return new BlobAttributes(real.Uri); }
        }

        public BlobProperties Properties
        {
            get { return new BlobProperties(real.Properties); }
        }

        public void FetchAttributes()
        {
            real.FetchAttributes();
        }

        public bool DeleteIfExists()
        {
            return real.DeleteIfExists();
        }

        /// <summary>Copies the source blob of the same account here and returns once the copy is done.</summary>
        public void CopyFromBlob(CloudBlob source)
        {
            real.StartCopy(source.Uri);
            real.FetchAttributes();
            while (real.CopyState != null && real.CopyState.Status == RBlob.CopyStatus.Pending)
            {
                Thread.Sleep(200);
                real.FetchAttributes();
            }
            if (real.CopyState != null && real.CopyState.Status != RBlob.CopyStatus.Success)
                throw new IOException("copy " + real.CopyState.Status + ": " + real.CopyState.StatusDescription);
        }

        /// <summary>Writes the text, UTF-8, as a block blob.</summary>
        public void UploadText(string content)
        {
            real.Container.GetBlockBlobReference(real.Name).UploadText(content);
        }

        /// <summary>Writes the stream's content as a block blob.</summary>
        public void UploadFromStream(Stream source)
        {
            real.Container.GetBlockBlobReference(real.Name).UploadFromStream(source);
        }

        /// <summary>The query string ("?sv=…") that grants the policy on this blob.</summary>
        public string GetSharedAccessSignature(SharedAccessPolicy policy)
        {
            RBlob.SharedAccessBlobPolicy p = new RBlob.SharedAccessBlobPolicy();
            if ((policy.Permissions & SharedAccessPermissions.Read) != 0)
                p.Permissions |= RBlob.SharedAccessBlobPermissions.Read;
            if (policy.SharedAccessStartTime.HasValue)
                p.SharedAccessStartTime = DateTime.SpecifyKind(policy.SharedAccessStartTime.Value, DateTimeKind.Utc);
            if (policy.SharedAccessExpiryTime.HasValue)
                p.SharedAccessExpiryTime = DateTime.SpecifyKind(policy.SharedAccessExpiryTime.Value, DateTimeKind.Utc);
            return real.GetSharedAccessSignature(p);
        }
    }

    public class CloudBlockBlob : CloudBlob
    {
        internal CloudBlockBlob(RBlob.CloudBlob real)
            : base(real)
        {
        }
    }
}
