using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>The attempt itself: what is dealt, what the page is shown, and handing in.</summary>
public partial class AssessSitService
{
    /// <summary>The lock one attempt's answer writes and totals are kept under.</summary>
    public static string AttemptLockKey(Guid attemptId) => $"assess-attempt:{attemptId}";

    /// <summary>Whether a question was dealt to this attempt; an attempt with no stored subset has the whole paper.</summary>
    public static bool InScope(AssessAttempt attempt, Guid questionId) =>
        attempt.QuestionIds is not { Length: > 0 } dealt || dealt.Contains(questionId);

    /// <summary>
    /// How many questions one candidate is dealt from a pool with these categories: every question
    /// unless the sitting sets a number, and with a draw per category that number from each.
    /// </summary>
    public static int DrawSize(AssessSitting sitting, IReadOnlyList<string?> categories)
    {
        if (sitting.QuestionsPerCandidate is not { } per || per <= 0) return categories.Count;
        return sitting.DrawPerCategory
            ? categories.GroupBy(c => c ?? string.Empty).Sum(g => Math.Min(per, g.Count()))
            : Math.Min(per, categories.Count);
    }

    /// <summary>The questions one candidate is dealt, in paper order. Questions sharing a group are dealt together.</summary>
    private static List<DrawCandidate> Draw(AssessSitting sitting, List<DrawCandidate> pool)
    {
        if (DrawSize(sitting, pool.Select(q => (string?)q.Category).ToList()) >= pool.Count)
            return pool.OrderBy(q => q.SortOrder).ToList();

        var per = sitting.QuestionsPerCandidate!.Value;
        var buckets = sitting.DrawPerCategory
            ? pool.GroupBy(q => q.Category).Select(g => g.ToList()).ToList()
            : [pool];
        var drawn = new List<DrawCandidate>();
        foreach (var bucket in buckets)
        {
            var units = bucket.GroupBy(q => q.GroupId ?? q.Id).Select(g => g.ToList())
                .OrderBy(_ => Random.Shared.Next()).ToList();
            var taken = 0;
            foreach (var unit in units.TakeWhile(_ => taken < per))
            {
                drawn.AddRange(unit);
                taken += unit.Count;
            }
        }
        return drawn.OrderBy(q => q.SortOrder).ToList();
    }

    /// <summary>A typed answer as it is compared: trimmed, lower-cased, with runs of space as one.</summary>
    public static string Normalise(string text) => Whitespace().Replace(text.Trim(), " ").ToLowerInvariant();

    private static string? MessageFor(AssessSitting sitting) =>
        sitting.CompletionMessage ?? sitting.Paper?.CompletionMessage;

    public async Task<SitOutcome<SitCheckResultDto>> CheckAsync(SitRef reference, SitCheckRequest request,
        string? ipAddress = null, CancellationToken cancellationToken = default)
    {
        var sitting = await FindSittingAsync(reference, track: false, cancellationToken);
        if (sitting is null || sitting.Status == AssessSittingStatus.Draft)
            return SitOutcome<SitCheckResultDto>.Fail(404, "This sitting is not available. Check the address, or ask the person who shared it.");

        var (candidate, student, attempt, refused) = await IdentifyAsync(
            sitting, request.Code, request.AdmissionNumber, request.DateOfBirth, ipAddress, cancellationToken);
        if (refused is not null)
            return SitOutcome<SitCheckResultDto>.Fail(refused.Value.Status, refused.Value.Error);

        // A candidate coming back to an attempt is not asked for anything again.
        return SitOutcome<SitCheckResultDto>.Success(new SitCheckResultDto
        {
            GreetingName = student?.FirstName ?? candidate?.Name,
            NeedsName = attempt is null && student is null && sitting.CollectName && sitting.NameRequired
                && string.IsNullOrWhiteSpace(candidate?.Name),
            NeedsEmail = attempt is null && sitting.CollectEmail && sitting.EmailRequired
                && string.IsNullOrWhiteSpace(candidate?.Email),
            HasAttempt = attempt is not null,
            Submitted = attempt?.SubmittedAt is not null,
        });
    }

    /// <summary>Hands in an open attempt whose time is up. The caller saves.</summary>
    private async Task FinishIfDueAsync(AssessAttempt attempt, CancellationToken cancellationToken)
    {
        // A few seconds' grace lets a save that left the page before the deadline still land.
        if (attempt.SubmittedAt is null && !attempt.AwaitingPayment
            && attempt.DeadlineAt is { } deadline && DateTimeOffset.UtcNow >= deadline + SaveGrace)
        {
            await SubmitAttemptAsync(attempt, "Timeout", cancellationToken);
        }
    }

