namespace EvvoRix.Reports;

/// <summary>
/// Every datum a fee-payment receipt needs, flattened. The receipt shows one
/// payment and the bill's remaining balance — not the whole bill's fee lines.
/// </summary>
public record ReceiptModel
{
    /// <summary>
    /// Only the school name is required; the other header fields default to empty, and the logo and
    /// colours may be null.
    /// </summary>
    public required string SchoolName { get; init; }
    public string SchoolMotto { get; init; } = "";
    public string SchoolAddress { get; init; } = "";
    public string SchoolPhone { get; init; } = "";
    public string SchoolEmail { get; init; } = "";
    public byte[]? SchoolLogo { get; init; }

    public required string StudentName { get; init; }
    public required string AdmissionNumber { get; init; }
    public required string ClassName { get; init; }

    public required string BillNumber { get; init; }
    public required string FeeCategoryName { get; init; }
    public required string TermName { get; init; }
    public required string AcademicYearName { get; init; }

    /// <summary>The payment's external reference number.</summary>
    public required string ReferenceNo { get; init; }
    /// <summary>
    /// A date only, with no time of day, rendered as "dd MMM yyyy" on the receipt.
    /// </summary>
    public DateOnly PaymentDate { get; init; }
    public required string Method { get; init; }
    public string? Note { get; init; }

    /// <summary>Amount received in this payment.</summary>
    public decimal AmountPaid { get; init; }

    /// <summary>Remaining balance on the bill <em>after</em> this payment.</summary>
    public decimal BillBalance { get; init; }

    /// <summary>
    /// Hex-style colour strings; the builder falls back to the theme default when primary is null
    /// or doesn't parse.
    /// </summary>
    public string? PrimaryColor { get; init; }
    /// <summary>
    /// The receipt builder never reads this value.
    /// </summary>
    public string? SecondaryColor { get; init; }

    /// <summary>Side watermark — who the receipt was printed for/by.</summary>
    public required string RequestedByLabel { get; init; }
}
