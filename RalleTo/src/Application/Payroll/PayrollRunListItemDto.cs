/*
 * Holds one payroll run as an immutable summary row, with init-only properties and decimal totals.
 */
namespace RalleTo.Application.Payroll;

public record PayrollRunListItemDto
{
    public Guid Id { get; init; }
    public int Year { get; init; }
    public int Month { get; init; }
    public DateOnly? PayDate { get; init; }
    /// <summary>
    /// Starts as an empty string rather than null when an initializer leaves it unset.
    /// </summary>
    public string Status { get; init; } = string.Empty;
    public int StaffCount { get; init; }
    public decimal GrossTotalMajor { get; init; }
    public decimal NetTotalMajor { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
