using Microsoft.AspNetCore.StaticFiles;
using RalleTo.Application.Common;
using ZenbeZo.Core.Files;

namespace ZenbeZo.Host;

/// <summary>
/// Keeps uploaded files in the "files" folder beside the database, sealed under the file key, and
/// serves them back through <c>/lite/files/{key}</c>.
/// </summary>
internal sealed class LocalFileStorage(LiteAppState state) : IFileStorageService
{
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    private string Folder => Path.Combine(state.Paths.Root, "files");

    /// <summary>
    /// Extensions with no known type are served as application/octet-stream.
    /// </summary>
    public static string ContentTypeFor(string key) =>
        ContentTypes.TryGetContentType(key, out var type) ? type : "application/octet-stream";

    public async Task<string> UploadAsync(Stream content, string key, string contentType, CancellationToken cancellationToken = default)
    {
        using var buffer = new MemoryStream();
        await content.CopyToAsync(buffer, cancellationToken);
        var path = PathFor(key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // GetBuffer returns the whole backing array, which can be longer than the data, so the
        // span is cut to Length.
        await File.WriteAllBytesAsync(path, FileCipher.Seal(state.FileKey(), buffer.GetBuffer().AsSpan(0, (int)buffer.Length)), cancellationToken);
        return GetPublicUrl(key);
    }

    /// <summary>
    /// Expiry and file name are ignored; the link never expires.
    /// </summary>
    public string GetPresignedDownloadUrl(string key, TimeSpan expiry, string? fileName = null) => GetPublicUrl(key);

    /// <summary>
    /// Each segment is escaped on its own so slashes stay path separators: "a b/c.pdf" gives
    /// "/lite/files/a%20b/c.pdf".
    /// </summary>
    public string GetPublicUrl(string key) => "/lite/files/" + string.Join('/', key.Split('/').Select(Uri.EscapeDataString));

    public async Task<byte[]> DownloadAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathFor(key);
        return File.Exists(path)
            ? FileCipher.Open(state.FileKey(), await File.ReadAllBytesAsync(path, cancellationToken))
            : throw new FileNotFoundException("That file was not found.", key);
    }

    public Task DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        File.Delete(PathFor(key));
        return Task.CompletedTask;
    }

    public Task<int> DeleteByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
    {
        var deleted = 0;
        if (Directory.Exists(Folder))
        {
            foreach (var file in Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories))
            {
                // Separators are turned into forward slashes so a prefix written in key form
                // matches on Windows too; an empty prefix matches every file.
                if (Path.GetRelativePath(Folder, file).Replace('\\', '/').StartsWith(prefix, StringComparison.Ordinal))
                {
                    File.Delete(file);
                    deleted++;
                }
            }
        }

        return Task.FromResult(deleted);
    }

    /// <summary>A key that would reach outside the files folder is refused.</summary>
    private string PathFor(string key)
    {
        // The trailing separator stops a sibling folder such as "files2" from passing the
        // StartsWith check; a key like "../x" resolves outside and is refused.
        var root = Path.GetFullPath(Folder) + Path.DirectorySeparatorChar;
        var path = Path.GetFullPath(Path.Combine(root, key.Replace('/', Path.DirectorySeparatorChar)));
        return path.StartsWith(root, StringComparison.Ordinal)
            ? path
            : throw new ArgumentException("That file key is not valid.", nameof(key));
    }
}
