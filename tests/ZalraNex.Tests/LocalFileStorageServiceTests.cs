/*
 * Tests the local folder file storage against a folder of its own under the temp path. An upload
 * writes the file beneath the root and returns the public base URL joined to the key, with the
 * space escaped as %20. The same key reads the bytes back and deletes them. A prefix delete
 * returns how many files it removed, and keys that climb out of the root are refused. xUnit builds
 * a new instance for each test, so every test starts with an empty folder, and Dispose removes it.
 */
using System.Text;
using Microsoft.Extensions.Options;
using ZalraNex.FileStorage;

namespace ZalraNex.Tests;

public sealed class LocalFileStorageServiceTests : IDisposable
{
    /// <summary>
    /// A random suffix gives each instance a folder no other test writes to, so one test's files
    /// can't make another's assertions pass.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "zalranex-files-" + Guid.NewGuid().ToString("N"));
    private readonly LocalFileStorageService _storage;

    public LocalFileStorageServiceTests()
    {
        _storage = new LocalFileStorageService(Options.Create(new LocalFileStorageSettings { RootPath = _root, PublicBaseUrl = "http://127.0.0.1:5080/storage/" }));
    }

    [Fact]
    public async Task Stores_files_in_the_folder_and_reads_them_back()
    {
        var url = await _storage.UploadAsync(new MemoryStream("report"u8.ToArray()), "schools/a b/report.pdf", "application/pdf");

        Assert.Equal("http://127.0.0.1:5080/storage/schools/a%20b/report.pdf", url);
        Assert.True(File.Exists(Path.Combine(_root, "schools", "a b", "report.pdf")));
        Assert.Equal("report", Encoding.UTF8.GetString(await _storage.DownloadAsync("schools/a b/report.pdf")));

        await _storage.DeleteAsync("schools/a b/report.pdf");
        await Assert.ThrowsAsync<FileNotFoundException>(() => _storage.DownloadAsync("schools/a b/report.pdf"));
    }

    [Fact]
    public async Task Deletes_only_the_files_under_the_prefix()
    {
        foreach (var key in new[] { "schools/1/a.png", "schools/1/b/c.png", "schools/10/d.png" })
            await _storage.UploadAsync(new MemoryStream([1]), key, "image/png");

        // "schools/10/d.png" starts with "schools/1" but not with "schools/1/", so the count of 2
        // is a.png plus the nested b/c.png, and the read after it shows the sibling survived.
        Assert.Equal(2, await _storage.DeleteByPrefixAsync("schools/1/"));
        Assert.Equal([1], await _storage.DownloadAsync("schools/10/d.png"));
    }

    [Theory]
    [InlineData("../outside.txt")]
    [InlineData("schools/../../outside.txt")]
    public async Task Refuses_keys_that_leave_the_folder(string key)
    {
        await Assert.ThrowsAsync<ArgumentException>(() => _storage.UploadAsync(new MemoryStream([1]), key, "text/plain"));
    }

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }
}
