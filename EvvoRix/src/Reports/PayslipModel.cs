namespace EvvoRix.Reports;

/// <summary>One named amount inside a payslip — e.g. “House allowance, 150.00”.</summary>
public record PayLineItem(string Name, decimal AmountMajor);

/// <summary>
/// Payslip data. Amounts are in major currency; the renderer formats them.
/// </summary>
public record PayslipModel
{
    // ---- School --------------------------------------------------------------
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }

    // ---- The staff member ----------------------------------------------------
    public required string StaffName { get; init; }
    public required string EmployeeNumber { get; init; }

    // ---- The period & the pay ------------------------------------------------
    public required string PeriodLabel { get; init; }
    /// <summary>
    /// PayDate can be left unset.
    /// </summary>
    public DateOnly? PayDate { get; init; }

    /// <summary>
    /// Amounts are in major units, so 150.00 here means one hundred and fifty whole currency units,
    /// not minor units such as pesewas or cents.
    /// </summary>
    public decimal BasicSalaryMajor { get; init; }
    /// <summary>
    /// Allowances and Deductions start as empty lists, so a payslip with none renders without a
    /// null check.
    /// </summary>
    public List<PayLineItem> Allowances { get; init; } = new();
    public List<PayLineItem> Deductions { get; init; } = new();

    /// <summary>Basic salary plus allowances added together — the pre-tax pay.</summary>
    public decimal GrossMajor { get; init; }

    public decimal SsnitEmployeeMajor { get; init; }
    public decimal Tier2EmployeeMajor { get; init; }
    public decimal SsnitEmployerMajor { get; init; }

    public decimal PayeMajor { get; init; }

    /// <summary>
    /// NetPayMajor is also set by the caller, and nothing here derives it from the other amounts.
    /// </summary>
    public decimal NetPayMajor { get; init; }

    // ---- How the money actually moved ---------------------------------------
    /// <summary>“Bank transfer” or “Mobile money”.</summary>
    public string? PaymentMethod { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    public string? DisbursementReference { get; init; }

    // ---- Branding tints ------------------------------------------------------
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }

    public required string RequestedByLabel { get; init; }
}
