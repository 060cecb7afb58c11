using Microsoft.Extensions.Options;
using RalleTo.Application.Common;

namespace ZalraNex.FileStorage;

/// <summary>
/// Keeps files in a folder on this machine, under their keys, for hosts that run without cloud
/// storage. Keys act as relative paths, so reusing a key overwrites the file.
/// </summary>
public class LocalFileStorageService : IFileStorageService
{
    private readonly LocalFileStorageSettings _settings;

    public LocalFileStorageService(IOptions<LocalFileStorageSettings> options)
    {
        _settings = options.Value;
    }

    private string Root => Path.GetFullPath(_settings.RootPath);

    public async Task<string> UploadAsync(Stream content, string key, string contentType, CancellationToken cancellationToken = default)
    {
        var path = PathFor(key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using (var file = File.Create(path))
        {
            await content.CopyToAsync(file, cancellationToken);
        }

        return GetPublicUrl(key);
    }

    /// <summary>
    /// Local files are served as they are, so the link does not expire and the download name is
    /// the key's own.
    /// </summary>
    public string GetPresignedDownloadUrl(string key, TimeSpan expiry, string? fileName = null) => GetPublicUrl(key);

    public string GetPublicUrl(string key) =>
        $"{_settings.PublicBaseUrl.TrimEnd('/')}/{string.Join('/', key.Split('/').Select(Uri.EscapeDataString))}";

    public async Task<byte[]> DownloadAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathFor(key);
        return File.Exists(path)
            ? await File.ReadAllBytesAsync(path, cancellationToken)
            : throw new FileNotFoundException("The stored file was not found.", key);
    }

    public Task DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        File.Delete(PathFor(key));
        return Task.CompletedTask;
    }

    /// <summary>
    /// An empty prefix matches every stored file.
    /// </summary>
    public Task<int> DeleteByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
    {
        var deleted = 0;
        if (Directory.Exists(Root))
        {
            foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
            {
                if (Path.GetRelativePath(Root, file).Replace(Path.DirectorySeparatorChar, '/').StartsWith(prefix, StringComparison.Ordinal))
                {
                    File.Delete(file);
                    deleted++;
                }
            }
        }

        return Task.FromResult(deleted);
    }

    /// <summary>A key that would reach outside the storage folder is refused.</summary>
    private string PathFor(string key)
    {
        var root = Root + Path.DirectorySeparatorChar;
        var path = Path.GetFullPath(Path.Combine(root, key.Replace('/', Path.DirectorySeparatorChar)));
        return path.StartsWith(root, StringComparison.Ordinal)
            ? path
            : throw new ArgumentException("The file key is not valid.", nameof(key));
    }
}