    /// <summary>
    /// Hands an attempt in and marks what can be marked; open answers wait for a person. The caller
    /// saves. False when the attempt had already been handed in.
    /// </summary>
    private async Task<bool> SubmitAttemptAsync(AssessAttempt attempt, string reason, CancellationToken cancellationToken,
        List<SitAnswerInput>? answers = null)
    {
        if (attempt.SubmittedAt is not null) return false;

        if (answers is { Count: > 0 })
        {
            await UpsertAnswersAsync(attempt, answers, cancellationToken);
            await _db.SaveChangesAsync(cancellationToken);
        }

        var survey = await _db.AssessPapers.AsNoTracking()
            .Where(p => p.Id == attempt.Sitting.PaperId).Select(p => p.Kind)
            .FirstOrDefaultAsync(cancellationToken) == AssessFormKind.Survey;
        // A survey has no right answers, so nothing in it is marked.
        if (!survey)
        {
            var questions = (await _db.AssessQuestions.AsNoTracking()
                    .Where(q => q.PaperId == attempt.Sitting.PaperId)
                    .ToListAsync(cancellationToken))
                .Where(q => InScope(attempt, q.Id))
                .ToDictionary(q => q.Id);
            var given = (await _db.AssessAnswers.Where(a => a.AttemptId == attempt.Id).ToListAsync(cancellationToken))
                .Where(a => questions.ContainsKey(a.QuestionId))
                .ToList();
            foreach (var answer in given)
            {
                var mark = AssessMarking.Mark(questions[answer.QuestionId], answer);
                answer.AwardedMarks = mark.Awarded;
                answer.IsCorrect = mark.IsCorrect;
                answer.NeedsMarking = mark.NeedsMarking;
            }
            attempt.Score = Math.Max(0, given.Sum(a => a.AwardedMarks ?? 0));
            attempt.PendingMarking = given.Count(a => a.NeedsMarking);
        }

        attempt.SubmittedAt = DateTimeOffset.UtcNow;
        attempt.SubmitReason = reason;
        attempt.UpdatedAt = attempt.SubmittedAt;
        return true;
    }

    /// <summary>
    /// How many required questions this attempt still has to answer. A question a condition hides,
    /// or one after an answer that ends the form, is not asked.
    /// </summary>
    private async Task<int> MissingRequiredAsync(AssessAttempt attempt, CancellationToken cancellationToken)
    {
        var paper = await _db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == attempt.Sitting.PaperId)
            .OrderBy(q => q.SortOrder)
            .ToListAsync(cancellationToken);
        var answers = await _db.AssessAnswers.AsNoTracking()
            .Where(a => a.AttemptId == attempt.Id)
            .ToDictionaryAsync(a => a.QuestionId, cancellationToken);

