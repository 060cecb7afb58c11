/*
 * Declares running report card generation for a job, given only the job id.
 */
namespace RalleTo.Application.Students;

public interface IClassReportCardGenerationService
{
    Task GenerateAsync(Guid jobId, CancellationToken cancellationToken = default);
}
