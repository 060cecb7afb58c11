/*
 * Builds an organisation's view of one sitting's results: a row per attempt, statistics per
 * question, a ten-band score distribution, PDF reports shaped from those, manual marking of single
 * answers, and voiding an attempt so it can be retaken. Each public method, directly or through
 * another, resolves the sitting with FindAsync, so a sitting outside the organisation or
 * soft-deleted reads as not found. ResultsAsync and AttemptAsync call sit.FinalizeDueAsync before
 * reading attempts. The two report PDFs first check the plan's ExcelExport entitlement, then reuse
 * ResultsAsync or AttemptAsync and reshape their DTOs into report models. MarkAsync writes one
 * mark and recounts the attempt's totals under a per-attempt lock, then returns a review rebuilt
 * by BuildReviewAsync.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessResultsService(IApplicationDbContext db, IAssessSitService sit) : IAssessResultsService
{
    /// <summary>
    /// Untracked read with Paper included, because callers read Paper.Kind, Paper.Title and
    /// PaperId; the organisation and DeletedAt filters are what keep every operation inside the
    /// caller's organisation.
    /// </summary>
    private Task<AssessSitting?> FindAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken) =>
        db.AssessSittings.AsNoTracking().Include(s => s.Paper)
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt == null, cancellationToken);

    /// <summary>
    /// The ExcelExport flag gates both PDF report downloads here, and ResultsAsync echoes it back
    /// as ExportEnabled.
    /// </summary>
    private async Task<bool> ExportEnabledAsync(Guid organizationId, CancellationToken cancellationToken) =>
        (await AssessEntitlements.ForAsync(db, organizationId, cancellationToken)).ExcelExport;

    public async Task<Result<byte[]>> CertificatePdfAsync(Guid organizationId, Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        // No entitlement check on certificates; the sitting lookup only confirms the sitting
        // belongs to this organisation before the certificate is fetched by sitting and attempt
        // ids.
        if (await FindAsync(organizationId, sittingId, cancellationToken) == null)
            return Result<byte[]>.Failure("Sitting not found.");

        var pdf = await sit.CertificateForAsync(sittingId, attemptId, cancellationToken);
        // A null from the sit service means no certificate exists for the attempt, and the message
        // covers both reasons a candidate may lack one.
        return pdf == null
            ? Result<byte[]>.Failure("This candidate has no certificate. The sitting may not give one, or they did not reach the pass mark.")
            : Result<byte[]>.Success(pdf);
    }

    public async Task<Result<byte[]>> AttemptPdfAsync(Guid organizationId, Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        // The plan check comes before any lookup, so a plan without downloads gets this message
        // even for an unknown sitting.
        if (!await ExportEnabledAsync(organizationId, cancellationToken))
            return Result<byte[]>.Failure("Downloads are not part of your plan.");

        var review = await AttemptAsync(organizationId, sittingId, attemptId, cancellationToken);
        // Errors from AttemptAsync, such as "Sitting not found." or "Attempt not found.", are
        // passed through unchanged.
        if (!review.Succeeded) return Result<byte[]>.Failure(review.Errors.ToArray());

        // The sitting is read again only for its paper kind; if it is gone by now the
        // null-conditional gives null, which is not Survey, so isSurvey is false.
        var isSurvey = (await FindAsync(organizationId, sittingId, cancellationToken))?.Paper.Kind == AssessFormKind.Survey;
        var organisation = await db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;

        var attempt = review.Data!.Attempt;
        // For a survey the correct answers and marks are left blank; otherwise each answer shows
        // "To mark" while pending, or awarded of available marks with a missing award counted as
        // 0.
        var model = new EvvoRix.Reports.AssessCandidateResultModel
        {
            OrganisationName = organisation,
            SittingTitle = review.Data.SittingTitle,
            CandidateName = attempt.Name,
            Email = attempt.Email,
            IsSurvey = isSurvey,
            SubmittedAt = attempt.SubmittedAt?.ToString("dd MMM yyyy HH:mm"),
            Score = $"{Figure(attempt.Score)} of {Figure(attempt.MaxScore)}",
            Percent = attempt.Percent is { } p ? $"{p:0.#}%" : null,
            AnswerLabel = "Their answer: ",
            Review = review.Data.Answers.Select(r => new EvvoRix.Reports.AssessCandidateResultReviewItem
            {
                Number = r.Number,
                Text = r.Text,
                YourAnswer = r.YourAnswer,
                CorrectAnswer = isSurvey ? null : r.CorrectAnswer,
                Explanation = r.Feedback,
                Marks = isSurvey ? string.Empty
                    : r.NeedsMarking ? "To mark" : $"{Figure(r.Awarded ?? 0)} of {Figure(r.Marks)}"
            }).ToList()
        };

        return Result<byte[]>.Success(EvvoRix.Reports.AssessCandidateResultPdfBuilder.Build(model));

        // Whole numbers print with no decimals and anything else with at most one decimal place.
        static string Figure(decimal n) => n % 1 == 0 ? $"{n:0}" : $"{n:0.#}";
    }

    public async Task<Result<byte[]>> ResultsPdfAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        if (!await ExportEnabledAsync(organizationId, cancellationToken))
            return Result<byte[]>.Failure("Downloads are not part of your plan.");

        var results = await ResultsAsync(organizationId, sittingId, cancellationToken);
        if (!results.Succeeded) return Result<byte[]>.Failure(results.Errors.ToArray());

        var data = results.Data!;
        var organisation = await db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId).Select(o => o.Name).FirstOrDefaultAsync(cancellationToken) ?? string.Empty;
        var isSurvey = data.FormKind == AssessFormKind.Survey.ToString();

        // Only handed-in, fully marked rows with a positive MaxScore are compared, matching the
        // attempts ResultsAsync used for its percentages and keeping the ratio below from dividing
        // by zero; "InProgress" is the status string ToRow sets for unsubmitted attempts.
        var rows = data.Rows.Where(r => r.Status != "InProgress" && r.PendingMarking == 0 && r.MaxScore > 0).ToList();
        // Ordering is stable, so on a tie both top and low take the first such row in name and
        // start-time order.
        var top = rows.OrderByDescending(r => r.Score / r.MaxScore).FirstOrDefault();
        var low = rows.OrderBy(r => r.Score / r.MaxScore).FirstOrDefault();

        var questions = data.Questions.Select(q =>
        {
            var breakdown = new List<string>();
            if (isSurvey)
            {
                // Flooring the divisor at 1 keeps a question nobody answered from dividing by
                // zero; its options then show 0%. Checkbox options can sum past 100% because one
                // answer may tick several, e.g. 3 ticks from 4 answers prints "75%".
                var answered = Math.Max(1, q.Answered);
                foreach (var option in q.OptionCounts)
                {
                    breakdown.Add($"{option.Label}: {option.Count} ({Math.Round((decimal)option.Count * 100 / answered)}%)");
                }
                // AverageRating arrives one-based from ResultsAsync, so picks of the fourth and
                // fifth options average to 4.5.
                if (q.AverageRating is { } average) breakdown.Add($"Average {average:0.#} out of 5");
                // A question with no options and no rating but with written answers gets a pointer
                // line instead of a breakdown, since those answers appear in the per-response
                // section.
                if (q.OptionCounts.Count == 0 && q.AverageRating == null && q.TextAnswers.Count > 0)
                    breakdown.Add("Written answers are listed under every response.");
            }
            return new EvvoRix.Reports.AssessResultsPdfQuestion
            {
                Number = q.Number,
                Text = RichText.Plain(q.Text),
                Answered = q.Answered,
                Skipped = q.Skipped,
                MarksEarned = q.PercentOfMarks is { } pm ? $"{pm:0.#}%" : null,
                MostPickedWrong = isSurvey ? null : q.OptionCounts
                    .Where(o => !o.IsCorrect && o.Count > 0)
                    .OrderByDescending(o => o.Count)
                    .Select(o => q.Answered > 0 ? $"{o.Label} ({Math.Round((decimal)o.Count * 100 / q.Answered)}%)" : null)
                    .FirstOrDefault(),
                Breakdown = breakdown
            };
        }).ToList();

        var model = new EvvoRix.Reports.AssessResultsPdfModel
        {
            OrganisationName = organisation,
            SittingTitle = data.SittingTitle,
            FormTitle = data.PaperTitle,
            IsSurvey = isSurvey,
            TotalMarks = data.TotalMarks,
            Submitted = data.Submitted,
            InProgress = data.InProgress,
            Average = data.AveragePercent is { } avg
                ? WithScore(PercentText(data.AveragePercent), rows.Count > 0 ? rows.Average(r => r.Score) : (decimal?)null,
                    rows.Count > 0 ? rows.Average(r => r.MaxScore) : 0)
                : null,
            Highest = data.HighestPercent is { } hi ? WithScore(PercentText(data.HighestPercent), top?.Score, top?.MaxScore ?? 0) : null,
            Lowest = data.LowestPercent is { } lo ? WithScore(PercentText(data.LowestPercent), low?.Score, low?.MaxScore ?? 0) : null,
            Questions = questions,
            Rows = isSurvey ? new() : data.Rows.Select(r => new EvvoRix.Reports.AssessResultsPdfRow
            {
                Name = string.IsNullOrWhiteSpace(r.Name) ? "No name" : r.Name,
                Contact = r.Email ?? r.SeatCode,
                Score = r.Status == "InProgress" ? "Writing"
                    : r.PendingMarking > 0 ? $"{r.PendingMarking} to mark" : $"{Figure(r.Score)} of {Figure(r.MaxScore)}",
                Percent = r.Percent is { } pct ? $"{pct:0.#}" : null,
                Status = r.Status == "InProgress" ? "Still writing" : "Handed in",
                Submitted = r.SubmittedAt == null ? null : DateText(r.SubmittedAt)
            }).ToList(),
            Responses = isSurvey
                ? data.Responses.Select(r => new EvvoRix.Reports.AssessResultsPdfResponse
                {
                    Who = string.IsNullOrWhiteSpace(r.Name) ? r.Email ?? "Anonymous" : r.Email == null ? r.Name : $"{r.Name}  ({r.Email})",
                    Submitted = r.SubmittedAt == null ? null : DateText(r.SubmittedAt),
                    Answers = r.Answers
                }).ToList()
                : new(),
            ResponsesShown = isSurvey ? data.Responses.Count : null
        };

        return Result<byte[]>.Success(EvvoRix.Reports.AssessResultsPdfBuilder.Build(model));

        static string Figure(decimal n) => n % 1 == 0 ? $"{n:0}" : $"{n:0.#}";

        // One decimal with a percent sign, or "None yet" for a missing value.
        static string PercentText(decimal? n) => n.HasValue ? $"{n.Value:0.#}%" : "None yet";

        static string DateText(DateTimeOffset? t) => t?.ToString("dd MMM yyyy HH:mm") ?? string.Empty;

        // The bracketed score is added only when a score exists and the maximum is positive; a pct
        // of "72.5%" with 14.5 and 20 gives "72.5% (14.5 of 20)".
        static string WithScore(string pct, decimal? score, decimal max) =>
            score.HasValue && max > 0 ? $"{pct} ({Figure(Math.Round(score.Value, 1))} of {Figure(Math.Round(max, 1))})" : pct;
    }

    public async Task<Result<AssessResultsDto>> ResultsAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        if (sitting == null) return Result<AssessResultsDto>.Failure("Sitting not found.");

        // Runs before attempts are loaded, so any attempt state it changes is seen by the read
        // below.
        await sit.FinalizeDueAsync(sittingId, cancellationToken);

        // Details and Candidate are included because ToRow reads them; name then start time is the
        // order rows appear in.
        var attempts = await db.AssessAttempts.AsNoTracking().Include(a => a.Details).Include(a => a.Candidate)
            .Where(a => a.SittingId == sittingId).OrderBy(a => a.Name).ThenBy(a => a.StartedAt)
            .ToListAsync(cancellationToken);

        // Voided attempts only count toward Voided; everything else is built from the live list.
        var live = attempts.Where(a => !a.IsVoided).ToList();
        var submitted = live.Where(a => a.SubmittedAt != null).ToList();
        // Pending or zero-max papers are left out of the percentages, so 13 out of 20 enters as
        // 65.0 only once fully marked.
        var scored = submitted.Where(a => a.PendingMarking == 0 && a.MaxScore > 0).ToList();
        var percents = scored.Select(a => Math.Round(a.Score / a.MaxScore * 100, 1)).ToList();

        var questions = await db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId).OrderBy(q => q.SortOrder)
            .ToListAsync(cancellationToken);
        // Answers are loaded only for handed-in attempts, so drafts from candidates still writing
        // never enter the question statistics.
        var submittedIds = submitted.Select(a => a.Id).ToList();
        var answers = await db.AssessAnswers.AsNoTracking()
            .Where(a => submittedIds.Contains(a.AttemptId))
            .ToListAsync(cancellationToken);
        var byQuestion = answers.GroupBy(a => a.QuestionId).ToDictionary(g => g.Key, g => g.ToList());
        var isSurvey = sitting.Paper.Kind == AssessFormKind.Survey;

        var stats = questions.Select((q, i) =>
        {
            // A question nobody has an answer row for gets an empty list rather than a missing
            // key.
            var given = byQuestion.GetValueOrDefault(q.Id) ?? [];
            // An answer row counts as answered only with a picked option or non-blank text; a
            // blank row counts as not answered.
            var answered = given.Count(a => a.SelectedOptionIndex != null || !string.IsNullOrWhiteSpace(a.Text));
            var pending = given.Count(a => a.NeedsMarking);
            // asked counts only handed-in candidates for whom InScope is true, so a question left
            // out of a candidate's draw is neither answered nor skipped for them.
            var asked = submitted.Count(a => AssessSitService.InScope(a, q.Id));
            var skipped = Math.Max(0, asked - answered);
            var scoredAnswers = given.Where(a => !a.NeedsMarking && (a.SelectedOptionIndex != null || !string.IsNullOrWhiteSpace(a.Text))).ToList();
            // Pending answers are left out of both sides while skips count as zero-mark answers.
            // For a 4-mark question with marked awards of 4, 2 and 0 and one skip: 6 / (4 × 4) ×
            // 100 = 37.5.
            var denominator = scoredAnswers.Count + skipped;
            var percent = denominator > 0 && q.Marks > 0
                ? Math.Round(scoredAnswers.Sum(a => a.AwardedMarks ?? 0) / (denominator * q.Marks) * 100, 1)
                : (decimal?)null;

            return new AssessQuestionStatDto
            {
                QuestionId = q.Id,
                Number = i + 1,
                Text = RichText.Plain(q.Text),
                Type = q.Type.ToString(),
                Marks = q.Marks,
                Asked = asked,
                Answered = answered,
                Skipped = skipped,
                PendingMarking = pending,
                PercentOfMarks = percent,
                OptionCounts = OptionCountsFor(q, given, isSurvey),
                GridCounts = q.Type == AssessQuestionType.Grid ? GridCountsFor(q, given) : [],
                AverageRating = isSurvey && q.Type == AssessQuestionType.Rating && given.Any(a => a.SelectedOptionIndex != null)
                    ? Math.Round(given.Where(a => a.SelectedOptionIndex != null).Average(a => (decimal)(a.SelectedOptionIndex!.Value + 1)), 1)
                    : null,
                TextAnswers = isSurvey && q.Type is AssessQuestionType.ShortAnswer or AssessQuestionType.Essay
                    ? given.Where(a => !string.IsNullOrWhiteSpace(a.Text)).OrderByDescending(a => a.UpdatedAt ?? a.CreatedAt).Take(100).Select(a => a.Text!).ToList()
                    : []
            };
        }).ToList();

        // Bands run 0–9 up to 80–89 and a last band of 90–100; each band tests below the next
        // band's start, so 89.5 falls in 80–89 and 100 in the last band.
        var buckets = Enumerable.Range(0, 10).Select(i => new AssessBucketDto
        {
            From = i * 10,
            To = i == 9 ? 100 : i * 10 + 9,
            Count = percents.Count(p => i == 9 ? p >= 90 : p >= i * 10 && p < (i + 1) * 10)
        }).ToList();

        return Result<AssessResultsDto>.Success(new AssessResultsDto
        {
            SittingId = sitting.Id,
            SittingTitle = sitting.Title,
            PaperTitle = sitting.Paper.Title,
            FormKind = sitting.Paper.Kind.ToString(),
            Status = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, DateTimeOffset.UtcNow),
            TotalMarks = AssessSitService.DrawSize(sitting, questions.Select(q => q.Category).ToList()) < questions.Count && questions.Count > 0
                ? Math.Round(questions.Sum(q => q.Marks) / questions.Count * AssessSitService.DrawSize(sitting, questions.Select(q => q.Category).ToList()), 1)
                : questions.Sum(q => q.Marks),
            QuestionsPerCandidate = AssessSitService.DrawSize(sitting, questions.Select(q => q.Category).ToList()) < questions.Count
                ? AssessSitService.DrawSize(sitting, questions.Select(q => q.Category).ToList())
                : null,
            Submitted = submitted.Count,
            InProgress = live.Count - submitted.Count,
            NeedsMarking = submitted.Count(a => a.PendingMarking > 0),
            Voided = attempts.Count - live.Count,
            AveragePercent = percents.Count > 0 ? Math.Round(percents.Average(), 1) : null,
            HighestPercent = percents.Count > 0 ? percents.Max() : null,
            LowestPercent = percents.Count > 0 ? percents.Min() : null,
            CertificatePassMark = sitting.CertificateEnabled ? sitting.PassMarkPercent : null,
            ExportEnabled = await ExportEnabledAsync(organizationId, cancellationToken),
            Rows = live.Select(ToRow).ToList(),
            Questions = stats,
            Responses = isSurvey
                ? submitted.Take(500).Select(a => new AssessResponseDto
                {
                    AttemptId = a.Id,
                    Name = a.Name,
                    Email = a.Email,
                    SubmittedAt = a.SubmittedAt,
                    Answers = questions.Select(q => byQuestion.TryGetValue(q.Id, out var list) && list.FirstOrDefault(x => x.AttemptId == a.Id) is { } mine
                        ? Format(q, mine) : null).ToList()
                }).ToList() : [],
            Distribution = buckets
        });
    }

    private static string Format(AssessQuestion q, AssessAnswer a) => AssessAnswerText.Given(q, a);

    /// <summary>
    /// Reads checkbox ticks as comma-separated indexes, dropping anything that is not a
    /// non-negative number; "0, 2,x" gives 0 and 2.
    /// </summary>
    private static IEnumerable<int> Ticked(AssessAnswer a) =>
        (a.Text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(t => int.TryParse(t, out var n) ? n : -1).Where(n => n >= 0);

    /// <summary>
    /// Options are the grid's rows and MatchTargets its columns; each answer's text is parsed into
    /// one pick per row. Picks of [1, 0] count once in row 0 column 1 and once in row 1 column 0,
    /// and a shorter list adds nothing to later rows.
    /// </summary>
    private static List<AssessGridRowCountDto> GridCountsFor(AssessQuestion q, List<AssessAnswer> rows)
    {
        var picks = rows.Select(a => AssessMarking.ParseList(a.Text)).ToList();
        return q.Options.Select((row, r) => new AssessGridRowCountDto
        {
            Row = RichText.Plain(row),
            Columns = [..q.MatchTargets.Select((column, c) => new AssessOptionCountDto
            {
                Label = column,
                Count = picks.Count(p => r < p.Count && p[r] == c)
            })]
        }).ToList();
    }

    /// <summary>
    /// Only choice-type questions get option counts; every other type returns an empty list.
    /// IsCorrect is always false on a survey.
    /// </summary>
    private static List<AssessOptionCountDto> OptionCountsFor(AssessQuestion q, List<AssessAnswer> rows, bool survey)
    {
        if (q.Type is not (AssessQuestionType.MultipleChoice or AssessQuestionType.Checkboxes
            or AssessQuestionType.TrueFalse)) return [];

        return q.Options.Select((label, i) => new AssessOptionCountDto
        {
            Label = RichText.Plain(label),
            Count = q.Type == AssessQuestionType.Checkboxes
                ? rows.Count(a => Ticked(a).Contains(i))
                : rows.Count(a => a.SelectedOptionIndex == i),
            IsCorrect = !survey && (q.Type == AssessQuestionType.Checkboxes
                ? q.CorrectIndexes.Contains(i) : q.CorrectOptionIndex == i)
        }).ToList();
    }

    /// <summary>
    /// The "InProgress" and "Submitted" strings set here are what ResultsPdfAsync compares Status
    /// against.
    /// </summary>
    private static AssessResultRowDto ToRow(AssessAttempt a) => new()
    {
        AttemptId = a.Id,
        Name = a.Name,
        Email = a.Email,
        SeatCode = a.Candidate?.SeatCode,
        Details = a.Details.OrderBy(d => d.SortOrder).Select(d => new AssessResultDetailDto { Label = d.Label, Value = d.Value }).ToList(),
        Status = a.SubmittedAt == null ? "InProgress" : "Submitted",
        StartedAt = a.StartedAt,
        SubmittedAt = a.SubmittedAt,
        SubmitReason = a.SubmitReason,
        Score = a.Score,
        MaxScore = a.MaxScore,
        // A paper still waiting on the teacher has no true mark yet, because the essays and uploads it has not awarded come off at zero, and a figure
        // is left off that row until they land rather than shown short.
        Percent = a.SubmittedAt != null && a.PendingMarking == 0 && a.MaxScore > 0 ? Math.Round(a.Score / a.MaxScore * 100, 1) : (decimal?)null,
        PendingMarking = a.PendingMarking,
        TabSwitches = a.TabSwitches,
        PasteAttempts = a.PasteAttempts,
        FullscreenExits = a.FullscreenExits,
        Takeovers = a.Takeovers
    };

    public async Task<Result<AssessAttemptReviewDto>> AttemptAsync(Guid organizationId, Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        if (sitting == null) return Result<AssessAttemptReviewDto>.Failure("Sitting not found.");

        await sit.FinalizeDueAsync(sittingId, cancellationToken);
        var review = await BuildReviewAsync(sitting, attemptId, cancellationToken);
        return review == null ? Result<AssessAttemptReviewDto>.Failure("Attempt not found.") : Result<AssessAttemptReviewDto>.Success(review);
    }

    public async Task<Result<AssessAttemptReviewDto>> MarkAsync(
        Guid organizationId, Guid userId, Guid sittingId, Guid attemptId, Guid questionId,
        MarkAssessAnswerRequest request, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        // The attempt is loaded tracked and must not be voided; a missing sitting skips the query
        // and gives the same message.
        var attempt = sitting == null ? null : await db.AssessAttempts
            .FirstOrDefaultAsync(a => a.Id == attemptId && a.SittingId == sittingId && !a.IsVoided, cancellationToken);
        if (sitting == null || attempt == null) return Result<AssessAttemptReviewDto>.Failure("Attempt not found.");
        // Only handed-in papers can be marked.
        if (attempt.SubmittedAt == null) return Result<AssessAttemptReviewDto>.Failure("This candidate has not handed in yet.");

        // The question must belong to the sitting's paper, and InScope then requires it was among
        // those given to this candidate.
        var question = await db.AssessQuestions.AsNoTracking().FirstOrDefaultAsync(q => q.Id == questionId && q.PaperId == sitting.PaperId, cancellationToken);
        if (question == null) return Result<AssessAttemptReviewDto>.Failure("Question not found.");
        if (!AssessSitService.InScope(attempt, question.Id))
            return Result<AssessAttemptReviewDto>.Failure("This candidate was not given that question.");

        if (request.Marks < 0 || request.Marks > question.Marks)
            return Result<AssessAttemptReviewDto>.Failure($"Marks must be between 0 and {question.Marks}.");
        // Doubling and rounding tests for halves: 2.5 gives 5, back to 2.5, and passes; 2.3 gives
        // 4.6, rounds to 5, back to 2.5, and is refused.
        if (Math.Round(request.Marks * 2) / 2 != request.Marks)
            return Result<AssessAttemptReviewDto>.Failure("Marks go up in halves, such as 2 or 2.5.");
        // Length is checked before trimming, so surrounding whitespace counts toward the limit.
        if (request.Feedback is { Length: > 2000 })
            return Result<AssessAttemptReviewDto>.Failure("Keep the feedback to 2000 characters or fewer.");

        // The answer write and the recount of the attempt's totals run inside one locked block
        // keyed by the attempt.
        await db.ExecuteLockedAsync(AssessSitService.AttemptLockKey(attemptId), async ct =>
        {
            var locked = await db.AssessAttempts.FirstAsync(a => a.Id == attemptId, ct);
            var answer = await db.AssessAnswers.FirstOrDefaultAsync(a => a.AttemptId == attemptId && a.QuestionId == questionId, ct);
            // A question the candidate never answered has no row, so one is created to hold the
            // mark.
            if (answer == null)
            {
                answer = new AssessAnswer { AttemptId = attemptId, QuestionId = questionId };
                db.AssessAnswers.Add(answer);
            }

            answer.AwardedMarks = request.Marks;
            // Full marks mean correct for every type except essays, which keep IsCorrect null.
            answer.IsCorrect = question.Type != AssessQuestionType.Essay ? request.Marks >= question.Marks : null;
            answer.NeedsMarking = false;
            answer.Feedback = string.IsNullOrWhiteSpace(request.Feedback) ? null : request.Feedback.Trim();
            answer.MarkedByUserId = userId;
            answer.MarkedAt = DateTimeOffset.UtcNow;

            // Saved first because the recount below is an untracked database query and would not
            // see the new mark otherwise.
            await db.SaveChangesAsync(ct);

            var all = await db.AssessAnswers.AsNoTracking().Where(a => a.AttemptId == attemptId).ToListAsync(ct);
            // Score and PendingMarking are recounted from every answer row, with missing awards as
            // zero; awards of 3, 2.5 and none give 5.5.
            locked.Score = Math.Max(0, all.Sum(a => a.AwardedMarks ?? 0));
            locked.PendingMarking = all.Count(a => a.NeedsMarking);
            await db.SaveChangesAsync(ct);
        }, cancellationToken);

        // The review is rebuilt after the lock so it reflects the saved mark and totals.
        return Result<AssessAttemptReviewDto>.Success(await BuildReviewAsync(sitting, attemptId, cancellationToken));
    }

    private async Task<AssessAttemptReviewDto?> BuildReviewAsync(AssessSitting sitting, Guid attemptId, CancellationToken cancellationToken)
    {
        var attempt = await db.AssessAttempts.AsNoTracking().Include(a => a.Details).Include(a => a.Candidate)
            .FirstOrDefaultAsync(a => a.Id == attemptId && a.SittingId == sitting.Id, cancellationToken);
        if (attempt == null) return null;

        var questions = await db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId).OrderBy(q => q.SortOrder).ToListAsync(cancellationToken);
        var answers = await db.AssessAnswers.AsNoTracking().Where(a => a.AttemptId == attemptId).ToListAsync(cancellationToken);
        // ToDictionary throws on a duplicate key, so this relies on at most one answer row per
        // question for an attempt.
        var given = answers.ToDictionary(a => a.QuestionId);

        // Only questions in this candidate's draw are listed, numbered by their position among
        // those.
        var review = questions.Where(q => AssessSitService.InScope(attempt, q.Id)).Select((q, i) =>
        {
            given.TryGetValue(q.Id, out var answer);
            var upload = q.Type == AssessQuestionType.FileUpload && answer != null ? AssessSitService.ParseUpload(answer.Text) : null;
            // The attachment id is the URL's last path segment after trailing slashes are trimmed;
            // a segment that is not a GUID leaves it null.
            var attachmentId = upload != null && Guid.TryParse(upload.Value.Url.TrimEnd('/').Split('/').Last(), out var aid) ? aid : (Guid?)null;
            return new AssessAnswerReviewDto
            {
                QuestionId = q.Id,
                Number = i + 1,
                Text = RichText.Plain(q.Text),
                Type = q.Type.ToString(),
                Marks = q.Marks,
                YourAnswer = answer == null ? null : Format(q, answer),
                Awarded = answer?.AwardedMarks ?? (answer == null && attempt.SubmittedAt != null ? 0 : null),
                NeedsMarking = answer?.NeedsMarking ?? false,
                Feedback = answer?.Feedback,
                CorrectAnswer = AssessAnswerText.Correct(q),
                AttachmentId = attachmentId,
                AttachmentName = upload?.FileName
            };
        }).ToList();

        return new AssessAttemptReviewDto
        {
            Attempt = ToRow(attempt),
            SittingTitle = sitting.Title,
            Answers = review
        };
    }

    public async Task<Result> RetakeAsync(Guid organizationId, Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        var attempt = sitting == null ? null : await db.AssessAttempts.FirstOrDefaultAsync(a => a.Id == attemptId && a.SittingId == sittingId && !a.IsVoided, cancellationToken);
        if (sitting == null || attempt == null) return Result.Failure("Attempt not found.");
        // A retake is refused when the effective status is "Closed".
        if (AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, DateTimeOffset.UtcNow) == "Closed")
            return Result.Failure("This sitting is closed, so a retake cannot be sat. Reopen it or set a later closing time first.");

        // Voiding moves the attempt out of the live results into the Voided count, and its
        // TokenHash is blanked in the same save.
        attempt.IsVoided = true;
        attempt.TokenHash = string.Empty;
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
