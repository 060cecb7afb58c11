/*
 * Checks that the class, academic year and term all belong to the given school, saves a new bulk
 * job record and queues background generation for it through Hangfire. Status lookups read that
 * same record back. The record is saved before queuing so the background worker can load it by id.
 * Both paths return their result through ToDto.
 */
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Students;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Students;

public class ClassReportCardBulkJobService : IClassReportCardBulkJobService
{
    private readonly IApplicationDbContext _db;
    private readonly IBackgroundJobClient _backgroundJobs;

    public ClassReportCardBulkJobService(IApplicationDbContext db, IBackgroundJobClient backgroundJobs)
    {
        _db = db;
        _backgroundJobs = backgroundJobs;
    }

    public async Task<Result<ClassReportCardJobDto>> EnqueueAsync(
        Guid schoolId,
        Guid classRoomId,
        Guid academicYearId,
        Guid termId,
        Guid actorUserId,
        string actorName,
        CancellationToken cancellationToken = default)
    {
        var classRoomExists = await _db.ClassRooms
            .AnyAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (!classRoomExists)
            return Result<ClassReportCardJobDto>.Failure("Class not found.");

        var yearExists = await _db.AcademicYears
            .AnyAsync(y => y.Id == academicYearId && y.SchoolId == schoolId, cancellationToken);
        if (!yearExists)
            return Result<ClassReportCardJobDto>.Failure("Academic year not found.");

        // The term must also belong to the requested academic year, so a term from another year of
        // the same school fails as "Term not found."
        var termExists = await _db.Terms
            .AnyAsync(t => t.Id == termId && t.SchoolId == schoolId && t.AcademicYearId == academicYearId, cancellationToken);
        if (!termExists)
            return Result<ClassReportCardJobDto>.Failure("Term not found.");

        var job = new ClassReportCardBulkJob
        {
            SchoolId = schoolId,
            ClassRoomId = classRoomId,
            AcademicYearId = academicYearId,
            TermId = termId,
            RequestedByUserId = actorUserId,
            RequestedByName = actorName
        };

        _db.ClassReportCardBulkJobs.Add(job);
        await _db.SaveChangesAsync(cancellationToken);

        // The generation runs after this method returns, so the caller's cancellation token is not
        // passed on. Hangfire records the method and the job id and invokes them later.
        _backgroundJobs.Enqueue<IClassReportCardGenerationService>(g =>
            g.GenerateAsync(job.Id, CancellationToken.None));

        // The DTO reflects the job as it was just created: status and other fields carry whatever
        // defaults the entity sets, since none are assigned here.
        return Result<ClassReportCardJobDto>.Success(ToDto(job));
    }

    public async Task<Result<ClassReportCardJobDto>> GetStatusAsync(
        Guid schoolId,
        Guid jobId,
        CancellationToken cancellationToken = default)
    {
        // Filtering on SchoolId as well means a valid job id from another school gives "Job not
        // found."
        var job = await _db.ClassReportCardBulkJobs
            .FirstOrDefaultAsync(j => j.Id == jobId && j.SchoolId == schoolId, cancellationToken);
        if (job is null)
            return Result<ClassReportCardJobDto>.Failure("Job not found.");

        return Result<ClassReportCardJobDto>.Success(ToDto(job));
    }

    private static ClassReportCardJobDto ToDto(ClassReportCardBulkJob job) => new()
    {
        JobId = job.Id,
        Status = job.Status.ToString(),
        DownloadUrl = job.FileProxyUrl,
        ExpiresAt = job.ExpiresAt,
        TotalStudents = job.Status == ClassReportCardJobStatus.Ready ? job.TotalStudents : null,
        IncludedCount = job.Status == ClassReportCardJobStatus.Ready ? job.IncludedCount : null,
        NotReady = string.IsNullOrEmpty(job.NotReadyJson)
            ? new List<NotReadyStudentDto>()
            : JsonSerializer.Deserialize<List<NotReadyStudentDto>>(job.NotReadyJson) ?? new List<NotReadyStudentDto>(),
        FailureReason = job.FailureReason
    };
}
