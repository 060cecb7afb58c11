using System.Net.Mail;
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RalleTo.Application.Admin;
using RalleTo.Application.Assess.Reports;
using RalleTo.Application.Common;
using RalleTo.Application.Reports;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Infrastructure.Data;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    private async Task WriteResultAsync(AssessAttempt attempt, DateTimeOffset completedAt, CancellationToken cancellationToken)
    {
        SitAttemptDto view = await ViewAsync(attempt, light: false, cancellationToken);

        List<SitReviewDto> review = new();

        // With the score hidden, the review stays empty, so the stored result holds no
        // per-question answers or corrections.
        if (!view.ScoreHidden)
        {
            await using SchoolContext scope = _schoolContexts.Create();

            List<AssessQuestion> all = await scope.AssessQuestions.AsNoTracking()
                .Where(q => q.PaperId == attempt.Sitting.PaperId)
                .OrderBy(q => q.SortOrder)
                .ToListAsync(cancellationToken);

            // Throws on a duplicate QuestionId, so an attempt must hold at most one answer per
            // question.
            Dictionary<Guid, AssessAnswer> byQuestion = attempt.Answers.ToDictionary(a => a.QuestionId);

            review = all
                .Select(q =>
                {
                    // Questions left unanswered still appear in the review, with zero awarded and
                    // the incorrect feedback.
                    byQuestion.TryGetValue(q.Id, out AssessAnswer? a);

                    return new SitReviewDto
                    {
                        QuestionId = q.Id,
                        Text = RichText.Plain(q.Text),
                        Type = q.Type.ToString(),
                        Marks = q.Marks,
                        Awarded = a?.AwardedMarks ?? 0m,
                        YourAnswer = AssessAnswerText.Given(q, a),
                        CorrectAnswer = AssessAnswerText.Correct(q),
                        Explanation = q.Explanation,
                        Feedback = a?.IsCorrect == true ? q.CorrectFeedback : q.IncorrectFeedback
                    };
                })
                .ToList();
        }

        AssessResultDto result = new()
        {
            TotalMarks = view.TotalMarks,
            Score = view.Score,
            Percentage = view.Percentage,
            Passed = view.Passed,
            TimerHidden = view.TimerHidden,
            ScoreHidden = view.ScoreHidden,
            Review = review
        };

        attempt.Status = AssessAttemptStatus.Completed;
        attempt.CompletedAt = completedAt;
        attempt.ResultJson = JsonSerializer.Serialize(result, RichText.Json);
        // Records whether the score was set to be hidden after some point. This is separate from
        // ScoreHidden, which says whether it is hidden right now.
        attempt.ScoreHiddenSnapshot = view.ScoreHiddenAfter is not null;
        attempt.LiveTotalSnapshot = view.TotalMarks;
        attempt.LivePercentageSnapshot = view.Percentage;

        // Only a sitting that is not a trial and whose attempt came from a different school is
        // charged to that originating school; an attempt sat in its own school never reaches this
        // block.
        if (attempt.OriginId is { } originId && attempt.OrganizationId != originId && !attempt.Sitting.IsTrial)
        {
            await using SchoolContext origin = _schoolContexts.CreateFor(originId);

            // A seat counts as still sitting while any in-progress attempt exists for it in the
            // originating school, matched by candidate when there is one, otherwise by sitting and
            // pupil. The usage is revoked and one sitting drawn down only when none remains.
            bool stillSitting = attempt.CandidateId is { } seat
                ? await origin.AssessAttempts.AnyAsync(
                    a => a.CandidateId == seat && a.Status == AssessAttemptStatus.InProgress, cancellationToken)
                : await origin.AssessAttempts.AnyAsync(
                    a => a.SittingId == attempt.SittingId
                         && a.StudentId == attempt.StudentId
                         && a.Status == AssessAttemptStatus.InProgress, cancellationToken);

            if (!stillSitting)
            {
                await RevokeUsageAsync(origin, attempt, cancellationToken);
                await origin.DrawDownAsync(origin.FeatureKeys.AssessSittings, 1, null, cancellationToken);
            }

            // Saved in every case, so changes tracked by the origin context are written even when
            // nothing was drawn down.
            await origin.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task<SitOutcome<SitEnterResultDto>> EnterAsync(Guid attemptId, SitEnterRequest request, CancellationToken cancellationToken = default)
    {
        Guid? candidateId = _seatIsMine ? _candidate.CandidateId(_sitting.Paper) : null;
        Guid? studentId = _seatIsMine ? _student.StudentId : null;

        AssessAttempt? attempt = null;

        // A registered seat is matched by candidate alone, while an open entry is matched by
        // sitting and pupil. Voided attempts are ignored, so a voided attempt lets the same seat
        // start afresh.
        if (candidateId is { } seat)
        {
            attempt = await _db.AssessAttempts
                .FirstOrDefaultAsync(a => a.CandidateId == seat && !a.IsVoided, cancellationToken);
        }
        else if (studentId is { } pupil)
        {
            attempt = await _db.AssessAttempts
                .FirstOrDefaultAsync(a => a.SittingId == _sitting.Id && a.StudentId == pupil && !a.IsVoided, cancellationToken);
        }

        // Re-entering reuses the attempt with a fresh token for this tab, and no room check or
        // seat charge is made.
        if (attempt is not null)
        {
            SitEnterResultDto existing = await IssueTokenAsync(attempt, request.TabId, cancellationToken);

            return SitOutcome<SitEnterResultDto>.Success(existing);
        }

        // Room is checked and a pack seat is taken only for attempts without a registered
        // candidate. A blocked entry returns 409 with the reason.
        if (candidateId is null)
        {
            string? blocked = await CheckRoomAsync(_sitting, cancellationToken);

            if (blocked is not null) return SitOutcome<SitEnterResultDto>.Fail(409, blocked);

            await TakePackSeatIfNeededAsync(_sitting, cancellationToken);
        }

        if (candidateId is { } seatId)
        {
            // FirstAsync throws when the seat id no longer has a register row.
            AssessCandidate occupant = await _db.AssessCandidates.FirstAsync(c => c.Id == seatId, cancellationToken);

            // Complete a missing name or email on the register from the identity given for this sit.
            if (string.IsNullOrWhiteSpace(occupant.Name) && _identity.Name is not null) occupant.Name = _identity.Name;

            if (string.IsNullOrWhiteSpace(occupant.Email) && _identity.Email is not null) occupant.Email = _identity.Email;
        }

        List<DrawCandidate> all = await _db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == _sitting.PaperId)
            .Select(q => new DrawCandidate(
                q.Id,
                q.Marks,
                q.SortOrder,
                q.Category,
                q.GroupId))
            .ToListAsync(cancellationToken);

        List<DrawCandidate> drawn = Draw(_sitting, all);

        // Stored null when the sample was the whole paper.
        Guid[]? subset = drawn.Count < all.Count ? drawn.Select(q => q.Id).ToArray() : null;

        // Max score covers only the drawn sample. For example, drawing 3 questions worth 2, 2 and
        // 5 gives 9 whatever the paper's full total is.
        decimal maxScore = drawn.Sum(q => q.Marks);
        DateTimeOffset? deadline = DeadlineFor(_sitting, _now);

        attempt = new AssessAttempt
        {
            SittingId = _sitting.Id,
            CandidateId = candidateId,
            StudentId = studentId,
            Name = _identity.Name,
            Email = _identity.Email,

            StartedAt = _now,
            DeadlineAt = deadline,
            MaxScore = maxScore,
            QuestionIds = subset,
            IpAddress = request.IpAddress
        };

        int i = 0;

        foreach ((string Label, string Value) d in _identity.Details)
        {
            attempt.Details.Add(new AssessAttemptDetail
            {
                SortOrder = i++,
                Label = d.Label,
                Value = d.Value
            });
        }

        // Only the hash is stored, so the plain token in the response is the one copy the pupil
        // gets.
        string token = NewToken();

        attempt.TokenHash = SecureCodeGenerator.Hash(token);
        attempt.ActiveTabId = request.TabId;
        attempt.LastSeenAt = _now;

        _db.AssessAttempts.Add(attempt);
        await _db.SaveChangesAsync(cancellationToken);

        return SitOutcome<SitEnterResultDto>.Success(new SitEnterResultDto { Token = token });
    }
}
