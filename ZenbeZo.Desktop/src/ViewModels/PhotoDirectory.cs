using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The school's photographs by person: the student and staff lists say where each picture is kept,
/// and each picture is downloaded once and kept until the lists are read again.
/// </summary>
public sealed class PhotoDirectory(LiteApi api, Guid schoolId)
{
    private readonly Dictionary<string, Task<ImageSource?>> _pictures = [];
    private Task<Dictionary<Guid, string>>? _students, _staff;

    /// <summary>Forgets what was read, so the next photo asked for reads the lists again.</summary>
    public void Invalidate()
    {
        _students = _staff = null;
        _pictures.Clear();
    }

    public async Task<ImageSource?> ForAsync(PersonKind kind, Guid id)
    {
        var urls = kind switch
        {
            PersonKind.Student => _students ??= UrlsAsync("/students"),
            PersonKind.Staff => _staff ??= UrlsAsync("/staff"),
            _ => null,
        };
        if (urls is null || id == Guid.Empty) return null;
        return (await urls).TryGetValue(id, out var url) ? await FromUrlAsync(url) : null;
    }

    public Task<ImageSource?> FromUrlAsync(string url)
    {
        if (!_pictures.TryGetValue(url, out var picture))
            _pictures[url] = picture = PhotoLoader.LoadAsync(api, url);
        return picture;
    }

    private async Task<Dictionary<Guid, string>> UrlsAsync(string list)
    {
        var urls = new Dictionary<Guid, string>();
        for (var page = 1; page <= 100; page++)
        {
            var result = await api.GetAsync($"/school/{schoolId}{list}?page={page}&pageSize=200");
            if (!result.Ok) break;
            foreach (var person in J.Items(result.Data))
                if (J.Str(person, "imageUrl") is { Length: > 0 } url) urls[J.Id(person)] = url;
            if (!J.Bool(result.Data, "hasNextPage")) break;
        }
        return urls;
    }
}
