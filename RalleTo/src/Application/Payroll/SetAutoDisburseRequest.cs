namespace RalleTo.Application.Payroll;

/// <summary>
/// Deliberately its own endpoint/request rather than a field on
/// <see cref="UpsertPayrollScheduleRequest"/> -- the consent toggle records an audit
/// trail (who turned it on, when) that a generic save-form doesn't.
/// </summary>
public record SetAutoDisburseRequest
{
    /// <summary>
    /// Only Enabled decides the outcome in SetAutoDisburseAsync.
    /// </summary>
    public required bool Enabled { get; init; }

    /// <summary>Confirmation code typed by the caller.</summary>
    public required string Code { get; init; }
}
