using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// A slip may span several runs, passed as a list of run ids.
/// </summary>
public interface IStatutoryPaymentService
{
    /// <summary>SSNIT payment slip for the given runs.</summary>
    Task<Result<FileDownloadDto>> GenerateSsnitSlipAsync(Guid schoolId, List<Guid> runIds, CancellationToken cancellationToken = default);

    /// <summary>PAYE payment slip for the given runs.</summary>
    Task<Result<FileDownloadDto>> GeneratePayeSlipAsync(Guid schoolId, List<Guid> runIds, CancellationToken cancellationToken = default);

    /// <summary>Records a statutory payment.</summary>
    Task<Result<StatutoryPaymentRecordDto>> SubmitRecordAsync(Guid schoolId, SubmitStatutoryPaymentRequest request, string actor, CancellationToken cancellationToken = default);

    /// <summary>
    /// type is an optional filter over statutory payment records.
    /// </summary>
    Task<PagedResult<StatutoryPaymentRecordDto>> GetRecordsAsync(Guid schoolId, StatutoryPaymentType? type, int page, int pageSize, CancellationToken cancellationToken = default);
}
