using RalleTo.Domain.Enums;

namespace RalleTo.Application.Admissions;

/// <summary>Body for updating admission settings.</summary>
public record UpdateAdmissionSettingsRequest
{
    /// <summary>Admission fee amount.</summary>
    public decimal FeeAmount { get; init; }

    /// <summary>Whether to pass the fee charges to the parent.</summary>
    public bool PassFeeToParent { get; init; }

    /// <summary>Optional form fields enabled for this school.</summary>
    public AdmissionOptionalField EnabledOptionalFields { get; init; }
}
