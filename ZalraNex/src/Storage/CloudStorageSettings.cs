/*
 * Holds the bucket credentials, endpoint and public base URL, bound from "CloudStorageSettings";
 * each defaults to empty.
 */
namespace ZalraNex.Storage;

public class CloudStorageSettings
{
    public string R2AccessKeyId { get; set; } = string.Empty;
    public string R2SecretAccessKey { get; set; } = string.Empty;
    public string R2Bucket { get; set; } = string.Empty;
    public string R2Endpoint { get; set; } = string.Empty;
    public string R2Url { get; set; } = string.Empty;
}
