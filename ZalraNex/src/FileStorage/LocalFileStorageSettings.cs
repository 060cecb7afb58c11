namespace ZalraNex.FileStorage;

/// <summary>
/// Bound from the "LocalFileStorage" section: the folder files are kept in, and the URL prefix the
/// host serves that folder under.
/// </summary>
public class LocalFileStorageSettings
{
    public string RootPath { get; set; } = "storage";
    public string PublicBaseUrl { get; set; } = "/storage";
}
