namespace RalleTo.Application.Assess;

/// <summary>How guests will pay at the gate for this sitting.</summary>
public class SitPaymentInfoDto
{
    /// <summary>Hubtel | Manual.</summary>
    public string Mode { get; init; } = string.Empty;
    /// <summary>
    /// The amount, fee and total follow AssessMoney.Split converted to major units; whether the
    /// total includes the fee depends on who pays it.
    /// </summary>
    public decimal AmountMajor { get; init; }
    public decimal FeeMajor { get; init; }
    public decimal TotalMajor { get; init; }
    public string Currency { get; init; } = "GHS";

    public bool Available { get; init; } = true;
}

/// <summary>Where Assess sends the guest to pay, and the token to come back with.</summary>
public class AssessPayStartedDto
{
    public string PaymentUrl { get; init; } = string.Empty;

    /// <summary>
    /// The guest presents this token on return to reach the receipt.
    /// </summary>
    public string ReceiptToken { get; init; } = string.Empty;
}

public class AssessFindReceiptRequest
{
    /// <summary>
    /// Reference and phone together locate a receipt without the receipt token.
    /// </summary>
    public string Reference { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
}

/// <summary>A guest's ticket, reached from the receipt they hold.</summary>
public class AssessReceiptDto
{
    /// <summary>Sitting | Event.</summary>
    public string Kind { get; init; } = "Sitting";

    /// <summary>Pending | Paid | Failed | Refunded.</summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>Hubtel | Manual.</summary>
    public string Mode { get; init; } = string.Empty;

    public string SittingTitle { get; init; } = string.Empty;

    /// <summary>The organisation, and the sitting's web address within it.</summary>
    public string OrganisationName { get; init; } = string.Empty;
    public string OrganisationSlug { get; init; } = string.Empty;
    public string SittingSlug { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;

    /// <summary>
    /// Null when no code applies, for instance before payment.
    /// </summary>
    public string? Code { get; init; }

    public decimal AmountMajor { get; init; }
    public decimal FeeMajor { get; init; }
    public decimal TotalMajor { get; init; }
    public string Currency { get; init; } = "GHS";

    /// <summary>When the sitting opens.</summary>
    public DateTimeOffset? OpensAt { get; init; }

    public DateTimeOffset? PaidAt { get; init; }

    public string? TicketType { get; init; }

    public bool CanStart { get; init; }

    public string? TicketUrl { get; init; }

    /// <summary>
    /// The number of places the ticket covers.
    /// </summary>
    public int Places { get; init; }
}

/// <summary>
/// A refund: how much was given back, to whom, and whether it reached the guest.
/// </summary>
public class AssessRefundDto
{
    public Guid PaymentId { get; init; }

    /// <summary>
    /// The organisation whose sales the refund comes out of.
    /// </summary>
    public Guid OrganizationId { get; init; }
    public decimal TotalMajor { get; init; }
    public string Currency { get; init; } = "GHS";

    public string OrganisationName { get; init; } = string.Empty;
    public string SittingTitle { get; init; } = string.Empty;

    /// <summary>The guest being refunded.</summary>
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public string? RefundedByName { get; init; }
    public DateTimeOffset RefundedAt { get; init; }
    /// <summary>
    /// Null until the money has actually reached the guest; ReturnReference is filled alongside it.
    /// </summary>
    public DateTimeOffset? ReturnedAt { get; init; }
    public string? ReturnReference { get; init; }
}

public class ReturnAssessRefundRequest
{
    /// <summary>
    /// The reference recorded when a refund is marked as returned to the guest.
    /// </summary>
    public string Reference { get; init; } = string.Empty;
}

/// <summary>
/// An organiser's sales status for one sitting.
/// </summary>
public class AssessSittingPaymentsDto
{
    /// <summary>Hubtel | Manual</summary>
    public string Mode { get; init; } = string.Empty;
    public decimal PriceMajor { get; init; }
    public int PaidCount { get; init; }
    public decimal CollectedMajor { get; init; }

    public IReadOnlyList<AssessPaymentRowDto> Payments { get; init; } = Array.Empty<AssessPaymentRowDto>();
}
