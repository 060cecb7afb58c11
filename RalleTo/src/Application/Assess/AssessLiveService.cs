/*
 * Builds a live monitoring view of one exam sitting and lets staff add time to, or force
 * submission of, a single attempt. LiveAsync first asks the sit service to finalize due attempts,
 * then reads the paper's questions, the non-voided attempts, their non-empty answers and the
 * candidate roster, and folds them into one DTO with per-attempt progress and a waiting list.
 * ExtendAsync and SubmitAsync both match the attempt by organization, sitting and not-voided
 * before acting. ExtendAsync saves the new deadline through the context, while SubmitAsync hands
 * the submission to the sit service.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessLiveService : IAssessLiveService
{
    private readonly IApplicationDbContext _db;
    private readonly IAssessSitService _sit;

    public AssessLiveService(IApplicationDbContext db, IAssessSitService sit)
    {
        _db = db;
        _sit = sit;
    }

    public async Task<AssessLiveDto?> LiveAsync(
        Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        // A sitting from another organization, or one that is soft-deleted, gives null just like a
        // missing sitting.
        var sitting = await _db.AssessSittings.AsNoTracking()
            .Include(s => s.Paper)
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId
                                      && s.DeletedAt == null, cancellationToken);
        if (sitting is null) return null;

        // close anything this sitting is due for, so the roster is current
        await _sit.FinalizeDueAsync(sittingId, cancellationToken);
        // Taken once, after finalizing, so the computed status and ServerNow rest on the same
        // instant.
        var now = DateTimeOffset.UtcNow;

        // Paper size per question, to know when everything is answered.
        var paperQuestions = await _db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId)
            .Select(q => q.Id).ToListAsync(cancellationToken);

        // Sorted by start time, so the monitor lists the earliest starters first; voided attempts
        // are left out of every count built below.
        var attempts = await _db.AssessAttempts.AsNoTracking()
            .Include(a => a.Candidate)
            .Where(a => a.SittingId == sittingId && !a.IsVoided)
            .OrderBy(a => a.StartedAt)
            .ToListAsync(cancellationToken);

        // Answer counts, deduplicated by question (an edit is not new progress).
        var answers = await _db.AssessAnswers.AsNoTracking()
            .Where(a => a.Attempt.SittingId == sittingId && !a.Attempt.IsVoided
                        && (a.SelectedOptionIndex != null
                            || (a.Text != null && a.Text != string.Empty)))
            .Select(a => new { a.AttemptId, a.QuestionId })
            .ToListAsync(cancellationToken);
        // For example, answers on questions A, A and B count as 2. Attempts with no non-empty
        // answer are absent from the map and read as 0 through GetValueOrDefault further down.
        var answered = answers
            .GroupBy(a => a.AttemptId)
            .ToDictionary(g => g.Key, g => g.Select(x => x.QuestionId).Distinct().Count());

        // Attempts without a CandidateId add nothing to this set, so they never remove anyone from
        // the waiting list.
        var started = attempts.Where(a => a.CandidateId != null)
            .Select(a => a.CandidateId!.Value).ToHashSet();

        // candidates still to start
        var candidates = await _db.AssessCandidates.AsNoTracking()
            .Where(c => c.SittingId == sittingId)
            .OrderBy(c => c.Name).ThenBy(c => c.SeatCode)
            .ToListAsync(cancellationToken);
        var waiting = candidates.Where(c => !started.Contains(c.Id))
            .Select(c => new AssessLiveWaitingDto { Id = c.Id, Name = c.Name ?? string.Empty, Label = c.SeatCode })
            .ToList();

        // Seats counts the whole roster, started or not, while InProgress plus Submitted always
        // equals the number of attempts. Total uses the attempt's own question list when it has
        // one, and otherwise the paper's full question count.
        return new AssessLiveDto
        {
            Title = sitting.Title,
            Status = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, now),
            PaperKind = sitting.Paper.Kind.ToString(),
            ServerNow = now,
            ClosesAt = sitting.ClosesAt,
            DurationMinutes = sitting.DurationMinutes,
            Seats = candidates.Count,
            InProgress = attempts.Count(a => a.SubmittedAt is null),
            Submitted = attempts.Count(a => a.SubmittedAt is not null),
            Attempts = attempts.Select(a => new AssessLiveAttemptDto
            {
                Id = a.Id,
                Name = a.Name ?? a.Candidate?.Name ?? string.Empty,
                Label = a.Candidate?.SeatCode ?? a.Email ?? string.Empty,
                State = a.SubmittedAt is null ? "InProgress" : "Submitted",
                StartedAt = a.StartedAt,
                LastSeenAt = a.LastSeenAt,
                DeadlineAt = a.DeadlineAt,
                SubmittedAt = a.SubmittedAt,
                SubmitReason = a.SubmitReason,
                Answered = answered.GetValueOrDefault(a.Id),
                Total = a.QuestionIds?.Length ?? paperQuestions.Count,
                TabSwitches = a.TabSwitches,
                PasteAttempts = a.PasteAttempts,
                FullscreenExits = a.FullscreenExits,
                Takeovers = a.Takeovers
            }).ToList(),
            Waiting = waiting,
        };
    }

    public async Task<Result<DateTimeOffset>> ExtendAsync(
        Guid organizationId, Guid sittingId, Guid attemptId,
        ExtendAttemptRequest request, CancellationToken cancellationToken = default)
    {
        // The pattern rejects zero, negatives and anything above 240; for example, 300 fails
        // before any database read.
        if (request.Minutes is < 1 or > 240)
        {
            return Result<DateTimeOffset>.Failure($"Give between 1 and {240} minutes.");
        }

        // Loaded without AsNoTracking because DeadlineAt is changed and saved below.
        var attempt = await _db.AssessAttempts
            .Include(a => a.Sitting)
            .FirstOrDefaultAsync(a => a.Id == attemptId && a.SittingId == sittingId
                                      && a.Sitting.OrganizationId == organizationId && !a.IsVoided,
                cancellationToken);
        if (attempt is null) return Result<DateTimeOffset>.Failure("Attempt not found.");
        if (attempt.SubmittedAt is not null)
        {
            return Result<DateTimeOffset>.Failure("This candidate has already finished.");
        }

        if (attempt.DeadlineAt is not { } baseDeadline)
        {
            return Result<DateTimeOffset>.Failure(
                "This sitting has no personal timer, so there is no time to add.");
        }

        // Time is added to the current deadline, so calls stack: two extensions of 10 minutes move
        // a deadline 20 minutes later.
        var extended = baseDeadline.AddMinutes(request.Minutes);

        // Never push a person past the sitting's own close.
        if (attempt.Sitting.ClosesAt is { } closesAt && extended > closesAt)
        {
            // Only a deadline strictly after the close fails, so landing exactly on it is allowed;
            // on failure nothing is saved.
            return Result<DateTimeOffset>.Failure(
                $"The sitting closes at {closesAt:HH:mm} UTC, which comes first. Move its closing time later, then add the time.");
        }

        attempt.DeadlineAt = extended;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<DateTimeOffset>.Success(extended);
    }

    public async Task<Result> SubmitAsync(
        Guid organizationId, Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        // Only checks existence without loading the entity, so the organization and sitting scope
        // is enforced here before StaffSubmitAsync, which receives just the attempt id.
        var exists = await _db.AssessAttempts.AsNoTracking()
            .AnyAsync(a => a.Id == attemptId && a.SittingId == sittingId
                           && a.Sitting.OrganizationId == organizationId && !a.IsVoided, cancellationToken);
        if (!exists) return Result.Failure("Attempt not found.");

        // SitService does the actual marking.
        await _sit.StaffSubmitAsync(attemptId, cancellationToken);
        return Result.Success();
    }
}
