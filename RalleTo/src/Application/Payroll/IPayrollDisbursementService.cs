using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Pays out a payroll run's lines.
/// </summary>
public interface IPayrollDisbursementService
{
    /// <summary>Sends payment for a single payslip line.</summary>
    Task<Result> SendLineAsync(Guid schoolId, Guid runId, Guid lineId, string actor, CancellationToken cancellationToken = default);

    /// <summary>Disburses the run's payable lines.</summary>
    Task<DisburseRunResultDto> DisburseRunAsync(Guid schoolId, Guid runId, string actor, CancellationToken cancellationToken = default);
}
