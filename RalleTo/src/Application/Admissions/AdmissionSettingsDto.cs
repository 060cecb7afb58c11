using RalleTo.Domain.Enums;

namespace RalleTo.Application.Admissions;

/// <summary>Admission settings for the admin configuration page.</summary>
public record AdmissionSettingsDto
{
    /// <summary>Admission fee amount.</summary>
    public decimal FeeAmount { get; init; }

    /// <summary>Whether to pass the fee charges to the parent.</summary>
    public bool PassFeeToParent { get; init; }

    /// <summary>True when fee management is enabled for the tenant.</summary>
    public bool FeeManagementEnabled { get; init; }

    /// <summary>True when a notification email or phone has been configured.</summary>
    public bool HasNotificationContact { get; init; }

    /// <summary>Public apply link for the tenant.</summary>
    public string PublicApplyUrl { get; init; } = string.Empty;

    /// <summary>Currently enabled optional form fields.</summary>
    public AdmissionOptionalField EnabledOptionalFields { get; init; }
}
