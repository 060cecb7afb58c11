/*
 * A stored file's required key with an optional file name and expiry time.
 */
namespace RalleTo.Domain.Entities;

public class StoredFile : BaseEntity
{
    public required string Key { get; set; }
    public string? FileName { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
}