        var missing = 0;
        foreach (var q in paper)
        {
            if (!InScope(attempt, q.Id) || !Shown(q, paper, answers)) continue;
            answers.TryGetValue(q.Id, out var a);
            var answered = a is not null && (a.SelectedOptionIndex is not null || !string.IsNullOrWhiteSpace(a.Text));
            if (q.IsRequired && !answered) missing++;
            if (answered && Chosen(q, a!).Intersect(AssessMarking.ParseList(q.EndsFormOnOptionIndexes)).Any()) break;
        }
        return missing;
    }

    /// <summary>Whether a conditional question is shown, from the answer to the question it depends on.</summary>
    private static bool Shown(AssessQuestion q, List<AssessQuestion> paper, Dictionary<Guid, AssessAnswer> answers)
    {
        if (q.ShowIfPosition is not { } position) return true;
        if (position < 0 || position >= paper.Count) return false;
        var trigger = paper[position];
        if (!answers.TryGetValue(trigger.Id, out var given)) return false;
        var wanted = AssessMarking.ParseList(q.ShowIfOptionIndexes);
        if (q.ShowIfOptionIndex is { } one) wanted.Add(one);
        return Chosen(trigger, given).Intersect(wanted).Any();
    }

    /// <summary>The option indexes an answer picked: one for a choice, any number for tick boxes.</summary>
    private static List<int> Chosen(AssessQuestion q, AssessAnswer a) =>
        q.Type == AssessQuestionType.Checkboxes
            ? AssessMarking.ParseList(a.Text)
            : a.SelectedOptionIndex is { } index ? [index] : [];

    /// <summary>
    /// What the candidate's page shows: the form while it is being filled in, the result once it
    /// is in. The order of questions and options is the same on every load of one attempt.
    /// </summary>
    private async Task<SitAttemptDto> BuildStateAsync(AssessAttempt attempt, CancellationToken cancellationToken,
        bool includeAnswers = true)
    {
        var sitting = await _db.AssessSittings.AsNoTracking()
            .Include(s => s.Organization).Include(s => s.Paper)
            .FirstAsync(s => s.Id == attempt.SittingId, cancellationToken);
        var paper = await _db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId)
            .OrderBy(q => q.SortOrder)
            .ToListAsync(cancellationToken);
        var questions = paper.Where(q => InScope(attempt, q.Id)).ToList();
        var answers = await _db.AssessAnswers.AsNoTracking()
            .Where(a => a.AttemptId == attempt.Id)
            .ToListAsync(cancellationToken);
        var submitted = attempt.SubmittedAt is not null;
        var (logoUrl, bannerUrl) = await HeaderAsync(sitting, cancellationToken);

        return new SitAttemptDto
        {
            Title = sitting.Title,
            OrganisationName = sitting.Organization!.Name,
            FormKind = sitting.Paper!.Kind.ToString(),
            State = submitted ? "Submitted" : attempt.AwaitingPayment ? "AwaitingPayment" : "InProgress",
            AutoSave = sitting.AutoSave,
            ShowMarks = sitting.ShowMarks,
            NavigationMode = sitting.NavigationMode.ToString(),
            LogoUrl = logoUrl,
            BannerUrl = bannerUrl,
            BrandColor = await BrandColorAsync(sitting.Organization, cancellationToken),
            AllowResume = sitting.AllowResume,
            Payment = (await PaymentInfoAsync(sitting, cancellationToken))!,
            SubmitReason = attempt.SubmitReason,
            ServerNow = DateTimeOffset.UtcNow,
            DeadlineAt = attempt.DeadlineAt,
            TotalSeconds = sitting.DurationMinutes is > 0 ? sitting.DurationMinutes * 60 : null,
            RequireFullscreen = sitting.RequireFullscreen,
            BlockCopyPaste = sitting.BlockCopyPaste,
            ShowQuestionNumbers = sitting.ShowQuestionNumbers,
            ShowTimer = sitting.ShowTimer,
            ShowProgressBar = sitting.ShowProgressBar,
            MaxTabSwitches = sitting.MaxTabSwitches,
            TabSwitches = attempt.TabSwitches,
            Instructions = sitting.Paper.Instructions,
            Result = submitted ? BuildResult(sitting, attempt, questions, answers) : null,
            // The questions go out only while the form is being filled in.
            Questions = submitted ? [] : SitQuestions(sitting, attempt, paper, questions),
            Answers = submitted || !includeAnswers
                ? []
                : answers.Select(a => new SitSavedAnswerDto
                {
                    QuestionId = a.QuestionId,
                    SelectedOptionIndex = a.SelectedOptionIndex,
                    Text = a.Text,
                }).ToList(),
        };
    }

    /// <summary>The dealt questions as the page shows them, shuffled when the sitting asks, the same way each time for one attempt.</summary>
    private static List<SitQuestionDto> SitQuestions(AssessSitting sitting, AssessAttempt attempt,
        List<AssessQuestion> paper, List<AssessQuestion> questions)
    {
        var random = new Random(attempt.Id.GetHashCode());
        IEnumerable<AssessQuestion> ordered = questions;
        if (sitting.ShuffleQuestions)
        {
            // A group keeps together: its questions share one place in the shuffle.
            var keys = new Dictionary<Guid, int>();
            foreach (var q in questions) keys.TryAdd(q.GroupId ?? q.Id, random.Next());
            ordered = questions.OrderBy(q => keys[q.GroupId ?? q.Id]).ThenBy(q => q.SortOrder);
        }

        return ordered.Select(q =>
        {
            var options = q.Options.Select((text, index) => new SitOptionDto { Index = index, Text = text }).ToList();
            if (sitting.ShuffleOptions && q.Type is AssessQuestionType.MultipleChoice or AssessQuestionType.Checkboxes)
                options = options.OrderBy(_ => random.Next()).ToList();
            return new SitQuestionDto
            {
                Id = q.Id,
                Type = q.Type.ToString(),
                Text = q.Text,
                Options = options,
                MatchOptions = q.MatchTargets.Select((text, index) => new SitOptionDto { Index = index, Text = text }).ToList(),
                Marks = q.Marks,
                IsRequired = q.IsRequired,
                SectionTitle = q.SectionTitle,
                GroupId = q.GroupId,
                GroupTitle = q.GroupTitle,
                GroupInstructions = q.GroupInstructions,
                ImageUrl = q.ImageUrl,
                ShowIfQuestionId = q.ShowIfPosition is { } position && position >= 0 && position < paper.Count
                    ? paper[position].Id
                    : null,
                ShowIfOptionIndex = q.ShowIfOptionIndex,
                ShowIfOptionIndexes = AssessMarking.ParseList(q.ShowIfOptionIndexes),
                EndsFormOnOptionIndexes = AssessMarking.ParseList(q.EndsFormOnOptionIndexes),
                AsDropdown = q.AsDropdown,
            };
        }).ToList();
    }
}
