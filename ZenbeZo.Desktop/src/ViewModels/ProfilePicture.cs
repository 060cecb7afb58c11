/*
 * Keeps the signed-in person's own picture as a 256-pixel square PNG under local application data,
 * one file per person id. Choosing checks the file size, lets Pictures.SaveSquarePng write the
 * PNG, then reloads the picture from that file; removing deletes the file. Picture's setter raises
 * HasPicture and requeries commands, so Remove follows whether a picture exists.
 */
using System.IO;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The signed-in person's own picture, kept as a square PNG on this computer only.</summary>
public sealed class ProfilePicture : ObservableObject
{
    private const int Side = 256;
    /// <summary>
    /// 20 MB, 20 × 1048576 bytes, matching the limit in the message below.
    /// </summary>
    private const long LargestFile = 20971520L;

    private readonly string _path;
    private ImageSource? _picture;

    public ProfilePicture(Guid personId)
    {
        // The "N" format writes the id as 32 hex digits without hyphens, so each person has their
        // own file name.
        _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenbeZo", "pictures", $"{personId:N}.png");
        _picture = Pictures.FromFile(_path);
        Choose = new RelayCommand(Pick, null);
        Remove = new RelayCommand(Delete, () => HasPicture);
    }

    public ImageSource? Picture
    {
        get => _picture;
        private set
        {
            if (Set(ref _picture, value, nameof(Picture)))
            {
                Raise(nameof(HasPicture));
                CommandRequery.Invalidate();
            }
        }
    }

    public bool HasPicture => _picture is not null;

    public RelayCommand Choose { get; }

    public RelayCommand Remove { get; }

    private void Pick()
    {
        var source = FileSaver.Pick("Pictures (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg", "Choose a picture");
        if (source is null)
        {
            return;
        }
        try
        {
            if (new FileInfo(source).Length > LargestFile)
            {
                NotificationCenter.Instance.Error("That picture is too big. Choose one under 20 MB.");
                return;
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            NotificationCenter.Instance.Error("That file could not be used as a picture. Try a PNG or JPG.");
            return;
        }
        // A false result shows an error and leaves the current picture as it was.
        if (!Pictures.SaveSquarePng(source, _path, Side))
        {
            NotificationCenter.Instance.Error("That file could not be used as a picture. Try a PNG or JPG.");
            return;
        }
        // Reloaded from the saved file, so what shows is what is stored.
        Picture = Pictures.FromFile(_path);
        NotificationCenter.Instance.Success("Your picture was saved on this computer.");
    }

    private void Delete()
    {
        try
        {
            // A file that is already gone still lets the picture clear below.
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            NotificationCenter.Instance.Error("The picture could not be removed.");
            return;
        }
        // Cleared only after the delete worked; on failure the picture stays shown.
        Picture = null;
        NotificationCenter.Instance.Info("Your picture was removed.");
    }
}
