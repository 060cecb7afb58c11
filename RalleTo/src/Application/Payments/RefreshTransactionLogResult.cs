namespace RalleTo.Application.Payments;

/// <summary>Result of a refresh of open transactions. Checked = rows where Hubtel returned a reading;
/// Updated = rows whose state was advanced forward; Unreachable = rows that could not be
/// checked.</summary>
public record RefreshTransactionLogResult
{
    /// <summary>
    /// Counts are independent totals; a row can be checked without being updated.
    /// </summary>
    public int Checked { get; init; }
    public int Updated { get; init; }
    public int Unreachable { get; init; }
}
