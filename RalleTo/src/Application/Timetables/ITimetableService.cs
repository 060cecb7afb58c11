/*
 * Declares the school-scoped timetable operations. They cover period groups and the periods inside
 * them, which period group a class uses, the teacher and weekly frequency of each class subject,
 * and per-class grids. Grids can be read, saved, generated, clash-checked, copied and rendered to
 * PDF. Every method takes the school id first and an optional cancellation token last. All but
 * GetPeriodGroupsAsync wrap their outcome in Result, so callers check that wrapper for failure
 * before using the value.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Timetables;

public interface ITimetableService
{
    /// <summary>
    /// Returns a bare list rather than a Result, so this call has no failure value, and an empty
    /// list is the only way it can show that a school has no groups.
    /// </summary>
    Task<List<TimetablePeriodGroupDto>> GetPeriodGroupsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<TimetablePeriodGroupDto>> CreatePeriodGroupAsync(Guid schoolId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default);
    Task<Result<TimetablePeriodGroupDto>> UpdatePeriodGroupAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeletePeriodGroupAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default);

    Task<Result<List<TimetablePeriodDto>>> GetPeriodsAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A period is created under a group id, but update and delete below take only the period id,
    /// so the period id alone must identify the row.
    /// </summary>
    Task<Result<TimetablePeriodDto>> CreatePeriodAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default);
    Task<Result<TimetablePeriodDto>> UpdatePeriodAsync(Guid schoolId, Guid periodId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeletePeriodAsync(Guid schoolId, Guid periodId, CancellationToken cancellationToken = default);

    Task<Result> SetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, SetClassPeriodGroupRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The Result carries a nullable id, so a successful call can still report that the class has
    /// no period group set.
    /// </summary>
    Task<Result<Guid?>> GetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default);

    Task<Result<List<ClassSubjectTeacherDto>>> GetClassSubjectTeachersAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Teacher and weekly frequency are set by separate calls. Each is keyed by a class-subject id
    /// rather than the class id, and each returns the updated entry.
    /// </summary>
    Task<Result<ClassSubjectTeacherDto>> SetTeacherAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectTeacherRequest request, CancellationToken cancellationToken = default);
    Task<Result<ClassSubjectTeacherDto>> SetWeeklyFrequencyAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectWeeklyFrequencyRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reading takes the term id as its own argument. The save, generate, clash-check and copy
    /// calls below take only the class id plus a request object.
    /// </summary>
    Task<Result<List<TimetableSlotDto>>> GetGridAsync(Guid schoolId, Guid classRoomId, Guid termId, CancellationToken cancellationToken = default);
    Task<Result<List<TimetableSlotDto>>> SaveGridAsync(Guid schoolId, Guid classRoomId, SaveTimetableGridRequest request, CancellationToken cancellationToken = default);
    Task<Result<GenerateTimetableResultDto>> GenerateAsync(Guid schoolId, Guid classRoomId, GenerateTimetableRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Success yields a list of conflicts, which the signature allows to be empty.
    /// </summary>
    Task<Result<List<TimetableConflictDto>>> CheckClashesAsync(Guid schoolId, Guid classRoomId, CheckTimetableClashesRequest request, CancellationToken cancellationToken = default);
    Task<Result<CopyTimetableResultDto>> CopyGridAsync(Guid schoolId, Guid classRoomId, CopyTimetableGridRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Omitting paperSize passes the enum's zero value, its first-declared member, as the paper
    /// size.
    /// </summary>
    Task<Result<TimetablePdfDto>> GetGridPdfAsync(Guid schoolId, Guid classRoomId, Guid termId,
        EvvoRix.Reports.TimetablePaperSize paperSize = default,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up by staff id and term instead of by class, unlike the grid readers above.
    /// </summary>
    Task<Result<List<MyScheduleEntryDto>>> GetMyScheduleAsync(Guid schoolId, Guid staffId, Guid termId, CancellationToken cancellationToken = default);
    Task<Result<List<TimetableSlotDto>>> GetClassTimetableAsync(Guid schoolId, Guid classRoomId, Guid termId, CancellationToken cancellationToken = default);
}
