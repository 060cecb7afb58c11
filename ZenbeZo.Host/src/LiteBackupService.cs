/*
 * Writes and reads zip backups of the store. Create checks the destination and has LiteAppState
 * copy the open database into a unique staging folder. It zips that copy, the key file, each photo
 * under the files folder and a manifest into a ".partial" file, then moves it onto the
 * destination. Restore checks the file, requires the manifest, database and key entries, refuses a
 * newer format, and extracts into staging. Swap then locks the state, clears sessions, parks the
 * live files and moves the staged ones in, moving the parked ones back if that fails.
 */
using System.Text.Json;
using System.IO.Compression;
using System.Linq;
using RalleTo.Application.Common;
using ZenbeZo.Core.Auth;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Setup;

namespace ZenbeZo.Host;

/// <summary>
/// Puts the database, its key file and the photos kept beside it into a single zip file, and
/// takes such a file back out.
/// </summary>
internal sealed class LiteBackupService
{
    /// <summary>
    /// Supplies the store paths and the open database copy, and is locked by Swap; Swap leaves it
    /// locked whether the restore succeeds or fails.
    /// </summary>
    private LiteAppState state;

    private LiteSessionStore sessions;

    /// <summary>
    /// CheckPath requires every backup path to end in this, compared case-insensitively.
    /// </summary>
    public const string Extension = ".pexikobackup";
    /// <summary>
    /// Written into each manifest; Restore refuses a backup whose manifest format is greater than
    /// this.
    /// </summary>
    private const int Format = 1;

    // What a backup holds in place of each engine's own files.
    private const string DatabaseEntry = "zenbezo.db";
    private const string KeysEntry = "zenbezo.keys";
    private const string ManifestEntry = "manifest.json";
    private const string FilesPrefix = "files/";

    public LiteBackupService(LiteAppState state, LiteSessionStore sessions)
    {
        this.state = state;
        this.sessions = sessions;
    }

    private LiteStorePaths Paths => state.Paths;

    /// <summary>The folder beside the database that holds the photos.</summary>
    private string FilesFolder => Path.Combine(Paths.Root, "files");

