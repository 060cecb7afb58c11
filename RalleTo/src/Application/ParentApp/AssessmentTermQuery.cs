/*
 * Builds what a parent sees for one student in one term. It checks that the term belongs to the
 * school, then finds the student's enrollment for that term's academic year. It then loads the
 * subject assessments and the remark, keeping only those that are approved or closed. Each
 * assessment's total is matched against the school's default grading scales to add a grade, remark
 * and interpretation. A missing term or enrollment returns a failure at once.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.ParentApp;

public static class AssessmentTermQuery
{
    public static async Task<Result<ParentAssessmentsResultDto>> GetAsync(
        IApplicationDbContext db,
        Guid schoolId,
        Guid studentId,
        Guid termId,
        CancellationToken cancellationToken = default)
    {
        // Filtering by school as well means a term from another school reads as not found.
        var term = await db.Terms.FirstOrDefaultAsync(t => t.Id == termId && t.SchoolId == schoolId, cancellationToken);
        if (term == null) return Result<ParentAssessmentsResultDto>.Failure(["Term not found."]);

        // Enrollment is tied to the academic year, not the term, so the term's year is used to
        // find it.
        var enrollment = await db.Enrollments.FirstOrDefaultAsync(
            e => e.StudentId == studentId && e.AcademicYearId == term.AcademicYearId,
            cancellationToken);
        if (enrollment == null) return Result<ParentAssessmentsResultDto>.Failure(["No enrollment found for this term."]);

        // This may be null, in which case every grade, remark and interpretation below stays null.
        var gradingSystem = await db.GradingSystems
            .Include(g => g.Scales)
            .FirstOrDefaultAsync(g => g.SchoolId == schoolId && g.IsDefault, cancellationToken);

        var assessments = await db.StudentAssessments
            .Where(a => a.EnrollmentId == enrollment.Id && a.TermId == termId
                && (a.Status == ApprovalStatus.Approved || a.Status == ApprovalStatus.Closed))
            .Join(db.Subjects, a => a.SubjectId, s => s.Id, (a, s) => new { Assessment = a, Subject = s })
            .ToListAsync(cancellationToken);

        // Sorts in memory: core subjects first (true sorts above false when descending), then by
        // name, using the snapshot name and falling back to the current subject name.
        var items = assessments
            .OrderByDescending(x => x.Subject.IsCore)
            .ThenBy(x => x.Assessment.SubjectNameSnapshot ?? x.Subject.SubjectName)
            .Select(x =>
            {
                GradingScale? scale = null;
                // Bounds are inclusive, so a total of 70 with scales 60–69 and 70–79 picks 70–79.
                // A null total or an unmatched score leaves the grade fields null.
                if (x.Assessment.TotalScore is decimal total && gradingSystem != null)
                    scale = gradingSystem.Scales.FirstOrDefault(sc => total >= sc.MinScore && total <= sc.MaxScore);
                return new ParentAssessmentDto
                {
                    SubjectId = x.Subject.Id,
                    SubjectName = x.Assessment.SubjectNameSnapshot ?? x.Subject.SubjectName,
                    ClassWork = x.Assessment.ClassWork,
                    Exam = x.Assessment.Exam,
                    TotalScore = x.Assessment.TotalScore,
                    Grade = scale?.Grade,
                    Remark = scale?.Remark,
                    Interpretation = scale?.Interpretation,
                };
            })
            .ToList();

        // Null when no approved or closed remark exists; the result is still a success.
        var remark = await db.StudentRemarks
            .Where(r => r.EnrollmentId == enrollment.Id && r.TermId == termId
                && (r.Status == ApprovalStatus.Approved || r.Status == ApprovalStatus.Closed))
            .Select(r => new ParentRemarkDto
            {
                Conduct = r.Conduct,
                Interest = r.Interest,
                Attitude = r.Attitude,
                TeachersRemarks = r.TeachersRemarks,
                DaysPresent = r.DaysPresent,
            })
            .FirstOrDefaultAsync(cancellationToken);

        return Result<ParentAssessmentsResultDto>.Success(new ParentAssessmentsResultDto
        {
            Assessments = items,
            Remark = remark,
        });
    }
}
