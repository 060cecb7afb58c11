using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Files;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Serves short-lived redirects for Assess identity/plan documents: an authenticated viewer
/// with the <c>assess.view</c> grant exchanges a stored file token for a fresh presigned URL,
/// re-checked per request.
/// </summary>
[Route("assess/attachments")]
[HasPermission("assess.view")]
public class AssessAttachmentsController : AssessScopedControllerBase
{
    private static readonly TimeSpan LinkLifetime = TimeSpan.FromMinutes(5);

    private readonly IFileProxyService _files;

    public AssessAttachmentsController(IFileProxyService files)
    {
        _files = files;
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        // The organisation comes from the signed-in scope, so an id belonging to another
        // organisation resolves to null and yields 404.
        var url = await _files.ResolveAssessUploadAsync(id, CurrentOrganizationId, LinkLifetime, cancellationToken);
        if (url == null)
        {
            return NotFound();
        }

        // The presigned URL expires after five minutes, so the redirect must not be cached and
        // replayed.
        Response.Headers.CacheControl = "no-store";
        return Redirect(url);
    }
}
