/*
 * Contract for an organization's settings; each write returns the updated settings record, so the
 * caller gets the new state from the same call.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>The organization's own settings, slug, logo and banner.</summary>
public interface IAssessSettingsService
{
    Task<AssessOrgSettingsDto> GetAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    Task<Result<AssessOrgSettingsDto>> UpdateAsync(Guid organizationId,
        UpdateAssessOrgSettingsRequest request, CancellationToken cancellationToken = default);

    Task<Result<AssessOrgSettingsDto>> ChangeSlugAsync(Guid organizationId, string slug,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads pass the stream with its file name, content type and length as separate arguments;
    /// logo and banner have matching set and remove members.
    /// </summary>
    Task<Result<AssessOrgSettingsDto>> SetLogoAsync(Guid organizationId, Stream content,
        string fileName, string contentType, long length,
        CancellationToken cancellationToken = default);

    Task<Result<AssessOrgSettingsDto>> RemoveLogoAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    Task<Result<AssessOrgSettingsDto>> SetBannerAsync(Guid organizationId, Stream content,
        string fileName, string contentType, long length,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removing returns the settings record, the same as setting, rather than a bare Result.
    /// </summary>
    Task<Result<AssessOrgSettingsDto>> RemoveBannerAsync(Guid organizationId,
        CancellationToken cancellationToken = default);
}
