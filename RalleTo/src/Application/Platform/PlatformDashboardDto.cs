/*
 * Holds the counts, money totals and recent-item lists for a platform-wide dashboard as init-only
 * records, so values are set once at construction and compared by value. The top-level record
 * gathers everything, and its four lists hold the smaller records defined below. No computing
 * happens here: every figure comes from whatever code builds the record.
 */
namespace RalleTo.Application.Platform;

public record PlatformDashboardDto
{
    public int SchoolCount { get; init; }
    public int StudentCount { get; init; }
    public int StaffCount { get; init; }
    public int PayoutAccountCount { get; init; }
    public int PendingOnboardingCount { get; init; }
    public int PendingTestimonialCount { get; init; }
    public int PendingHubtelAccountCount { get; init; }
    public int ActivePlanCount { get; init; }
    /// <summary>
    /// The plan breakdown is one string rather than structured data, so its layout depends on the
    /// code that builds it; it defaults to empty, not null.
    /// </summary>
    public string PlanBreakdown { get; init; } = string.Empty;
    public int ArkeselSmsBalance { get; init; }
    public int SmsOnlineBalance { get; init; }
    public decimal TotalOnlineFeePaymentsReceived { get; init; }
    /// <summary>
    /// This balance and the platform balance below are nullable, unlike the other money totals, so
    /// a missing figure stays distinct from a real zero.
    /// </summary>
    public decimal? PaystackBalance { get; init; }
    public decimal SchoolsWalletTotal { get; init; }
    public decimal? PlatformBalance { get; init; }

    // Withdrawal summary cards (both wallets).
    public int PendingSchoolWithdrawalCount { get; init; }
    public int PendingAssessWithdrawalCount { get; init; }
    public decimal PendingWithdrawalAmount { get; init; }
    public decimal AssessEligibleBalance { get; init; }
    public decimal AssessNotEligibleBalance { get; init; }
    public decimal AssessTotalBalance { get; init; }

    /// <summary>
    /// Each list defaults to an empty collection, so a dashboard built without setting it shows no
    /// items instead of holding null.
    /// </summary>
    public IReadOnlyList<DashboardSchoolDto> LatestSchools { get; init; } = [];
    public IReadOnlyList<DashboardStudentDto> LatestStudents { get; init; } = [];
    public IReadOnlyList<DashboardStaffDto> LatestStaff { get; init; } = [];
    public IReadOnlyList<DashboardFeePaymentDto> LatestFeePayments { get; init; } = [];
}

public record DashboardSchoolDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public bool IsActive { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record DashboardStudentDto
{
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string Gender { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string SchoolName { get; init; } = string.Empty;
}

public record DashboardStaffDto
{
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string SchoolName { get; init; } = string.Empty;
}

public record DashboardFeePaymentDto
{
    public decimal Amount { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    /// <summary>
    /// Reference may be null, while Method defaults to an empty string, so only the reference can
    /// be absent.
    /// </summary>
    public string? Reference { get; init; }
    public string Method { get; init; } = string.Empty;
}
