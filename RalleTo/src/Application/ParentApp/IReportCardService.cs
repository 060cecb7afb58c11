/*
 * Declares report-card PDF generation for one child and term, requested by a parent.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

public interface IReportCardService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid parentId, Guid studentId, Guid termId,
        CancellationToken cancellationToken = default);
}
