namespace RalleTo.Application.Files;

/// <summary>
/// A link to a file's bytes, produced by <see cref="IFileProxyService.ResolveAsync"/>.
/// </summary>
/// <param name="Url">The link itself - either a direct bucket URL or a presigned URL.</param>
/// <param name="IsPermanent">
/// <c>true</c> for open-read bucket URLs (permanent file kind), which any client can cache for longer;
/// <c>false</c> for presigned URLs, which stop working after <paramref name="ExpiresAt"/>.
/// </param>
/// <param name="ExpiresAt">
/// When a presigned URL stops working - null for permanent URLs.
/// </param>
public sealed record ResolvedFile(string Url, bool IsPermanent, DateTimeOffset? ExpiresAt);
