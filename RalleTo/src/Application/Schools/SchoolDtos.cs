/*
 * Carries a school's profile, plan limits and feature switches out to callers. Also holds the
 * requests that edit the profile, change fee collection and verify a newly onboarded school by
 * code. Requests with an IFormFile are bound from multipart form posts, which is how the logo
 * upload arrives.
 */
using Microsoft.AspNetCore.Http;

namespace RalleTo.Application.Schools;

public record SchoolDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string? Domain { get; init; }
    public string? LogoUrl { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string Address { get; init; } = string.Empty;
    public string? Motto { get; init; }
    public bool IsActive { get; init; }
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public bool CollectFees { get; init; }
    public bool PassCollectionFeesTaxToParent { get; init; }
    public int SchoolSMSBalance { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public string Plan { get; init; } = string.Empty;
    /// <summary>
    /// Plan limits; StudentLimits measures the student limit against the count of the school's
    /// non-archived students.
    /// </summary>
    public int MaxActiveStudents { get; init; }
    public int MaxStaff { get; init; }
    public int RecordRetentionYears { get; init; }
    public bool FeeManagementEnabled { get; init; }
    public bool ParentPortalEnabled { get; init; }
    public bool CustomDomainEnabled { get; init; }
    public bool ExpenseTrackingEnabled { get; init; }
    public bool InventoryManagementEnabled { get; init; }
    public bool AiDraftingEnabled { get; init; }
    public bool WhatsAppNotificationsEnabled { get; init; }
    public bool AssessEnabled { get; init; }
}

public record UpdateSchoolProfileRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string Address { get; init; } = string.Empty;
    public string? Motto { get; init; }
    /// <summary>
    /// An optional file, so a profile edit can be sent without a new logo.
    /// </summary>
    public IFormFile? Logo { get; init; }
}

public record FeeSettingsDto
{
    public bool CollectFees { get; init; }
    public bool PassCollectionFeesTaxToParent { get; init; }
    public bool FeeManagementEnabled { get; init; }
    /// <summary>
    /// FeeManagementEnabled and PlatformFeePercent are read-only in this view, because
    /// UpdateFeeSettingsRequest carries only the two collection switches.
    /// </summary>
    public decimal PlatformFeePercent { get; init; }
    public bool HasNotificationContact { get; init; }
}

/// <summary>
/// Only CollectFees and PassCollectionFeesTaxToParent can be changed through this request.
/// </summary>
public record UpdateFeeSettingsRequest
{
    public bool CollectFees { get; init; }
    public bool PassCollectionFeesTaxToParent { get; init; }
}

/// <summary>
/// Returned when onboarding starts; OnboardingRequestId is the value VerifySchoolCodeRequest later
/// sends back with the code.
/// </summary>
public record SchoolOnboardingResultDto
{
    public Guid OnboardingRequestId { get; init; }
    /// <summary>
    /// Defaults to an empty SchoolDto rather than null.
    /// </summary>
    public SchoolDto School { get; init; } = new();
    public string AdminEmail { get; init; } = string.Empty;
    public string AdminPhone { get; init; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; init; }
}

public record VerifySchoolCodeRequest
{
    public Guid OnboardingRequestId { get; init; }
    public string Code { get; init; } = string.Empty;
}
