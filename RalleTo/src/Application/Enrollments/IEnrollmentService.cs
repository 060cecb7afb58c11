/*
 * Contract for student enrollments within one school: enrolling a student, a paged and filterable
 * listing, bulk promote, graduate and withdraw operations, and moving a student to another class.
 * Every method is scoped by schoolId, and the write methods return a Result wrapper rather than a
 * bare DTO.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Enrollments;
/// <summary>
/// Selects which student field the searchTerm of GetAllAsync is matched against.
/// </summary>
public enum StudentSearchCategory { FirstName, LastName, AdmissionNumber }


public interface IEnrollmentService
{
    Task<Result<EnrollmentDto>> EnrollAsync(Guid schoolId, EnrollStudentRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every filter is nullable and defaults to null, and paging defaults to the first page of 20
    /// rows.
    /// </summary>
    Task<PagedResult<EnrollmentDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchCategory? searchCategory = null, string? searchTerm = null, Guid? academicYearId = null, Guid? classRoomId = null, EnrollmentStatus? status = null, CancellationToken cancellationToken = default);
    
    Task<Result> BulkPromoteAsync(Guid schoolId, BulkPromoteRequest request, CancellationToken cancellationToken = default);
    Task<Result> BulkGraduateAsync(Guid schoolId, BulkGraduateRequest request, CancellationToken cancellationToken = default);
    Task<Result> BulkWithdrawAsync(Guid schoolId, BulkWithdrawRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the bulk methods, this one takes an actor string and returns a result DTO describing
    /// the change.
    /// </summary>
    Task<Result<ChangeClassResultDto>> ChangeClassAsync(
    Guid schoolId,
    ChangeClassRequest request,
    string actor,
    CancellationToken cancellationToken = default);
}
