namespace ZenbeZo.Host;

/// <summary>A request to write a backup to the given path.</summary>
public sealed record BackupRequest(string? Path);

/// <summary>A backup that was written: where it is, how large it is, and when it was made.</summary>
public sealed record BackupInfo(string Path, long SizeBytes, DateTimeOffset CreatedAt);
