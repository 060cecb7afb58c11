namespace RalleTo.Domain.Entities;

/// <summary>
/// An outside candidate admitted to a sitting by seat code, added by the organizer or on payment.
/// </summary>
public class AssessCandidate : BaseEntity
{
    public Guid SittingId { get; set; }
    public AssessSitting Sitting { get; set; } = default!;

    /// <summary>Unique within the sitting.</summary>
    public string SeatCode { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }

    /// <summary>The payment that bought this seat, if it was bought.</summary>
    public Guid? PaymentId { get; set; }

    /// <summary>A revoked seat code no longer lets anyone in.</summary>
    public bool IsRevoked { get; set; }
}
