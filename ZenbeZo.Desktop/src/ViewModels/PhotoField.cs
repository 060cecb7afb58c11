/*
 * Holds a photo on a form: it shows the photo on file and lets the user pick a file, which is size
 * checked and then turned by Pictures.PreparePhoto into JPEG bytes and a preview. The bytes are
 * read from Bytes by whoever saves the form, since the field adds nothing to the JSON and never
 * counts as empty. Remove only discards a new pick, and Preview raises its dependent properties
 * when it changes.
 */
using System.IO;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>A photo on a form: shows the one on file and lets a new one be picked, which is kept as JPEG bytes.</summary>
public sealed class PhotoField : FormField
{
    public const int LargestBytes = 1048576;
    /// <summary>
    /// 30 MB, 30 × 1048576 bytes, checked on the chosen file before it is read.
    /// </summary>
    private const long LargestSource = 31457280L;

    private ImageSource? _preview;
    private byte[]? _bytes;
    private string _status;

    public PhotoField(string key, string label, ImageSource? current) : base(key, label)
    {
        // The field opens with the photo on file but no bytes, so Remove stays unavailable until a
        // new photo is picked.
        _preview = current;
        _status = current is null ? "No photo yet." : "This is the photo on file.";
        Choose = new RelayCommand(Pick, null);
        Remove = new RelayCommand(Clear, () => _bytes is not null);
    }

    public ImageSource? Preview
    {
        get => _preview;
        private set
        {
            // Set reports whether the value changed, and only then are the two dependent flags
            // raised.
            if (Set(ref _preview, value, nameof(Preview)))
            {
                Raise(nameof(HasPreview));
                Raise(nameof(NoPreview));
            }
        }
    }

    public bool HasPreview => _preview is not null;

    public bool NoPreview => _preview is null;

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value, nameof(Status));
    }

    public string ChooseText => _preview is not null ? "Change photo" : "Choose a photo";

    public RelayCommand Choose { get; }

    public RelayCommand Remove { get; }

    public byte[]? Bytes => _bytes;

    /// <summary>
    /// Never empty and no JSON value, so the form's own checks and body skip this field.
    /// </summary>
    public override bool IsEmpty => false;

    public override object? JsonValue => null;

    private void Pick()
    {
        var path = FileSaver.Pick("Pictures (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg", "Choose a photo");
        if (path is null)
        {
            return;
        }
        try
        {
            // Reading the length can fail on a locked or unreadable file, which is caught below
            // with its own message.
            if (new FileInfo(path).Length > LargestSource)
            {
                Status = "That file is too big to use. Choose a smaller picture.";
                return;
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Status = "That file could not be used as a picture. Try a PNG or JPG.";
            return;
        }
        var photo = Pictures.PreparePhoto(path);
        // A null result returns without touching the status, the bytes or the preview.
        if (photo is null)
        {
            return;
        }
        if (photo.Error.Length > 0)
        {
            Status = photo.Error;
            return;
        }
        _bytes = photo.Jpeg;
        Preview = photo.Preview;
        Status = $"New photo ready ({_bytes.Length / 1024:N0} KB). It is saved with the form.";
        Raise(nameof(ChooseText));
        // Requeries the commands so Remove becomes available now that _bytes is set.
        CommandRequery.Invalidate();
    }

    private void Clear()
    {
        _bytes = null;
        // The preview becomes empty rather than going back to the photo on file.
        Preview = null;
        Status = "No new photo.";
        Raise(nameof(ChooseText));
    }
}
