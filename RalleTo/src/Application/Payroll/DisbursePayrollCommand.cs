/*
 * Carries the outcome of a whole-run payroll disbursement sweep, and the code a caller supplies to
 * confirm a payroll action.
 */
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>Result of a <see cref="IPayrollDisbursementService.DisburseRunAsync"/> sweep.</summary>
public record DisburseRunResultDto
{
    public int Sent { get; init; }
    /// <summary>
    /// Counts lines not sent, whether turned away by the line guard or failed at the finance
    /// service.
    /// </summary>
    public int Skipped { get; init; }
    public List<string> Errors { get; init; } = new();
}

public record ConfirmPayrollActionRequest
{
    public required string Code { get; init; }
}
