using System.IO;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>Downloads a stored picture for a preview; anything that cannot be shown gives no picture.</summary>
public static class PhotoLoader
{
    public static async Task<ImageSource?> LoadAsync(LiteApi api, string url)
    {
        if (url.Length == 0)
        {
            return null;
        }
        try
        {
            // Only the downloaded bytes are used; no bytes gives no picture.
            var bytes = (await api.DownloadAsync(url)).Item1;
            return bytes is null ? null : Pictures.FromBytes(bytes);
        }
        catch (Exception e) when (e is NotSupportedException or IOException or InvalidOperationException)
        {
            return null;
        }
    }
}
