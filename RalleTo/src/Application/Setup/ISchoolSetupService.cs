/*
 * Declares the school setup steps for subjects, grading, academic year and terms. Template reads
 * take no school id, each Setup call takes a school id plus a request and returns a Result, and
 * the GetCurrent calls read back the school's existing choice.
 */
using RalleTo.Application.Common;
using RalleTo.Application.Subjects;

namespace RalleTo.Application.Setup;

public interface ISchoolSetupService
{
    Task<List<SetupSubjectTemplateDto>> GetSubjectTemplatesAsync(CancellationToken cancellationToken = default);
    Task<Result<List<SubjectDto>>> SetupSubjectsAsync(Guid schoolId, SetupSubjectsRequest request, CancellationToken cancellationToken = default);
    Task<List<Guid>> GetCurrentSubjectSelectionAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<List<SetupGradingSystemDto>> GetGradingSystemTemplatesAsync(CancellationToken cancellationToken = default);
    Task<Result<SetupGradingSystemDto>> SetupGradingAsync(Guid schoolId, SetupGradingRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The nullable return lets a school with no grading selection yield null instead of an id.
    /// </summary>
    Task<Guid?> GetCurrentGradingSelectionAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<SetupAcademicYearDto>> SetupAcademicYearAsync(Guid schoolId, SetupAcademicYearRequest request, CancellationToken cancellationToken = default);
    Task<SetupAcademicYearDto> GetCurrentAcademicYearAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<List<SetupTermDto>>> SetupTermsAsync(Guid schoolId, SetupTermsRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The school's setup position comes back as a plain int rather than a DTO.
    /// </summary>
    Task<int> GetCurrentSetupStepAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
