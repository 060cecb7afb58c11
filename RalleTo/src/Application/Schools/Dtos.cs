/*
 * Immutable records that carry a school's notification, report-card, colour and branding settings.
 * Each settings group has a read record and an update request with the same properties; branding
 * has only a read record. All properties are init-only, so values are fixed once an instance is
 * built.
 */
using System.ComponentModel.DataAnnotations;

namespace RalleTo.Application.Schools;

public record NotificationSettingsDto
{
    public string? NotificationEmail { get; init; }
    public string? NotificationPhone { get; init; }
    public bool AttendanceAbsentPushEnabled { get; init; }
    public bool AttendanceAbsentSmsEnabled { get; init; }
    public bool ClassReminderPushEnabled { get; init; }
    public bool ClassReminderSmsEnabled { get; init; }
    /// <summary>
    /// Nullable, so a missing threshold stays distinct from a threshold of zero.
    /// </summary>
    public int? SmsLowBalanceAlertThreshold { get; init; }
}

/// <summary>
/// Mirrors NotificationSettingsDto field for field, so a property added to one needs adding to the
/// other to round-trip.
/// </summary>
public record UpdateNotificationSettingsRequest
{
    public string? NotificationEmail { get; init; }
    public string? NotificationPhone { get; init; }
    public bool AttendanceAbsentPushEnabled { get; init; }
    public bool AttendanceAbsentSmsEnabled { get; init; }
    public bool ClassReminderPushEnabled { get; init; }
    public bool ClassReminderSmsEnabled { get; init; }
    public int? SmsLowBalanceAlertThreshold { get; init; }
}

public record ReportCardSettingsDto
{
    public bool ShowPositionOnReportCard { get; init; }
}

public record UpdateReportCardSettingsRequest
{
    public bool ShowPositionOnReportCard { get; init; }
}

public record SchoolColorsDto
{
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
}

public record UpdateSchoolColorsRequest
{
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
}

public record SchoolBrandingDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Defaults to an empty string, so Name, Slug, Email, Phone, Address and Motto are never null
    /// unless explicitly set; only LogoUrl may be null.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string Motto { get; init; } = string.Empty;
}
