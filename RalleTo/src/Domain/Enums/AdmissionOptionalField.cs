namespace RalleTo.Domain.Enums;

/// <summary>
/// Optional identity fields an enquiry form can be configured to collect.
/// </summary>
[Flags]
public enum AdmissionOptionalField
{
    /// <summary>
    /// Flag values can be combined; None must stay zero so an empty selection reads as no extra
    /// fields.
    /// </summary>
    None = 0,
    Religion = 1 << 0,
    PreviousSchool = 1 << 1,
    BloodGroup = 1 << 2,
}
