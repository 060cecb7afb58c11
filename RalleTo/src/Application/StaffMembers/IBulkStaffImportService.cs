/*
 * Declares bulk staff import from an uploaded form file with the acting school user's id, plus
 * generating a template file and a test file.
 */
using Microsoft.AspNetCore.Http;
using RalleTo.Application.Common;

namespace RalleTo.Application.StaffMembers;

public interface IBulkStaffImportService
{
    Task<Result<FileDownloadDto>> GenerateTemplateAsync(Guid schoolId, CancellationToken cancellationToken = default);

    Task<Result<BulkImportResultDto>> ImportAsync(
        Guid schoolId,
        Guid actorSchoolUserId,
        IFormFile file,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The boolean valid flag selects which kind of test file is produced.
    /// </summary>
    Task<Result<FileDownloadDto>> GenerateTestFileAsync(
        Guid schoolId,
        bool valid,
        CancellationToken cancellationToken = default);
}
