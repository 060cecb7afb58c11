/*
 * DesktopSettings loads the per-user settings JSON once, on first access to Current, and Save
 * writes the whole object back. Read and write failures of the listed kinds are swallowed: a bad
 * or missing file gives defaults, and a failed save leaves the old file in place.
 */
using System.IO;
using System.Text.Json;

namespace ZenbeZo.Desktop.Infrastructure;

public sealed class DesktopSettings
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZenbeZo", "desktop-settings.json");

    public static DesktopSettings Current { get; } = Load();

    public bool SidebarCollapsed { get; set; }

    public string Theme { get; set; } = "System";
    public int AutoLockMinutes { get; set; } = 5;

    private static DesktopSettings Load()
    {
        try
        {
            // Keys missing from the JSON keep their initializer values (Theme "System", five
            // minutes). A file holding the JSON null literal also falls back to defaults.
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<DesktopSettings>(File.ReadAllText(FilePath)) ?? new DesktopSettings();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { }
        return new DesktopSettings();
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // The whole file is overwritten with every property on each save.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
