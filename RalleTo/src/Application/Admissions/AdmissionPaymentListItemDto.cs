namespace RalleTo.Application.Admissions;

/// <summary>Row shown on the admission-payment management page.</summary>
public record AdmissionPaymentListItemDto
{
    /// <summary>Admission payment id.</summary>
    public Guid Id { get; init; }

    /// <summary>Gateway reference number.</summary>
    public string ReferenceNo { get; init; } = string.Empty;

    /// <summary>Payer email.</summary>
    public string PayerEmail { get; init; } = string.Empty;

    /// <summary>Payer phone.</summary>
    public string PayerPhone { get; init; } = string.Empty;

    /// <summary>Amount paid.</summary>
    public decimal AmountPaid { get; init; }

    /// <summary>Gateway status.</summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>When the payment was recorded as paid.</summary>
    public DateTimeOffset? PaidAt { get; init; }

    /// <summary>True once an application has been submitted against this payment.</summary>
    public bool Consumed { get; init; }

    /// <summary>Consuming application id, when present.</summary>
    public Guid? ApplicationId { get; init; }

    /// <summary>Consuming application reference number, when present.</summary>
    public string? ApplicationReferenceNumber { get; init; }

    /// <summary>When the payment row was created.</summary>
    public DateTimeOffset CreatedAt { get; init; }
}
