// Stands in for the AWS SDK for .NET v1 client API (namespace Amazon.S3) and for its two renamed,
// project-patched forks Google.S3 and S3Clone.S3: the members their callers use (013, 002, 014 and the
// portal storage wizards), each handing on to AWSSDK.S3 3.7. One source, compiled once per namespace.
extern alias aws;
using System;
using System.Collections.Generic;
using System.Configuration;
using RS3 = aws::Amazon.S3;
using RModel = aws::Amazon.S3.Model;
using RRuntime = aws::Amazon.Runtime;

#if GOOGLE
namespace Google.S3
#elif S3CLONE
namespace S3Clone.S3
#else
namespace Amazon.S3
#endif
{
    using Model;

    /// <summary>v1 client settings: a service host (no scheme) and the protocol to reach it.</summary>
    public class AmazonS3Config
    {
#if GOOGLE
        const string ServiceUrlSetting = "GoogleS3ServiceURL";
        const string DefaultServiceUrl = "https://storage.googleapis.com";
#elif S3CLONE
        const string ServiceUrlSetting = "S3CloneServiceURL";
        const string DefaultServiceUrl = null;
#else
        const string ServiceUrlSetting = "AmazonS3ServiceURL";
        const string DefaultServiceUrl = null;
#endif
        string serviceUrl;
        Protocol protocol = Protocol.HTTPS;

        public AmazonS3Config WithServiceURL(string serviceURL)
        {
            serviceUrl = serviceURL;
            return this;
        }

        public AmazonS3Config WithCommunicationProtocol(Protocol communicationProtocol)
        {
            protocol = communicationProtocol;
            return this;
        }

        /// <summary>
        /// The AWSSDK.S3 3.7 settings: the given host, else the appSetting of this fork (a full URL),
        /// else the fork's own service. Checksums only when required and path-style addressing, which
        /// S3-compatible servers need.
        /// </summary>
        internal RS3.AmazonS3Config ToReal()
        {
            RS3.AmazonS3Config real = new RS3.AmazonS3Config();
            real.RequestChecksumCalculation = RRuntime.RequestChecksumCalculation.WHEN_REQUIRED;
            real.ResponseChecksumValidation = RRuntime.ResponseChecksumValidation.WHEN_REQUIRED;
            string url = serviceUrl == null
                ? ConfigurationManager.AppSettings[ServiceUrlSetting] ?? DefaultServiceUrl
                : (protocol == Protocol.HTTP ? "http://" : "https://") + serviceUrl;
            if (url == null)
            {
                real.RegionEndpoint = aws::Amazon.RegionEndpoint.USEast1;
                return real;
            }
            real.ServiceURL = url;
            real.AuthenticationRegion = "us-east-1";
            real.ForcePathStyle = true;
            return real;
        }
    }

    public class AmazonS3Exception : Exception
    {
        public AmazonS3Exception(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AmazonS3Client : IDisposable
    {
#if GOOGLE
        static readonly string UploadNextStep = user.NEXT_STEP.sendbackwithheader.ToString("f");
#elif S3CLONE
        static readonly string UploadNextStep = user.NEXT_STEP.PUT_TO_URL.ToString("f");
#else
        static readonly string UploadNextStep = user.NEXT_STEP.direct.ToString("f");
#endif
        readonly RS3.AmazonS3Client real;
        readonly Protocol protocol;

        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey)
            : this(awsAccessKeyId, awsSecretAccessKey, new AmazonS3Config())
        {
        }

        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, AmazonS3Config config)
        {
            RS3.AmazonS3Config realConfig = config.ToReal();
            protocol = realConfig.ServiceURL != null && realConfig.ServiceURL.StartsWith("http:", StringComparison.OrdinalIgnoreCase)
                ? Protocol.HTTP : Protocol.HTTPS;
            real = new RS3.AmazonS3Client(awsAccessKeyId, awsSecretAccessKey, realConfig);
        }

        public ListBucketsResponse ListBuckets()
        {
            return Call(() => new ListBucketsResponse(real.ListBuckets()));
        }

        public PutBucketResponse PutBucket(PutBucketRequest request)
        {
            return Call(() => { real.PutBucket(request.Real); return new PutBucketResponse(); });
        }

        public ListObjectsResponse ListObjects(ListObjectsRequest request)
        {
            return Call(() => new ListObjectsResponse(real.ListObjects(request.Real)));
        }

        public PutObjectResponse PutObject(PutObjectRequest request)
        {
            return Call(() => { real.PutObject(request.Real); return new PutObjectResponse(); });
        }

        public DeleteObjectResponse DeleteObject(DeleteObjectRequest request)
        {
            return Call(() => { real.DeleteObject(request.Real); return new DeleteObjectResponse(); });
        }

        public CopyObjectResponse CopyObject(CopyObjectRequest request)
        {
            return Call(() => new CopyObjectResponse(real.CopyObject(request.Real)));
        }

        public GetObjectMetadataResponse GetObjectMetadata(GetObjectMetadataRequest request)
        {
            return Call(() => new GetObjectMetadataResponse(real.GetObjectMetadata(request.Real)));
        }

        public string GetPreSignedURL(GetPreSignedUrlRequest request)
        {
            return Call(() => real.GetPreSignedURL(request.Real));
        }

        /// <summary>The fork's download session: a signed GET URL, valid 30 minutes, for the client to fetch.</summary>
        public user.DownloadResult GetObjectCreateSession(GetObjectRequest request)
        {
            user.DownloadResult result = new user.DownloadResult();
            result.Url = GetPreSignedURL(new GetPreSignedUrlRequest().WithBucketName(request.Real.BucketName)
                .WithKey(request.Real.Key).WithExpires(DateTime.UtcNow.AddMinutes(30))
                .WithProtocol(protocol).WithVerb(HttpVerb.GET));
            result.Meta = new List<user.NamedValue>();
            result.Success = true;
            return result;
        }

        /// <summary>
        /// The fork's upload session: a signed PUT URL, valid 4.5 hours, that the client sends the
        /// file to with the headers in Meta (the content type the URL was signed for).
        /// </summary>
        public user.UploadResult PutObjectCreateSession(PutObjectRequest request)
        {
            GetPreSignedUrlRequest presign = new GetPreSignedUrlRequest().WithBucketName(request.Real.BucketName)
                .WithKey(request.Real.Key).WithExpires(DateTime.UtcNow.AddHours(4.5))
                .WithProtocol(protocol).WithVerb(HttpVerb.PUT);
            presign.Real.ContentType = request.Real.ContentType;

            user.UploadResult result = new user.UploadResult();
            result.Url = GetPreSignedURL(presign);
            result.Method = "PUT";
            result.Meta = new List<user.NamedValue>();
            if (!string.IsNullOrEmpty(presign.Real.ContentType))
            {
                user.NamedValue contentType = new user.NamedValue();
                contentType.Name = "Content-Type";
                contentType.Value = presign.Real.ContentType;
                result.Meta.Add(contentType);
            }
            result.Status = "continue";
            result.NextStep = UploadNextStep;
            result.Success = true;
            return result;
        }

        public void Dispose()
        {
            real.Dispose();
        }

        static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (RS3.AmazonS3Exception e)
            {
                throw new AmazonS3Exception(e.Message, e);
            }
        }
    }
}
