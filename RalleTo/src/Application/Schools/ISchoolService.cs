/*
 * Declares per-school reads and updates for branding, profile, fees, colors, notification settings
 * and report card settings. Reads return their DTO directly, while each update returns a Result
 * wrapping a DTO, so update callers must check the Result before using the value.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Schools;

public interface ISchoolService
{
    /// <summary>
    /// Branding can be looked up either by slug or by domain, and both lookups return the same
    /// branding DTO shape.
    /// </summary>
    Task<SchoolBrandingDto> GetBrandingBySlugAsync(string slug, CancellationToken cancellationToken = default);
    Task<SchoolBrandingDto> GetBrandingByDomainAsync(string domain, CancellationToken cancellationToken = default);
    Task<SchoolDto> GetByIdAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<SchoolDto>> UpdateProfileAsync(Guid schoolId, UpdateSchoolProfileRequest request, CancellationToken cancellationToken = default);
    Task<FeeSettingsDto> GetFeeSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<FeeSettingsDto>> UpdateFeeSettingsAsync(Guid schoolId, UpdateFeeSettingsRequest request, CancellationToken cancellationToken = default);
    Task<SchoolColorsDto> GetColorsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<SchoolColorsDto>> UpdateColorsAsync(Guid schoolId, UpdateSchoolColorsRequest request, CancellationToken cancellationToken = default);
    Task<NotificationSettingsDto> GetNotificationSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only the notification and report card setting updates take an actor string alongside the
    /// school id and request.
    /// </summary>
    Task<Result<NotificationSettingsDto>> UpdateNotificationSettingsAsync(Guid schoolId, UpdateNotificationSettingsRequest request, string actor, CancellationToken cancellationToken = default);
    Task<ReportCardSettingsDto> GetReportCardSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<ReportCardSettingsDto>> UpdateReportCardSettingsAsync(Guid schoolId, UpdateReportCardSettingsRequest request, string actor, CancellationToken cancellationToken = default);
}
