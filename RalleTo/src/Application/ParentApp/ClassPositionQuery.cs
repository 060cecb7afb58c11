using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Computes a student's position (X of Y) in their class for a given term.
///
/// Ranking is by grand total across all approved or finalized assessments for the
/// term, scoped to the same class section. Ties share the same rank — a student
/// with the same total as another gets the same position number.
///
/// Why not store position on the Enrollment row?
///   Position is a derived field that changes every time any student's score
///   changes (approval or recompute). Storing it would require cascading writes
///   to every enrollment in the class on every approval. Instead it is computed
///   at query time — the data is already small (30-50 enrollments × 3 assessments)
///   and the dashboard is a read-only screen that loads once on open.
/// </summary>
public static class ClassPositionQuery
{
    /// <returns>
    /// (position, classCount) — position is 1-indexed.
    /// Returns null when no assessments exist for this term yet.
    /// </returns>
    public static async Task<(int Position, int ClassCount)?> GetAsync(
        IApplicationDbContext db,
        Guid schoolId,
        Guid classRoomId,
        Guid academicYearId,
        Guid termId,
        Guid enrollmentId,
        CancellationToken cancellationToken = default)
    {
        // Every call ranks the whole class, so asking for one student costs as much as asking for
        // all of them.
        var positions = await GetAllAsync(db, schoolId, classRoomId, academicYearId, termId, cancellationToken);
        // An enrollment with no approved or finalized assessment this term is not in the
        // dictionary, so it yields null even when classmates are ranked.
        return positions.TryGetValue(enrollmentId, out var pos) ? pos : null;
    }

    /// <summary>
    /// Returns (position, classCount) for every enrollment in the class.
    /// Use this for screens that show class-level position tables (e.g. admin view).
    /// </summary>
    public static async Task<Dictionary<Guid, (int Position, int ClassCount)>> GetAllAsync(
        IApplicationDbContext db,
        Guid schoolId,
        Guid classRoomId,
        Guid academicYearId,
        Guid termId,
        CancellationToken cancellationToken = default)
    {
        // Fetch all enrollments in this class section
        var enrollmentTotals = await db.Enrollments
            .Where(e => e.SchoolId     == schoolId
                     && e.ClassRoomId  == classRoomId
                     && e.AcademicYearId == academicYearId
                     // exclude enrollments with no graded work yet (the summed total reads 0 for them, not null)
                     && db.StudentAssessments.Any(a => a.EnrollmentId == e.Id && a.TermId == termId
                             && (a.Status == ApprovalStatus.Approved || a.Status == ApprovalStatus.Closed)))
            .Select(e => new
            {
                EnrollmentId = e.Id,
                // Sum TotalScore across all approved/finalized assessments for this term.
                // Multiple assessment types (class work, mid-term, end-term) are summed.
                Total = db.StudentAssessments
                    .Where(a => a.EnrollmentId == e.Id
                             && a.TermId       == termId
                             && (a.Status == ApprovalStatus.Approved
                              || a.Status == ApprovalStatus.Closed))
                    .Sum(a => (decimal?)a.TotalScore),
            })
            .ToListAsync(cancellationToken);

        // Rank: position is one more than the number of students with a higher total.
        // Ties: all students with the same total share the same position number.
        // e.g. scores [98, 95, 95, 90] → positions [1, 2, 2, 4]
        return enrollmentTotals.ToDictionary(
            t => t.EnrollmentId,
            t => (enrollmentTotals.Count(o => o.Total > t.Total) + 1, enrollmentTotals.Count));
    }
}
