/*
 * Reads and writes a school's assessment-weight row through the database context, returning a
 * Result instead of throwing. GetAsync loads the row read-only and fails when none matches the
 * school. UpsertAsync checks that the school exists, then inserts a new row or updates the found
 * one, and saves. Both methods pass the entity through Map, which adds the computed total.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.AssessmentWeights;

public class AssessmentWeightService : IAssessmentWeightService
{
    private readonly IApplicationDbContext _db;

    public AssessmentWeightService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<AssessmentWeightDto>> GetAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Loaded untracked because the entity is only mapped here and never saved.
        var weight = await _db.AssessmentWeights
            .AsNoTracking()
            .FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);

        if (weight is null)
            return Result<AssessmentWeightDto>.Failure("Assessment weights are not configured for this school.");

        return Result<AssessmentWeightDto>.Success(Map(weight));
    }

    public async Task<Result<AssessmentWeightDto>> UpsertAsync(
        Guid schoolId,
        UpsertAssessmentWeightRequest request,
        CancellationToken cancellationToken = default)
    {
        // Checked first so weights are not added for an unknown school id.
        var exists = await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken);
        if (!exists)
            return Result<AssessmentWeightDto>.Failure("School not found.");

        var weight = await _db.AssessmentWeights
            .FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);

        if (weight is null)
        {
            weight = new AssessmentWeight
            {
                SchoolId = schoolId,
                ClassScore = request.ClassScore,
                ExamScore = request.ExamScore,
            };
            _db.AssessmentWeights.Add(weight);
        }
        else
        {
            weight.ClassScore = request.ClassScore;
            weight.ExamScore = request.ExamScore;
            // Set only on the update path; the insert path leaves UpdatedAt and CreatedAt
            // untouched.
            weight.UpdatedAt = DateTimeOffset.UtcNow;
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessmentWeightDto>.Success(Map(weight));
    }

    /// <summary>
    /// TotalScore is computed here: class 40 and exam 60 give 100.
    /// </summary>
    private static AssessmentWeightDto Map(AssessmentWeight w) => new()
    {
        Id = w.Id,
        ClassScore = w.ClassScore,
        ExamScore = w.ExamScore,
        TotalScore = w.ClassScore + w.ExamScore,
        CreatedAt = w.CreatedAt,
        UpdatedAt = w.UpdatedAt,
    };
}
