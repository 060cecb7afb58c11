using System.IO;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The picture of the school: a field that lets the user choose a local picture file
/// and shows it before it is saved.
/// </summary>
public sealed class LogoField : FormField
{
    private ImageSource? _preview;
    private string? _path;

    public LogoField(string key, string label, ImageSource? current)
        : base(key, label)
    {
        _preview = current;
        Choose = new RelayCommand(PickFile);
    }

    /// <summary>What is on the form now, shown while a change waits for saving.</summary>
    public ImageSource? Preview
    {
        get => _preview;
        private set { if (Set(ref _preview, value)) { Raise(nameof(HasPreview)); Raise(nameof(NoPreview)); } }
    }

    public bool HasPreview => _preview is not null;
    public bool NoPreview => _preview is null;

    /// <summary>The local file to send when the form is saved, or null to keep what is there.</summary>
    public string? Path
    {
        get => _path;
        private set { if (Set(ref _path, value)) Raise(nameof(Status)); }
    }

    /// <summary>The line under the picture, in words.</summary>
    public string Status
    {
        get
        {
            // A chosen file outranks the current picture in the wording, since that file replaces
            // it on save.
            if (_path is not null) return "New logo: " + System.IO.Path.GetFileName(_path) + ". It is used when you save.";
            return HasPreview ? "This is the logo on your reports." : "No logo yet.";
        }
    }

    public RelayCommand Choose { get; }

    private void PickFile()
    {
        var file = FileSaver.Pick("Pictures (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg", "Choose the school's logo or emblem");
        // A cancelled pick changes nothing: the preview and the pending path stay as they were.
        if (file is null) return;
        try
        {
            var picture = SchoolBrand.FromBytes(File.ReadAllBytes(file));
            // A file that does not read as a picture clears the pending path, so a save keeps the
            // logo already there.
            if (picture is null) { Path = null; return; }
            // The preview is set before the path, so Status describes the new file only once it
            // has a picture to show.
            Preview = picture;
            Path = file;
        }
        catch (IOException) { Path = null; }
    }

    /// <summary>
    /// Never empty and no JSON value: the picture travels as a file part on save, not among the
    /// form values.
    /// </summary>
    public override bool IsEmpty => false;   // its file is sent as a part of its own
    public override object? JsonValue => null;
}
