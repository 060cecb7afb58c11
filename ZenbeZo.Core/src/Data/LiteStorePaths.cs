/*
 * Works out the folder ZenbeZo keeps its files in and the fixed file names inside it. On macOS the
 * root sits under the user's Library/Application Support; every other system uses the shared
 * application-data folder.
 */
namespace ZenbeZo.Core.Data;

/// <summary>Where ZenbeZo keeps its files.</summary>
public sealed record LiteStorePaths(string Root)
{
    public string DatabasePath => Path.Combine(Root, "zenbezo.db");
    public string KeyFilePath => Path.Combine(Root, "zenbezo.keys");
    public string BackupFolder => Path.Combine(Root, "Backups");
    public string LicenceFilePath => Path.Combine(Root, "zenbezo.licence");

    public static LiteStorePaths Default() => new(OperatingSystem.IsMacOS()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "ZenbeZo")
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenbeZo"));

    /// <summary>
    /// Only the key file and the database are checked, so a missing backup folder or licence file
    /// still counts as set up.
    /// </summary>
    public bool IsSetUp => File.Exists(KeyFilePath) && File.Exists(DatabasePath);
}
