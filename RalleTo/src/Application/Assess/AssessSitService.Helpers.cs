/*
 * Handles the candidate side of a sitting: finding sittings and attempts, entering with a token,
 * validating identity details, checking capacity and seats, saving answers and submitting.
 * Attempts are found by the hash of an opaque token, and the tab that last asked for a token owns
 * an unsubmitted attempt, which GuardAsync enforces on each page request. Most methods change
 * tracked entities through _db. StaffSubmitAsync, SubmitPaidAsync, FinalizeDueAsync, GuardAsync
 * and IssueTokenAsync save their own changes; UpsertAnswersAsync and TakePackSeatIfNeededAsync
 * leave saving to their caller.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>Assess candidates' side of a form.</summary>
public partial class AssessSitService : IAssessSitService
{
    public async Task StaffSubmitAsync(Guid attemptId, CancellationToken cancellationToken = default)
    {
        var attempt = await _db.AssessAttempts.Include(a => a.Sitting)
            .FirstOrDefaultAsync(a => a.Id == attemptId, cancellationToken);
        // Missing or already submitted attempts are a silent no-op, and so are attempts still
        // awaiting payment; those are turned in later by SubmitPaidAsync instead.
        if (attempt is null || attempt.SubmittedAt is not null || attempt.AwaitingPayment) return;

        // The "EndedByStaff" reason is passed to SubmitAttemptAsync, and nothing is persisted
        // until the SaveChangesAsync that follows.
        await SubmitAttemptAsync(attempt, "EndedByStaff", cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>Turn in a submission that was sitting awaiting payment, now the money is in.</summary>
    public async Task SubmitPaidAsync(Guid attemptId, CancellationToken cancellationToken = default)
    {
        var attempt = await _db.AssessAttempts.Include(a => a.Sitting)
            .FirstOrDefaultAsync(a => a.Id == attemptId, cancellationToken);
        if (attempt is null || attempt.SubmittedAt is not null || attempt.IsVoided) return;

        // The flag is cleared before SubmitAttemptAsync runs, so the submission it records is no
        // longer marked as awaiting payment.
        attempt.AwaitingPayment = false;
        var handedIn = await SubmitAttemptAsync(attempt, "Candidate", cancellationToken);
        // Saving comes before the confirmation, so no email goes out for a submission that failed
        // to persist.
        await _db.SaveChangesAsync(cancellationToken);

        // The confirmation waits until the submission is actually in: a paper cut off by the
        // clock is not finished, so it should not arrive sounding like it was.
        if (handedIn)
        {
            await SendConfirmationAsync(attempt, cancellationToken);
        }
    }

    /// <summary>Ends every unsubmitted submission past the sitting's deadline.</summary>
    public async Task FinalizeDueAsync(Guid sittingId, CancellationToken cancellationToken = default)
    {
        // Only unsubmitted, non-voided attempts are loaded; the Sitting is included because
        // FinishIfDueAsync works from the attempt's sitting.
        var open = await _db.AssessAttempts.Include(a => a.Sitting)
            .Where(a => a.SittingId == sittingId && a.SubmittedAt == null && !a.IsVoided)
            .ToListAsync(cancellationToken);

        foreach (var attempt in open)
        {
            // FinishIfDueAsync decides per attempt whether it is past due, so attempts still
            // within their time are loaded but left open.
            await FinishIfDueAsync(attempt, cancellationToken);
        }

        // A single save covers every attempt changed in the loop.
        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>Finds the in-progress submission a page is currently talking about.</summary>
    private async Task<(AssessAttempt? Attempt, SitOutcome<SitAttemptDto>? Failure)> GuardAsync(
        string? token, string? tabId, CancellationToken cancellationToken)
    {
        // An empty, unknown or voided token comes back as null and is answered with 401.
        var attempt = await FindAttemptAsync(token, cancellationToken);
        if (attempt is null) return (null, SitOutcome<SitAttemptDto>.Fail(401, "Enter your code again to continue."));

        // Deadline handling runs first, so an attempt the clock has just ended is returned as
        // submitted rather than rejected for the tab check.
        await FinishIfDueAsync(attempt, cancellationToken);
        // The tab check applies only while the attempt is open; a submitted attempt can be read
        // from any tab.
        if (attempt.SubmittedAt is null && attempt.ActiveTabId != tabId)
        {
            return (null, SitOutcome<SitAttemptDto>.Fail(409,
                "This paper is open in another tab or window. Use that one, or reload this page to continue here."));
        }

        // Persists anything FinishIfDueAsync changed before the caller carries on with the
        // attempt.
        await _db.SaveChangesAsync(cancellationToken);
        return (attempt, null);
    }

    public async Task<AssessAttempt?> FindAttemptAsync(string token, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;

        // The token is trimmed before hashing so stray whitespace around a pasted code still
        // matches; tokens from NewToken contain none.
        var hash = SecureCodeGenerator.Hash(token.Trim());
        return await _db.AssessAttempts.Include(a => a.Sitting)
            .FirstOrDefaultAsync(a => a.TokenHash == hash && !a.IsVoided, cancellationToken);
    }

    /// <summary>
    /// The public overload always returns a tracked sitting, so callers can change it and save.
    /// </summary>
    public Task<AssessSitting?> FindSittingAsync(SitRef reference, CancellationToken cancellationToken = default) =>
        FindSittingAsync(reference, track: true, cancellationToken);

    private async Task<AssessSitting?> FindSittingAsync(SitRef reference, bool track, CancellationToken cancellationToken)
    {
        var query = track ? _db.AssessSittings.AsQueryable() : _db.AssessSittings.AsNoTracking();
        query = query.Include(s => s.Organization).Include(s => s.Paper).Include(s => s.Fields)
            .Where(s => s.DeletedAt == null);

        AssessSitting? sitting;
        // A short id takes precedence; the organisation and sitting slugs are used only when it is
        // empty.
        if (!string.IsNullOrEmpty(reference.ShortId))
        {
            var id = reference.ShortId.ToLowerInvariant();
            sitting = await query.FirstOrDefaultAsync(s => s.ShortId == id, cancellationToken);
        }
        else
        {
            // Missing slugs become empty strings, which match only a sitting and organisation
            // whose slugs are empty.
            var org = (reference.OrganisationSlug ?? string.Empty).ToLowerInvariant();
            var slug = (reference.SittingSlug ?? string.Empty).ToLowerInvariant();
            sitting = await query.FirstOrDefaultAsync(
                s => s.Organization.Slug == org && s.Slug == slug, cancellationToken);
        }

        if (sitting is null) return null;

        var access = await AssessAccessState.EvaluateAsync(_db, sitting.Organization, DateTimeOffset.UtcNow, cancellationToken);
        // A locked organisation hides its sittings entirely, giving callers the same null as a
        // sitting that does not exist.
        return access.State == AssessAccessLevel.Locked ? null : sitting;
    }

    private async Task<SitEnterResultDto> IssueTokenAsync(AssessAttempt attempt, string tabId, CancellationToken cancellationToken)
    {
        // A fresh token replaces the stored hash each time, so any earlier token for this attempt
        // stops matching in FindAttemptAsync.
        var token = NewToken();
        attempt.TokenHash = SecureCodeGenerator.Hash(token);

        // Whoever asked for the token now owns the submission.
        if (attempt.SubmittedAt is null)
        {
            // A takeover is counted only when a different tab held the attempt: tab A entering
            // then tab B gives Takeovers 1, while A entering twice, or the first entry with no
            // tab, adds nothing.
            if (attempt.ActiveTabId is not null && attempt.ActiveTabId != tabId) attempt.Takeovers += 1;
            attempt.ActiveTabId = tabId;
        }
        attempt.LastSeenAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        // Only the plain token goes back to the caller; the database keeps just its hash.
        return new SitEnterResultDto { Token = token };
    }

    /// <summary>
    /// 32 random bytes become a 64-character uppercase hex string.
    /// </summary>
    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    private async Task<Identity> CheckDetailsAsync(AssessSitting sitting, SitEnterRequest request,
        AssessCandidate? candidate, Student? student, CancellationToken cancellationToken)
    {
        // Blank values count as not given, and given values are trimmed before any check.
        string? name = string.IsNullOrWhiteSpace(request.Name) ? null : request.Name.Trim();
        string? email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();

        if (student is not null)
        {
            // A signed-in student is who they are; whatever they sent is ignored.
            name = $"{student.FirstName} {student.LastName}".Trim();
        }
        else
        {
            // For a guest, values the candidate record already holds fill in what was not sent, so
            // a known candidate need not retype them.
            name ??= candidate?.Name;
            email ??= candidate?.Email;
            if (sitting.CollectName && sitting.NameRequired && name is null) return Invalid("Enter your name.");
            if (sitting.CollectEmail && sitting.EmailRequired && email is null) return Invalid("Enter your email.");
        }
        // Length and format checks run on the name and email from whichever source they came,
        // including a student's email sent in the request.
        if (name is { Length: > 200 }) return Invalid("That name is too long.");
        if (email is not null && (email.Length > 256 || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")))
        {
            return Invalid("Enter a valid email address.");
        }
        // When the sitting does not collect a value, the candidate record's value replaces
        // whatever was sent, after it was validated, and may be null.
        if (!sitting.CollectName && student is null) name = candidate?.Name;
        if (!sitting.CollectEmail) email = candidate?.Email;

        // Additional identifying details the organisation asked for at the start.
        var details = new List<(string Label, string Value)>();
        foreach (var field in sitting.Fields.OrderBy(f => f.SortOrder))
        {
            // Only the first entry sent for a field is read; entries for ids that are not fields
            // of this sitting are ignored.
            var provided = request.Details.FirstOrDefault(d => d.FieldId == field.Id)?.Value?.Trim() ?? string.Empty;
            if (provided.Length == 0)
            {
                // Fields are checked in SortOrder and the first missing or invalid one ends the
                // check with its message, so only one problem is reported at a time.
                if (field.IsRequired) return Invalid($"Enter your {field.Label.ToLowerInvariant()}.");
                continue;
            }

            var problem = ValidateField(field, provided);
            if (problem is not null) return Invalid(problem);
            // Details keep the label, not the field id, alongside the trimmed value.
            details.Add((field.Label, provided));
        }

        await Task.CompletedTask;
        return new Identity(name, email, details, null);
    }

    private static string? ValidateField(AssessSittingField field, string value)
    {
        switch (field.Type)
        {
            case AssessFieldType.Text:
                return value.Length > 500 ? $"{field.Label} is too long. Keep it to 500 characters or fewer." : null;

            case AssessFieldType.LongText:
                return value.Length > 2_000 ? $"{field.Label} is too long. Keep it to 2000 characters or fewer." : null;

            case AssessFieldType.Number:
                return CheckNumber(field, value);

            case AssessFieldType.Email:
                return value.Length <= 256 && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")
                    ? null
                    : $"{field.Label} is not a valid email address.";

            case AssessFieldType.Phone:
                // An optional leading plus, then 7 to 20 digits, spaces, hyphens or brackets, so
                // "+44 (0)20 123" passes and "12345" does not.
                return Regex.IsMatch(value, @"^\+?[\d\s\-()]{7,20}$")
                    ? null
                    : $"{field.Label} is not a valid phone number.";

            case AssessFieldType.Date:
                // Unlike the Number field, the date is parsed with the current culture, with no
                // fixed format.
                return DateOnly.TryParse(value, out _) ? null : $"{field.Label} is not a valid date.";

            case AssessFieldType.Dropdown:
                // The value must be found in field.Options as sent; no trimming or case folding is
                // applied beyond the earlier trim.
                return field.Options.Contains(value)
                    ? null
                    : $"Choose your {field.Label.ToLowerInvariant()} from the list.";

            // Any other field type gets the same 500-character limit as Text.
            default:
                return value.Length > 500 ? $"{field.Label} is too long." : null;
        }
    }

    private static string? CheckNumber(AssessSittingField field, string value)
    {
        // Invariant culture with NumberStyles.Number accepts a sign, a dot decimal and comma
        // thousands, so "1,000.5" reads as 1000.5 and "1000,5" fails.
        if (!decimal.TryParse(value, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var number))
        {
            return $"{field.Label} must be a number.";
        }
        // Both bounds are inclusive: with MinNumber 18, a value of 18 passes and 17.9 fails.
        if (field.MinNumber is { } min && number < min) return $"{field.Label} must be at least {min}.";
        if (field.MaxNumber is { } max && number > max) return $"{field.Label} must be at most {max}.";
        return null;
    }

    /// <summary>Whether there is room for one more candidate on this sitting.</summary>
    // The caps that would stop someone taking this form, or null when they can.
    private async Task<string?> CheckRoomAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        // Voided attempts never count toward either cap; the first cap that is reached supplies
        // the message.
        if (sitting.MaxResponses is { } limit)
        {
            var responses = await _db.AssessAttempts.CountAsync(
                a => a.SittingId == sitting.Id && !a.IsVoided, cancellationToken);
            if (responses >= limit) return "This form is no longer taking responses.";
        }

        var plan = await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken);
        if (plan.MaxCandidatesPerSitting is { } cap)
        {
            var candidates = await _db.AssessAttempts.CountAsync(
                a => a.SittingId == sitting.Id && !a.IsVoided, cancellationToken);
            if (candidates >= cap) return "This sitting is full. Ask whoever runs it for help.";
        }

        // Every submission past the allowance costs a seat from a pack. Once the included seats
        // are used and the packs are empty there is no room.
        if (plan.SeatsCapped
            && await AssessCandidateService.SeatsUsedThisMonthAsync(_db, sitting.OrganizationId, cancellationToken)
                >= plan.IncludedSeatsPerMonth
            && await AssessSeatPackLedger.SeatsLeftAsync(_db, sitting.OrganizationId, cancellationToken) <= 0)
        {
            return "This organisation has used all its seats for the month. Ask whoever runs it for help.";
        }
        return null;
    }

    /// <summary>Records the pack seat a submission is about to cost, if this one is over the allowance.</summary>
    private async Task TakePackSeatIfNeededAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        var plan = await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken);
        // Organisations without a seat cap never take pack seats.
        if (!plan.SeatsCapped) return;

        var used = await AssessCandidateService.SeatsUsedThisMonthAsync(_db, sitting.OrganizationId, cancellationToken);
        // The usage count is read before this submission is added, with one more seat requested; a
        // seat is taken from a pack only when Overflow reports a cost.
        var cost = AssessSeatPackLedger.Overflow(used, plan.IncludedSeatsPerMonth, 1);
        if (cost > 0) await AssessSeatPackLedger.TakeAsync(_db, sitting.OrganizationId, 1, cancellationToken);
    }

    private async Task UpsertAnswersAsync(AssessAttempt attempt, List<SitAnswerInput> inputs, CancellationToken cancellationToken)
    {
        // An empty batch returns before any database work.
        if (inputs.Count == 0) return;

        // Questions are loaded untracked and filtered by InScope for this attempt, so answers to
        // questions outside its scope are dropped below.
        var questions = (await _db.AssessQuestions.AsNoTracking()
                .Where(q => q.PaperId == attempt.Sitting.PaperId)
                .ToListAsync(cancellationToken))
            .Where(q => InScope(attempt, q.Id))
            .ToDictionary(q => q.Id);

        var existing = await _db.AssessAnswers.Where(a => a.AttemptId == attempt.Id)
            .ToDictionaryAsync(a => a.QuestionId, cancellationToken);

        // When a batch holds several entries for one question, only the last one is applied.
        foreach (var input in inputs.GroupBy(i => i.QuestionId).Select(g => g.Last()))
        {
            if (!questions.TryGetValue(input.QuestionId, out var question)) continue;

            int? selected = null;
            string? text = null;

            switch (question.Type)
            {
                case AssessQuestionType.MultipleChoice:
                case AssessQuestionType.TrueFalse:
                case AssessQuestionType.Rating:
                    // An index outside the question's options leaves selected null, which clears
                    // any stored choice.
                    if (input.SelectedOptionIndex is { } choice && choice >= 0 && choice < question.Options.Length)
                    {
                        selected = choice;
                    }
                    break;

                case AssessQuestionType.Checkboxes:
                    // Entries are split on commas, with non-numbers and out-of-range indexes
                    // dropped, then de-duplicated and sorted: " 2,0,0,x,9" with four options is
                    // stored as "0,2".
                    var ticked = (input.Text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(t => int.TryParse(t, out var n) ? n : -1)
                        .Where(n => n >= 0 && n < question.Options.Length)
                        .Distinct()
                        .Order()
                        .ToList();
                    text = ticked.Count == 0 ? null : string.Join(',', ticked);
                    break;

                case AssessQuestionType.Number:
                    // A number is stored without stray spaces or a trailing dot, so what comes back
                    // out is always the same shape whatever was typed.
                    text = decimal.TryParse(input.Text, System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out var number)
                        ? number.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)
                        : null;
                    break;

                case AssessQuestionType.Date:
                    // The same shape every time.
                    text = DateOnly.TryParseExact(input.Text, "yyyy-MM-dd", out var date)
                        ? date.ToString("yyyy-MM-dd")
                        : null;
                    break;

                case AssessQuestionType.Grid:
                {
                    // One entry per row: a column index, or -1 for a row left blank. Nothing is
                    // recorded unless at least one row is answered.
                    var marks = AssessMarking.ParseList(input.Text);
                    // There must be one entry per row (Options) and each below the column count
                    // (MatchTargets); values under -1 are stored as -1, so with three rows
                    // "2,-5,0" is stored as "2,-1,0" while "-1,-1,-1" is not recorded.
                    text = marks.Count != question.Options.Length || !marks.All(i => i < question.MatchTargets.Length)
                             || !marks.Any(i => i >= 0)
                        ? null
                        : string.Join(',', marks.Select(i => Math.Max(i, -1)));
                    break;
                }

                case AssessQuestionType.FileUpload:
                    // The file itself is stored apart; the answer is just which file. An empty reference
                    // clears it again.
                    text = string.IsNullOrWhiteSpace(input.Text)
                        ? null
                        : existing.TryGetValue(question.Id, out var held) ? held.Text : null;
                    break;

                case AssessQuestionType.Time:
                    // Only 24-hour "HH:mm" is accepted, so "9:30" fails where "09:30" passes.
                    text = TimeOnly.TryParseExact(input.Text, "HH:mm", out var at)
                        ? at.ToString("HH:mm")
                        : null;
                    break;

                case AssessQuestionType.Ordering:
                {
                    // One entry per item: which of the options should come in that position. Only
                    // recorded once every option has a place, so a half-ordered list reads as unanswered.
                    var order = AssessMarking.ParseList(input.Text);
                    // The list must be a full permutation of the option indexes: with three
                    // options, "2,0,1" is stored, while "2,2,1" or "2,0" is not.
                    text = order.Count == question.Options.Length
                        && order.Distinct().Count() == order.Count
                        && order.All(i => i >= 0 && i < question.Options.Length)
                        ? string.Join(',', order)
                        : null;
                    break;
                }

                case AssessQuestionType.Matching:
                {
                    // One entry per prompt: the match it is paired with, or -1 for one left unpaired.
                    // A match can be used more than once, and one can be left over.
                    var chosen = AssessMarking.ParseList(input.Text);
                    text = chosen.Count != question.Options.Length
                        || !chosen.All(i => i < question.MatchTargets.Length)
                        || !chosen.Any(i => i >= 0)
                        ? null
                        : string.Join(',', chosen.Select(i => Math.Max(i, -1)));
                    break;
                }

                default:
                    // Free-text answers over 10,000 characters are cut to the first 10,000 rather
                    // than rejected.
                    text = string.IsNullOrWhiteSpace(input.Text)
                        ? null
                        : input.Text.Length > 10_000 ? input.Text[..10_000] : input.Text;
                    break;
            }

            if (!existing.TryGetValue(question.Id, out var answer))
            {
                // No row is created for an empty answer to a question that has none yet.
                if (selected is null && text is null) continue;
                answer = new AssessAnswer { AttemptId = attempt.Id, QuestionId = question.Id };
                _db.AssessAnswers.Add(answer);
                // The new answer is added to the lookup so any later code in this call sees it.
                existing[question.Id] = answer;
            }

            // Both values are always written, so an existing answer whose new input was invalid or
            // empty is cleared rather than left as it was.
            answer.SelectedOptionIndex = selected;
            answer.Text = text;
            answer.UpdatedAt = DateTimeOffset.UtcNow;
        }
    }
}
