using System.Text.Json;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Core.Licensing;

/// <summary>
/// What this app knows about the licence it's holding, kept in its own file rather than AppState
/// so a licence blip can never cost someone their settings or setup state.
/// </summary>
public sealed class LicenceStore(LiteStorePaths paths, IMachineKeyProtector machine)
{
 private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

 private readonly object _gate = new();

 /// <summary>
 /// Gives a fresh install its ID on the first read, so the ID exists before anyone has signed
 /// in and before there's a key to bind to — a licence can be issued against an ID that already exists.
 /// </summary>
 public LicenceFile Load()
 {
  // Read, create and write happen under one lock, so two callers cannot each create a different
  // ID.
  lock (_gate)
  {
   var file = TryRead();

   if (file is not null && file.InstallationId != Guid.Empty)
   {
    return file;
   }

   // A missing or unreadable file is replaced with a fresh one, so any previous licence data is
   // lost.
   file ??= new LicenceFile();
   file.InstallationId = Guid.NewGuid();
   Write(file);

   return file;
  }
 }

 /// <summary>Applies <paramref name="change"/> to the stored file and writes it back.</summary>
 public void Save(Action<LicenceFile> change)
 {
  lock (_gate)
  {
   // Read-modify-write under the lock; the change always sees the latest file, not a copy loaded
   // earlier.
   var file = TryRead() ?? new LicenceFile();

   if (file.InstallationId == Guid.Empty)
   {
    file.InstallationId = Guid.NewGuid();
   }

   change(file);

   Write(file);
  }
 }

 public string? ReadKey(LicenceFile file)
 {
  if (string.IsNullOrEmpty(file.ProtectedKey))
  {
   return null;
  }

  try
  {
   // Base64 that fails to decode or a key that no longer unprotects on this machine reads as no
   // key.
   return System.Text.Encoding.UTF8.GetString(machine.Unprotect(Convert.FromBase64String(file.ProtectedKey)));
  }
  catch (Exception exception) when (exception is FormatException or System.Security.Cryptography.CryptographicException)
  {
   return null;
  }
 }

 public string ProtectKey(string key) =>
  Convert.ToBase64String(machine.Protect(System.Text.Encoding.UTF8.GetBytes(key)));

 private LicenceFile? TryRead()
 {
  try
  {
   return File.Exists(paths.LicenceFilePath)
    ? JsonSerializer.Deserialize<LicenceFile>(File.ReadAllText(paths.LicenceFilePath), Json)
    : null;
  }
  catch (Exception exception) when (exception is JsonException or IOException)
  {
   // A corrupt or unreadable file counts as absent rather than throwing.
   return null;
  }
 }

 private void Write(LicenceFile file)
 {
  Directory.CreateDirectory(paths.Root);

  var temp = paths.LicenceFilePath + ".tmp";
  // Writing to a temp file and moving it over the target means a crash leaves the old file or the
  // new one, never half of each.
  File.WriteAllText(temp, JsonSerializer.Serialize(file, Json));
  File.Move(temp, paths.LicenceFilePath, overwrite: true);
 }
}

public sealed class LicenceFile
{
 /// <summary>
 /// Assigned by <see cref="LicenceStore"/> whenever the stored file lacks one, never by
 /// deserialisation, so a missing field can't hand back an all-zero ID.
 /// </summary>
 public Guid InstallationId { get; set; }
 public string? Licence { get; set; }
 public string? ProtectedKey { get; set; }
 public bool Revoked { get; set; }
 public DateTimeOffset? LastCheckInAttemptAt { get; set; }
}
