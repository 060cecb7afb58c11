namespace RalleTo.Application.GroupOwners;

/// <summary>How a group owner signs in: email and password.</summary>
public record GroupLoginRequest
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a missing field reaches validation as empty
    /// text.
    /// </summary>
    public string Email { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    /// <summary>
    /// False unless the client sends it.
    /// </summary>
    public bool RememberMe { get; init; } = false;

    /// <summary>Turnstile clearance token sent with the login.</summary>
    public string? TurnstileToken { get; init; }
}

/// <summary>The signed-in group owner and the group they run.</summary>
public record GroupOwnerProfileDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    /// <summary>
    /// The one group this owner runs; the dashboard covers the schools in this group.
    /// </summary>
    public Guid SchoolGroupId { get; init; }
    public string SchoolGroupName { get; init; } = string.Empty;
}

/// <summary>
/// One card in the "overall" view — a school's name plus its numbers:
/// current students and staff, fees collected this term, arrears outstanding,
/// and enrolment this year against last year.
/// </summary>
public record GroupDashboardSchoolDto
{
    public Guid SchoolId { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;

    public int ActiveStudentCount { get; init; }
    public int ActiveStaffCount { get; init; }

    /// <summary>Fees paid across the whole school this term.</summary>
    public long FeeCollectedThisTerm { get; init; }

    /// <summary>Outstanding balance still owed to the school.</summary>
    public long ArrearsOutstanding { get; init; }

    /// <summary>Students enrolled this year.</summary>
    public int EnrollmentThisYear { get; init; }

    /// <summary>The same measure, one year back — so enrolment can be compared year on year.</summary>
    public int EnrollmentLastYear { get; init; }
}

/// <summary>Group-wide totals — the sum across every school the owner runs.</summary>
public record GroupDashboardTotalsDto
{
    public int ActiveStudentCount { get; init; }
    public int ActiveStaffCount { get; init; }
    /// <summary>
    /// Held as long, like the per-school figure, so a sum over many schools has more headroom than
    /// an int.
    /// </summary>
    public long FeeCollectedThisTerm { get; init; }
    public long ArrearsOutstanding { get; init; }
    public int EnrollmentThisYear { get; init; }
    public int EnrollmentLastYear { get; init; }
}

/// <summary>The whole "overall" view: one card per school, plus the combined line.</summary>
public record GroupDashboardDto
{
    /// <summary>
    /// Starts empty, never null; an owner whose group has no schools gets an empty list.
    /// </summary>
    public List<GroupDashboardSchoolDto> Schools { get; init; } = new();
    /// <summary>
    /// Starts as an empty totals object, never null, so a dashboard with no schools shows zeros
    /// rather than failing.
    /// </summary>
    public GroupDashboardTotalsDto Combined { get; init; } = new();
}
