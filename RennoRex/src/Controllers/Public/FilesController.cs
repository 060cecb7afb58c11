using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using RalleTo.Application.Files;

namespace RennoRex.Controllers.Public;

/// <summary>
/// Resolves a stable <c>/files/{id}</c> URL into the current storage URL.
/// Permanent files are safe to cache aggressively because the ID always
/// identifies the same underlying object; temporary files are cached privately
/// only until they expire.
/// </summary>
[ApiController]
[Route("files")]
public class FilesController : ControllerBase
{
    /// <summary>
    /// 31536000 seconds is 365 days.
    /// </summary>
    private const int PermanentMaxAgeSeconds = 31536000;

    private readonly IFileProxyService _files;

    public FilesController(IFileProxyService files)
    {
        _files = files;
    }

    [HttpGet("{id:guid}")]
    [AllowAnonymous]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var resolved = await _files.ResolveAsync(id, cancellationToken);
        if (resolved is null)
        {
            return NotFound();
        }

        // Candidate answer uploads are not exposed through the stable public /files URL.
        if (resolved.Url.Contains("/assess-uploads/", StringComparison.OrdinalIgnoreCase))
        {
            return NotFound();
        }

        Response.Headers[HeaderNames.CacheControl] = resolved.IsPermanent
            ? $"public, max-age={PermanentMaxAgeSeconds}, immutable"
            : CacheControlForExpiring(resolved.ExpiresAt);

        return Redirect(resolved.Url);
    }

    /// <summary>
    /// Private caching lasts only until the file expires. Example: 300.7 s left floors to 300,
    /// giving "private, max-age=300"; under 60 s left, or no expiry, gives "no-store".
    /// </summary>
    private static string CacheControlForExpiring(DateTimeOffset? expiresAt)
    {
        if (expiresAt is { } e)
        {
            var seconds = (int)Math.Floor((e - DateTimeOffset.UtcNow).TotalSeconds);
            if (seconds >= 60)
            {
                return $"private, max-age={seconds}";
            }
        }

        return "no-store";
    }
}
