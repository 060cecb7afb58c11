/*
 * Stores, reads and deletes objects in one S3-compatible bucket through an AWS SDK client built
 * once from CloudStorageSettings. Uploads send a short-lived presigned PUT through a shared
 * HttpClient and return a public URL built from the base URL and key. Downloads, deletes and
 * listings call the SDK client directly.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.Options;
using RalleTo.Application.Common;
using System.Net.Http.Headers;

namespace ZalraNex.Storage
{
    public class R2FileStorageService : IFileStorageService
    {
        private readonly AmazonS3Client _client;
        private readonly CloudStorageSettings _settings;
        /// <summary>
        /// Static, so every instance shares one HttpClient and its connection pool.
        /// </summary>
        private static readonly HttpClient Http = new();

        public R2FileStorageService(IOptions<CloudStorageSettings> options)
        {
            _settings = options.Value;
            // Path-style addressing puts the bucket in the URL path under ServiceURL, not in the
            // host name.
            var config = new AmazonS3Config
            {
                ServiceURL = _settings.R2Endpoint,
                ForcePathStyle = true
            };
            _client = new AmazonS3Client(new BasicAWSCredentials(_settings.R2AccessKeyId, _settings.R2SecretAccessKey), config);
        }

        /// <summary>
        /// The URL is valid for five minutes and is signed with the content type, so the PUT must
        /// carry the same Content-Type, which is set below.
        /// </summary>
        public async Task<string> UploadAsync(Stream content, string key, string contentType, CancellationToken cancellationToken = default)
        {
            // Generate presigned URL for PUT request
            var presignedUrl = _client.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = _settings.R2Bucket,
                Key = key,
                Verb = HttpVerb.PUT,
                Expires = DateTime.UtcNow.AddMinutes(5),
                ContentType = contentType
            });

            // The whole input is buffered first so the request sends a seekable stream of known
            // length. The finally block releases it whether or not the upload succeeds.
            var buffered = new MemoryStream();
            try
            {
                await content.CopyToAsync(buffered, cancellationToken);
                buffered.Position = 0;

                using var requestMessage = new HttpRequestMessage(HttpMethod.Put, presignedUrl);
                requestMessage.Content = new StreamContent(buffered);
                requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                var response = await Http.SendAsync(requestMessage, cancellationToken);
                // A non-success status throws, so the public URL is returned only after the store
                // accepted the object.
                response.EnsureSuccessStatusCode();

                return GetPublicUrl(key);
            }
            finally
            {
                if (buffered != null)
                    await buffered.DisposeAsync();
            }
        }

        /// <summary>
        /// For example, an expiry of 10 minutes gives a URL valid until ten minutes after now
        /// (UTC). A non-blank file name makes the response inline under that name.
        /// </summary>
        public string GetPresignedDownloadUrl(string key, TimeSpan expiry, string? fileName = null)
        {
            var request = new GetPreSignedUrlRequest
            {
                BucketName = _settings.R2Bucket,
                Key = key,
                Verb = HttpVerb.GET,
                Expires = DateTime.UtcNow.Add(expiry)
            };

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                request.ResponseHeaderOverrides = new ResponseHeaderOverrides
                {
                    ContentDisposition = $"inline; filename=\"{fileName}\""
                };
            }

            return _client.GetPreSignedURL(request);
        }

        /// <summary>
        /// For example, base "files/" with key "a/b.png" gives "files/a/b.png". Trimming prevents a
        /// double slash.
        /// </summary>
        public string GetPublicUrl(string key) => $"{_settings.R2Url.TrimEnd('/')}/{key}";

        /// <summary>
        /// The whole object is held in memory, so memory use grows with object size.
        /// </summary>
        public async Task<byte[]> DownloadAsync(string key, CancellationToken cancellationToken = default)
        {
            using var response = await _client.GetObjectAsync(_settings.R2Bucket, key, cancellationToken);
            using var memoryStream = new MemoryStream();
            await response.ResponseStream.CopyToAsync(memoryStream, cancellationToken);
            return memoryStream.ToArray();
        }

        public async Task DeleteAsync(string key, CancellationToken cancellationToken = default)
        {
            await _client.DeleteObjectAsync(_settings.R2Bucket, key, cancellationToken);
        }

        /// <summary>
        /// Deletes page by page: each listed page goes out as one batch delete, and the counts the
        /// store reports are summed. The result is 0 when no key matches.
        /// </summary>
        public async Task<int> DeleteByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
        {
            var deleted = 0;
            string? continuation = null;

            do
            {
                var listResponse = await _client.ListObjectsV2Async(new ListObjectsV2Request
                {
                    BucketName = _settings.R2Bucket,
                    Prefix = prefix,
                    ContinuationToken = continuation
                }, cancellationToken);

                if (listResponse.S3Objects is { Count: > 0 })
                {
                    var response = await _client.DeleteObjectsAsync(new DeleteObjectsRequest
                    {
                        BucketName = _settings.R2Bucket,
                        Objects = listResponse.S3Objects.Select(o => new KeyVersion { Key = o.Key }).ToList()
                    }, cancellationToken);

                    deleted += response.DeletedObjects.Count;
                }

                // A false or null IsTruncated ends the loop after this page.
                continuation = listResponse.IsTruncated == true ? listResponse.NextContinuationToken : null;
            } while (continuation != null);

            return deleted;
        }
    }
}
