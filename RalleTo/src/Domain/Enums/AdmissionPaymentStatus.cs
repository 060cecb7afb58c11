namespace RalleTo.Domain.Enums;

/// <summary>
/// Payment state of an admission application when an application fee is configured.
/// </summary>
public enum AdmissionPaymentStatus
{
    /// <summary>
    /// Only meaningful when an application fee is configured.
    /// </summary>
    Pending,
    Success,
    Failed,
}
