/*
 * A download link paired with the time it expires.
 */
namespace RalleTo.Application.Common;
public record FileDownloadDto
{
    public string DownloadUrl { get; init; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; init; }
}
