/*
 * Read model of one monthly payroll run: its period, its approval trail, its totals in major units
 * and its payslip lines.
 */
namespace RalleTo.Application.Payroll;

public record PayrollRunDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Year and Month are plain integers, and no range is checked here.
    /// </summary>
    public int Year { get; init; }
    public int Month { get; init; }
    public DateOnly? PayDate { get; init; }
    public string Status { get; init; } = string.Empty;
    public string CreatedBy { get; init; } = string.Empty;
    public string? ApprovedBy { get; init; }
    public DateTimeOffset? ApprovedAt { get; init; }
    public decimal GrossTotalMajor { get; init; }
    public decimal NetTotalMajor { get; init; }
    public decimal SsnitEmployerTotalMajor { get; init; }
    public decimal PayeTotalMajor { get; init; }
    public List<PayslipLineDto> Lines { get; init; } = [];
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
}