    public Result<BackupInfo> Create(string destination, string schoolName, DateTimeOffset now)
    {
        var pathError = CheckPath(destination, mustExist: false);
        if (pathError is not null)
        {
            return Result<BackupInfo>.Failure(pathError);
        }

        // A fresh random folder name per call inside Root; the finally block removes it whatever
        // happens.
        var staging = Path.Combine(Paths.Root, "tmp-" + Guid.NewGuid().ToString("N"));
        // The archive is built under a separate name and only moved onto the destination once
        // complete, so an existing file there is replaced only by a finished backup.
        var partial = destination + ".partial";
        try
        {
            Directory.CreateDirectory(staging);

            // A consistent copy of the database, then the key file and the photos.
            var staged = Path.Combine(staging, DatabaseEntry);
            // When the database is locked, this throws InvalidOperationException, which the catch
            // below does not take, so it reaches the caller; the finally block still cleans up.
            state.BackupDatabaseTo(staged);

            using (var zip = ZipFile.Open(partial, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(staged, DatabaseEntry, CompressionLevel.NoCompression);
                zip.CreateEntryFromFile(Paths.KeyFilePath, KeysEntry, CompressionLevel.Optimal);

                var photos = 0;
                if (Directory.Exists(FilesFolder))
                {
                    foreach (var file in Directory.EnumerateFiles(FilesFolder, "*", SearchOption.AllDirectories))
                    {
                        // Keeps subfolders with forward slashes, e.g. files\ab\c.jpg becomes
                        // "files/ab/c.jpg", which Restore maps back under its staging folder.
                        var name = Path.GetRelativePath(FilesFolder, file).Replace('\\', '/');
                        zip.CreateEntryFromFile(file, FilesPrefix + name, CompressionLevel.NoCompression);
                        photos++;
                    }
                }

                var manifest = new
                {
                    format = Format,
                    app = "ZenbeZo",
                    appVersion = FirstRunService.AppVersion,
                    createdAt = now,
                    school = schoolName,
                    photos,
                };
                // The writer is declared after the archive inside the block, so it is disposed and
                // flushed first, before the archive is closed.
                using var writer = new StreamWriter(zip.CreateEntry(ManifestEntry, CompressionLevel.Optimal).Open());
                writer.Write(JsonSerializer.Serialize(manifest));
            }

            File.Move(partial, destination, overwrite: true);
            // The size is read after the move, so it is the size of the finished destination file.
            return Result<BackupInfo>.Success(new BackupInfo(destination, new FileInfo(destination).Length, now));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Result<BackupInfo>.Failure(
                "The backup could not be saved there. Check the place has room and choose another if it does not.");
        }
        finally
        {
            // After a successful move the partial file no longer exists and this does nothing;
            // after a failure it removes the half-written archive.
            TryDelete(partial);
            try { if (Directory.Exists(staging)) Directory.Delete(staging, recursive: true); } catch (IOException) { }
        }
    }

    public Result Restore(string source, DateTimeOffset now)
    {
        var pathError = CheckPath(source, mustExist: true);
        if (pathError is not null)
        {
            return Result.Failure(pathError);
        }

        var staging = Path.Combine(Paths.Root, "restore-" + Guid.NewGuid().ToString("N"));
        try
        {
            ZipArchive zip;
            try
            {
                // A file that is not a zip archive throws InvalidDataException here; other read
                // errors fall to the IOException catch.
                zip = ZipFile.OpenRead(source);
            }
            catch (InvalidDataException)
            {
                return Result.Failure("That file is not a ZenbeZo backup.");
            }

            using (zip)
            {
                var check = zip.GetEntry(ManifestEntry);
                // The manifest, database and key entries are required; photo entries are optional.
                if (check is null || zip.GetEntry(DatabaseEntry) is null || zip.GetEntry(KeysEntry) is null)
                {
                    return Result.Failure("That file is not a ZenbeZo backup, or it is damaged.");
                }
                using (var reader = new StreamReader(check.Open()))
                {
                    try
                    {
                        using var document = JsonDocument.Parse(reader.ReadToEnd());
                        // A manifest without "format" is accepted; format 2 against Format 1 is
                        // refused before anything is extracted.
                        if (document.RootElement.TryGetProperty("format", out var format) && format.GetInt32() > Format)
                        {
                            return Result.Failure("That backup was made by a newer ZenbeZo. Update the app first, then restore it.");
                        }
                    }
                    catch (JsonException)
                    {
                        return Result.Failure("That file is not a ZenbeZo backup, or it is damaged.");
                    }
                }

                Directory.CreateDirectory(staging);
                // Entries with an empty Name are folder entries ending in "/" and are skipped; the
                // manifest is only checked, not extracted.
                foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0 && e.FullName != ManifestEntry))
                {
                    // An entry named "../../x" resolves outside staging and fails the prefix test,
                    // so the restore stops before Swap with the live files untouched.
                    var target = Path.GetFullPath(Path.Combine(staging, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                    var stagingFull = staging + Path.DirectorySeparatorChar;
                    if (!target.StartsWith(stagingFull, StringComparison.OrdinalIgnoreCase))
                    {
                        return Result.Failure("That backup is damaged.");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    // With overwrite, a later entry of the same name replaces an earlier one.
                    entry.ExtractToFile(target, overwrite: true);
                }
            }

            // Everything is on disk and checked; now put it in, keeping the old copy.
            return Swap(staging, now);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Result.Failure("The backup could not be restored. Nothing was changed.");
        }
        finally
        {
            try { if (Directory.Exists(staging)) Directory.Delete(staging, recursive: true); } catch (IOException) { }
        }
    }

    /// <summary>Put the staged database in place, moving the old files aside first so a failure part-way through leaves something to step back from.</summary>
    private Result Swap(string staging, DateTimeOffset now)
    {
        // Nothing reads the files while the app is doing this.
        state.Lock();
        // Sessions are dropped together with the key, so no earlier login outlives the restored
        // data.
        sessions.Clear();

        // The parked copy is named by UTC time to the second, e.g. before-restore-20240101-120000,
        // inside the backup folder.
        var parked = Path.Combine(Paths.BackupFolder, "before-restore-" + now.UtcDateTime.ToString("yyyyMMdd-HHmmss"));
        Directory.CreateDirectory(parked);
        // Records each move so the catch can undo them in reverse order.
        var moved = new List<(string Source, string Park)>();
        try
        {
            // The SQLite -wal and -shm side files are parked with the database so that no old
            // journal sits beside the restored file.
            foreach (var live in new[] { Paths.DatabasePath, Paths.DatabasePath + "-wal", Paths.DatabasePath + "-shm", Paths.KeyFilePath })
            {
                if (!File.Exists(live))
                {
                    continue;
                }
                var park = Path.Combine(parked, Path.GetFileName(live));
                File.Move(live, park);
                moved.Add((live, park));
            }
            if (Directory.Exists(FilesFolder))
            {
                var park = Path.Combine(parked, "files");
                Directory.Move(FilesFolder, park);
                moved.Add((FilesFolder, park));
            }

            File.Move(Path.Combine(staging, DatabaseEntry), Paths.DatabasePath);
            File.Move(Path.Combine(staging, KeysEntry), Paths.KeyFilePath);
            var stagedFiles = Path.Combine(staging, "files");
            if (Directory.Exists(stagedFiles))
            {
                Directory.Move(stagedFiles, FilesFolder);
            }
            return Result.Success();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A parked folder replaces whatever was already moved into its place; a parked file is
            // moved back over the restored one.
            foreach (var item in Enumerable.Reverse(moved))
            {
                try
                {
                    if (Directory.Exists(item.Park))
                    {
                        if (Directory.Exists(item.Source))
                        {
                            Directory.Delete(item.Source, recursive: true);
                        }
                        Directory.Move(item.Park, item.Source);
                    }
                    else if (File.Exists(item.Park))
                    {
                        File.Move(item.Park, item.Source, overwrite: true);
                    }
                }
                catch (IOException) { }
            }
            return Result.Failure("The backup could not be restored. Your data was put back as it was.");
        }
    }

    /// <summary>
    /// Checks run in order: fully qualified path, extension, then for Restore existence only, and
    /// for Create the data-folder rule and whether the parent folder exists.
    /// </summary>
    private string? CheckPath(string path, bool mustExist)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
        {
            return "Choose where the backup file is.";
        }
        if (!path.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
        {
            return $"A backup file ends in {Extension}.";
        }
        if (mustExist)
        {
            return File.Exists(path) ? null : "That backup file was not found.";
        }
        // Inside the app's own data folder, only its backup folder may hold a backup.
        var livingIn = Path.GetFullPath(Paths.Root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var target = Path.GetFullPath(path);
        var insideBackupFolder = Path.GetFullPath(Paths.BackupFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (target.StartsWith(livingIn, StringComparison.OrdinalIgnoreCase) &&
            !target.StartsWith(insideBackupFolder, StringComparison.OrdinalIgnoreCase))
        {
            return "Save the backup somewhere outside ZenbeZo's own data folder, such as a flash drive or Documents.";
        }
        // The backup folder is created before the parent-folder check, so a destination directly
        // inside it passes even on first use.
        if (!Directory.Exists(Paths.BackupFolder) &&
            target.StartsWith(insideBackupFolder, StringComparison.OrdinalIgnoreCase))
        {
            Directory.CreateDirectory(Paths.BackupFolder);
        }
        var folder = Path.GetDirectoryName(path);
        if (folder is null || !Directory.Exists(folder))
        {
            return "That folder does not exist.";
        }
        return null;
    }

    /// <summary>
    /// Only IOException is swallowed; other failures reach the caller.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException) { }
    }
}
