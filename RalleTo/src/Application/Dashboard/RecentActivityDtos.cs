/*
 * Read models for the dashboard's recent-activity feeds: one record each for payments, fee audit
 * entries, new students, new staff and users. Each carries only the fields a feed row shows. Every
 * record except the user record carries an Id and a CreatedAt.
 */
namespace RalleTo.Application.Dashboard;

public record RecentPaymentDto
{
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string BillNumber { get; init; } = string.Empty;
    public decimal AmountPaid { get; init; }
    public string Method { get; init; } = string.Empty;
    public DateOnly PaymentDate { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record RecentFeeAuditDto
{
    public Guid Id { get; init; }
    public string Action { get; init; } = string.Empty;
    public string? BillNumber { get; init; }
    public string ActorName { get; init; } = string.Empty;
    /// <summary>
    /// Amount and OldAmount are both nullable, so either may be absent on an audit row.
    /// </summary>
    public decimal? Amount { get; init; }
    public decimal? OldAmount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record RecentStudentDto
{
    public Guid Id { get; init; }
    public string? ImageUrl { get; init; }
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string ClassName { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

public record RecentStaffDto
{
    public Guid Id { get; init; }
    public string? ImageUrl { get; init; }
    public string FullName { get; init; } = string.Empty;
    public string? PhoneNumber { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record RecentUserDto
{
    public string Name { get; init; } = string.Empty;
    public string Role { get; init; } = string.Empty;
    /// <summary>
    /// Each user carries a count of permissions, not the permissions themselves.
    /// </summary>
    public int PermissionCount { get; init; }
    public string Email { get; init; } = string.Empty;
}
