/*
 * Serves the organisation's assess workspace settings over HTTP: reading them, saving general
 * settings, changing the slug, and uploading or removing a logo and a login banner. Each action
 * scopes its service call to the organisation id read from the caller's claims by the base class.
 * The write actions return their result through the shared Respond helper, giving 200 with the
 * settings or 400 with an errors list. Get carries AllowWhenLocked, the escape the base class
 * describes for its gates, while the writes also need the manage permission.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// <summary>The organisation's RenvovexAssess workspace — their URL, their brand and the theme a
/// candidate's test runs in.</summary>
[Route("assess/organisation")]
[HasPermission("assess.view")]
public class AssessSettingsController(IAssessSettingsService settings) : AssessScopedControllerBase
{
    /// <summary>The workspace.</summary>
    [HttpGet]
    [AllowWhenLocked]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var data = await settings.GetAsync(CurrentOrganizationId, cancellationToken);
        // A null from the service becomes a bare 404, with no errors body, unlike the other
        // actions.
        return data is null ? NotFound() : Ok(data);
    }

    /// <summary>Save the workspace settings.</summary>
    [HttpPut]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> Update(
        UpdateAssessOrgSettingsRequest request, CancellationToken cancellationToken)
    {
        var result = await settings.UpdateAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    /// <summary>Change the URL.</summary>
    [HttpPut("slug")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> ChangeSlug(
        ChangeAssessSlugRequest request, CancellationToken cancellationToken)
    {
        // Only the slug is passed on; any other fields on the request are ignored here.
        var result = await settings.ChangeSlugAsync(CurrentOrganizationId, request.Slug, cancellationToken);
        return Respond(result);
    }

    /// <summary>Upload the organisation's logo — up to 3 MB.</summary>
    [HttpPost("logo")]
    [HasPermission("assess.manage")]
    [RequestSizeLimit(3 * 1024 * 1024)]
    public async Task<IActionResult> SetLogo(IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is refused before any stream is opened or the service is
        // called.
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose an image." } });
        }

        // await using disposes the upload stream once SetLogoAsync returns, so the service has to
        // finish reading it within that call.
        await using var stream = file.OpenReadStream();
        var result = await settings.SetLogoAsync(
            CurrentOrganizationId, stream, file.FileName, file.ContentType, file.Length, cancellationToken);
        return Respond(result);
    }

    /// <summary>Remove the logo.</summary>
    [HttpDelete("logo")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> RemoveLogo(CancellationToken cancellationToken)
    {
        var result = await settings.RemoveLogoAsync(CurrentOrganizationId, cancellationToken);
        return Respond(result);
    }

    /// <summary>Upload the login banner — up to 5 MB.</summary>
    [HttpPost("banner")]
    [HasPermission("assess.manage")]
    [RequestSizeLimit(5 * 1024 * 1024)]
    public async Task<IActionResult> SetBanner(IFormFile file, CancellationToken cancellationToken)
    {
        // Same guard as the logo; the attribute caps the whole request body at 5 * 1024 * 1024 =
        // 5,242,880 bytes, including multipart overhead, against 3,145,728 for the logo.
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose an image." } });
        }

        await using var stream = file.OpenReadStream();
        var result = await settings.SetBannerAsync(
            CurrentOrganizationId, stream, file.FileName, file.ContentType, file.Length, cancellationToken);
        return Respond(result);
    }

    /// <summary>Remove the login banner.</summary>
    [HttpDelete("banner")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> RemoveBanner(CancellationToken cancellationToken)
    {
        var result = await settings.RemoveBannerAsync(CurrentOrganizationId, cancellationToken);
        return Respond(result);
    }

    /// <summary>
    /// Used by every write action, so a failed save, slug change or image call always maps to 400
    /// rather than 404.
    /// </summary>
    private IActionResult Respond(Result<AssessOrgSettingsDto> result) => result.Succeeded
        ? Ok(result.Data)
        : BadRequest(new { errors = result.Errors });
}
