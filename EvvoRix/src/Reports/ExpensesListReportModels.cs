namespace EvvoRix.Reports;

/// <summary>
/// One row in the expenses PDF table.
/// </summary>
public record ExpensesListRow
{
    /// <summary>
    /// Already-formatted display text; the PDF prints it exactly as given.
    /// </summary>
    public required string ExpenseDate { get; init; }       // "13 May 2026"
    public required string CategoryName { get; init; }      // "Utilities"
    public required string Description { get; init; }        // "Electricity bill"
    /// <summary>
    /// Vendor is optional; a null prints as an empty cell.
    /// </summary>
    public string? Vendor { get; init; }                     // "ECG (Electricity Company of Ghana)"
    /// <summary>
    /// Amounts are in cedis, not pesewas, and print with two decimals, e.g. 1500 shows as
    /// "1,500.00".
    /// </summary>
    public decimal AmountMajor { get; init; }                // GHS major units, e.g. 1500.00
    public required string PaymentMethod { get; init; }      // "Cash" / "Bank Transfer" / etc.
}

/// <summary>
/// Model consumed by <see cref="ExpensesListPdfBuilder"/>. Carries the
/// school's print brand, the expense rows, the computed total, and a
/// primary colour for the header band.
/// </summary>
public record ExpensesListModel
{
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }
    public required IReadOnlyList<ExpensesListRow> Expenses { get; init; }
    /// <summary>
    /// Supplied by the caller rather than derived from Expenses, and shown both in the summary line
    /// and in the totals row.
    /// </summary>
    public decimal TotalMajor { get; init; }
    public string? PrimaryColor { get; init; }
    /// <summary>
    /// Not read by the expenses PDF builder.
    /// </summary>
    public string? SecondaryColor { get; init; }
}
