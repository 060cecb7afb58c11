/*
 * Runs a candidate's side of an assessment sitting: reading the form's state, saving answers,
 * counting browser events, attaching files, handing in, issuing certificates and building
 * previews. Most public methods first resolve the attempt from a token through GuardAsync or
 * FindAttemptAsync, then change the tracked attempt, save through the shared database context, and
 * return BuildStateAsync output wrapped in SitOutcome, which carries an HTTP-style status and
 * message on failure. Paid features such as banners, colours, payments, uploads and confirmation
 * emails are checked against AssessEntitlements for the organisation on each call. Wrong access
 * codes are counted per sitting and address through an optional throttle, and answer writes go
 * through a per-attempt lock so a save and a submit cannot overwrite each other.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    private const string CodeFailed = "That code did not work. Check it and try again.";

    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Optional services: with no email sender, confirmations are skipped; with no file service,
    /// uploads get 403; with no throttle, nobody is turned away and no wrong guesses are recorded.
    /// </summary>
    private readonly IEmailSender? _email;
    private readonly IFileProxyService? _files;
    private readonly IAssessGuessThrottle? _throttle;
    private readonly string _baseUrl;

    private const string TooManyGuesses =
        "Too many wrong codes from this connection. Wait a few minutes, then try again.";
    /// <summary>
    /// Uploads must be between 1 and 2,097,152 bytes inclusive; a zero or negative length is
    /// refused as well.
    /// </summary>
    private const long MaxUploadBytes = 2 * 1024 * 1024; // 2 MB
    /// <summary>
    /// Passed to the throttle with each wrong guess recorded.
    /// </summary>
    private static readonly TimeSpan GuessWindow = TimeSpan.FromMinutes(10);
    /// <summary>
    /// A file passes only if its extension is a key here and its declared content type is in that
    /// key's list. Keys ignore case, and the content type is lowercased before the lookup, so
    /// "a.JPG" sent as "Image/JPEG" is accepted, while "a.png" sent as "image/jpeg" is not.
    /// </summary>
    private static readonly Dictionary<string, string[]> UploadTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".pdf"] = ["application/pdf"],
        [".png"] = ["image/png"],
        [".jpg"] = ["image/jpeg"],
        [".jpeg"] = ["image/jpeg"],
        [".webp"] = ["image/webp"],
        [".doc"] = ["application/msword"],
        [".docx"] = ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"],
    };

    /// <summary>
    /// Matches any run of one or more whitespace characters.
    /// </summary>
    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    public AssessSitService(IApplicationDbContext db, IEmailSender? email = null, IFileProxyService? files = null,
        IAssessGuessThrottle? throttle = null, IConfiguration? config = null)
    {
        _throttle = throttle;
        _db = db;
        _email = email;
        _files = files;
        _baseUrl = (config?["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/');
    }

    private string VerifyUrl(Guid attemptId) => $"{_baseUrl}/verify/{attemptId}";

    /// <summary>
    /// Returns null when the sitting takes no payment or its price is null, zero or negative, since
    /// "is not &gt; 0" covers null too. Available needs both the Payments entitlement and an
    /// approved organisation. Amounts come from minor units through AssessMoney, and the fee shows
    /// as 0 when the organisation pays it.
    /// </summary>
    private async Task<SitPaymentInfoDto?> PaymentInfoAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        if (sitting.PaymentMode == AssessPaymentMode.None || sitting.PriceMinor is not > 0)
        {
            return null;
        }
        var price = sitting.PriceMinor.Value;
        var entitled = (await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken)).Payments
            && sitting.Organization.Status == AssessOrganizationStatus.Approved;
        var (total, fee, charge) = AssessMoney.Split(price, sitting.OrganisationPaysFee);
        return new SitPaymentInfoDto
        {
            Mode = sitting.PaymentMode.ToString(),
            AmountMajor = AssessMoney.ToMajor(price),
            FeeMajor = sitting.OrganisationPaysFee ? 0 : AssessMoney.ToMajor(fee),
            TotalMajor = AssessMoney.ToMajor(total),
            Currency = AssessCurrency.CodeFor(sitting.Organization.Country),
            Available = entitled,
        };
    }

    /// <summary>
    /// A paper's own header image wins only when it is set and the organisation has the Banner
    /// entitlement; it is returned in the second slot with no logo. Otherwise the result is the
    /// organisation's logo and its banner, if it is entitled to one.
    /// </summary>
    private async Task<(string? Image, string? Text)> HeaderAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(sitting.Paper.HeaderImageUrl)
            && (await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken)).Banner)
        {
            return (null, sitting.Paper.HeaderImageUrl);
        }
        var organisation = sitting.Organization;
        return (organisation.LogoUrl, await BannerUrlAsync(organisation, cancellationToken));
    }

    private async Task<string?> BannerUrlAsync(AssessOrganization organisation, CancellationToken cancellationToken)
    {
        // An empty value returns before any entitlement lookup, which saves a database call.
        if (string.IsNullOrEmpty(organisation.BannerUrl))
        {
            return null;
        }
        var entitled = (await AssessEntitlements.ForAsync(_db, organisation.Id, cancellationToken)).Banner;
        return entitled ? organisation.BannerUrl : null;
    }

    private async Task<string?> BrandColorAsync(AssessOrganization organisation, CancellationToken cancellationToken)
    {
        // As with the banner, an empty value needs no entitlement lookup; a set colour without the
        // CustomColour entitlement is withheld.
        if (string.IsNullOrEmpty(organisation.BrandColor))
        {
            return null;
        }
        var entitled = (await AssessEntitlements.ForAsync(_db, organisation.Id, cancellationToken)).CustomColour;
        return entitled ? organisation.BrandColor : null;
    }

    /// <summary>
    /// Keys by sitting and address together, so one address's wrong guesses at one sitting never
    /// count against it at another.
    /// </summary>
    private static string GuessKey(AssessSitting sitting, string ipAddress) => $"{sitting.Id}:{ipAddress}";

    /// <summary>
    /// Whether this connection has used up its chances at this open sitting. Only code and
    /// sign-in sittings keep records, and only a real address can.
    /// </summary>
    private async Task<bool> TurnedAwayAsync(AssessSitting sitting, string ipAddress)
    {
        // Open sittings have no code to guess, and an empty address cannot be told apart from
        // others, so neither is ever turned away.
        if (_throttle is null || string.IsNullOrEmpty(ipAddress)
            || sitting.AccessMode is AssessAccessMode.Open)
        {
            return false;
        }
        // The sitting's CodeGuessLimit is the number the throttle compares against.
        return await _throttle.IsBlockedAsync(GuessKey(sitting, ipAddress), sitting.CodeGuessLimit);
    }

    /// <summary>
    /// Records a failure whatever the access mode, but TurnedAwayAsync ignores open sittings.
    /// Without a throttle or an address, nothing is recorded.
    /// </summary>
    private async Task WrongGuessAsync(AssessSitting sitting, string ipAddress)
    {
        if (_throttle is not null && !string.IsNullOrEmpty(ipAddress))
        {
            await _throttle.RecordFailureAsync(GuessKey(sitting, ipAddress), GuessWindow);
        }
    }

    public async Task<SitOutcome<SitAttemptDto>> StateAsync(string? token, string tabId, CancellationToken cancellationToken = default)
    {
        // No attempt for the token means the candidate must enter the code again, so 401 is
        // returned.
        var attempt = await FindAttemptAsync(token, cancellationToken);
        if (attempt is null)
        {
            return SitOutcome<SitAttemptDto>.Fail(401, "Enter your code again to continue.");
        }
        // Runs before the ownership check so the submitted test below sees whatever it changed.
        await FinishIfDueAsync(attempt, cancellationToken);
        // Ownership: the tab that asks takes the form over.
        if (attempt.SubmittedAt is null && attempt.ActiveTabId != tabId)
        {
            // The first tab to claim the form is not a takeover; only moving it from one tab to
            // another adds to the count. Once the form is handed in, the owning tab no longer
            // changes.
            if (attempt.ActiveTabId is not null)
            {
                attempt.Takeovers++;
            }
            attempt.ActiveTabId = tabId;
        }
        // Every state read counts as a sign of life and is saved, even when ownership did not
        // change.
        attempt.LastSeenAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken));
    }

    /// <summary>
    /// Splits a stored upload answer into its address and the name shown for it.
    /// </summary>
    public static (string Url, string FileName)? ParseUpload(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        var split = text.IndexOf('|');
        if (split <= 0)
        {
            return null;
        }
        var name = text[(split + 1)..].Trim();
        return (text[..split], name.Length == 0 ? "File" : name);
    }

    public async Task<SitOutcome<SitAttemptDto>> UploadFileAsync(string? token, string tabId, Guid questionId,
        Stream content, string fileName, string contentType, long length,
        CancellationToken cancellationToken = default)
    {
        // Checks run in order: guard, handed in (409), question (404), entitlement (403), size,
        // then type (both 400). The file is stored only after all of them pass.
        var (attempt, error) = await GuardAsync(token, tabId, cancellationToken);
        if (error is not null)
        {
            return error;
        }
        if (attempt!.SubmittedAt != null)
        {
            return SitOutcome<SitAttemptDto>.Fail(409, "You have already handed in.");
        }
        // The question must belong to this sitting's paper, so an id from another paper finds
        // nothing and gets 404.
        var question = await _db.AssessQuestions.FirstOrDefaultAsync(
            q => q.Id == questionId && q.PaperId == attempt.Sitting.PaperId, cancellationToken);
        if (question is null || question.Type != AssessQuestionType.FileUpload || !InScope(attempt, question.Id))
        {
            return SitOutcome<SitAttemptDto>.Fail(404, "That question does not take a file.");
        }
        if (!(await AssessEntitlements.ForAsync(_db, attempt.Sitting.OrganizationId, cancellationToken)).FileUploads
            || _files is null)
        {
            return SitOutcome<SitAttemptDto>.Fail(403, "Attaching files is not available for this form.");
        }
        if (length is <= 0 or > MaxUploadBytes)
        {
            return SitOutcome<SitAttemptDto>.Fail(400, "Keep the file under 2 MB.");
        }
        // GetFileName drops any directory part. A bar becomes a dash because ParseUpload splits
        // the stored text at the first bar.
        var safeName = System.IO.Path.GetFileName(fileName ?? string.Empty).Replace("|", "-").Trim();
        if (safeName.Length > 100)
        {
            // Keeps the last 100 characters rather than the first, so the extension, which the
            // type check needs, survives; a 120-character "…report.pdf" still ends in ".pdf".
            safeName = safeName[^100..];
        }
        var extension = System.IO.Path.GetExtension(safeName);
        if (!UploadTypes.TryGetValue(extension, out var types)
            || !types.Contains((contentType ?? string.Empty).ToLowerInvariant()))
        {
            return SitOutcome<SitAttemptDto>.Fail(400, "Attach a PDF, a picture (PNG, JPEG or WebP) or a Word document.");
        }
        // The file is stored before the answer row is looked up, so a later save failure leaves
        // the stored file without an answer pointing to it.
        var url = await _files.UploadAsync(attempt.Sitting.OrganizationId, content, "assess-uploads",
            safeName, contentType, null, cancellationToken);

        // One answer row per attempt and question: a new upload overwrites the previous reference
        // instead of adding one.
        var answer = await _db.AssessAnswers.FirstOrDefaultAsync(
            a => a.AttemptId == attempt.Id && a.QuestionId == question.Id, cancellationToken);
        if (answer is null)
        {
            answer = new AssessAnswer { AttemptId = attempt.Id, QuestionId = question.Id };
            _db.AssessAnswers.Add(answer);
        }
        // An upload answer carries no chosen option, only the "url|name" text.
        answer.SelectedOptionIndex = null;
        answer.Text = url + "|" + safeName;
        answer.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken, includeAnswers: true));
    }

    /// <summary>
    /// Whether a candidate has done well enough at a sitting to be given a certificate. The
    /// pass mark is the percentage they must reach; a sitting with none set, or one with
    /// questions still waiting on marking, has no certificate.
    /// </summary>
    public static bool QualifiesForCertificate(AssessSitting sitting, AssessAttempt attempt) =>
        sitting.CertificateEnabled
        && sitting.PassMarkPercent is { } pass
        && attempt.SubmittedAt is not null
        && attempt.PendingMarking == 0
        && attempt.MaxScore > 0
        && Math.Round(attempt.Score / attempt.MaxScore * 100m, 1) >= pass;

    public async Task<SitOutcome<byte[]>> CertificatePdfAsync(string? token,
        CancellationToken cancellationToken = default)
    {
        var attempt = await FindAttemptAsync(token, cancellationToken);
        if (attempt is null)
        {
            return SitOutcome<byte[]>.Fail(401, "Enter your code again to continue.");
        }
        // Saved here because FinishIfDueAsync may have changed the attempt, even when the
        // certificate is then refused.
        await FinishIfDueAsync(attempt, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        // The certificate is the candidate's result, so it may not come out before the results
        // time any more than the results page may show it.
        var sitting = attempt.Sitting;
        // Results set to Nothing, or a release time still in the future, hides the certificate.
        var hidden = sitting.ResultsVisibility == AssessResultsVisibility.Nothing
            || sitting.ResultsReleaseAt is { } hide && hide > DateTimeOffset.UtcNow;
        // Hidden results and no certificate both give the same 403, so the reply does not show
        // which applied.
        if (hidden || await CertificateForAsync(attempt.SittingId, attempt.Id, cancellationToken) is not { } pdf)
        {
            return SitOutcome<byte[]>.Fail(403, "A certificate is not available for this sitting.");
        }
        return SitOutcome<byte[]>.Success(pdf);
    }

    /// <summary>
    /// Public only once the attempt is handed in, nothing awaits marking, the sitting shows
    /// results, and any release time has passed.
    /// </summary>
    private static bool ResultIsPublic(AssessSitting sitting, AssessAttempt attempt) =>
        attempt.SubmittedAt is not null
        && attempt.PendingMarking == 0
        && sitting.ResultsVisibility != AssessResultsVisibility.Nothing
        && (sitting.ResultsReleaseAt is not { } release
            || release <= DateTimeOffset.UtcNow);

    /// <summary>
    /// Takes the text before the first space after trimming: "  Ada Lovelace " gives "Ada" and
    /// "Ada" stays "Ada". A null or blank name gives "A candidate". Only spaces split the name, not
    /// tabs.
    /// </summary>
    private static string FirstName(string name)
    {
        var parts = (name ?? string.Empty).Trim();
        if (parts.Length == 0)
        {
            return "A candidate";
        }
        var space = parts.IndexOf(' ');
        return space <= 0 ? parts : parts[..space];
    }

    public async Task<SitOutcome<SitAttemptDto>> SaveAsync(string? token, SitSaveAnswersRequest request,
        CancellationToken cancellationToken = default)
    {
        var (attempt, error) = await GuardAsync(token, request.TabId, cancellationToken);
        if (error is not null)
        {
            return error;
        }
        // While the form waits on payment or is handed in, incoming answers are dropped without an
        // error, and the reply still shows the current state with its answers.
        var awaiting = attempt!.AwaitingPayment;
        // Answers are only kept while a form is open, and not while it waits on payment.
        if (attempt.SubmittedAt is null && !awaiting)
        {
            attempt = await SaveAnswersLockedAsync(token, attempt, request.Answers, cancellationToken);
        }
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken, includeAnswers: true));
    }

    /// <summary>
    /// Writes a candidate's answers with two of this attempt's saves kept off each
    /// other's toes. A form takes its answers a moment or two before it is handed in,
    /// so one check-in can still be writing when the timer submits it; whichever wrote
    /// last would otherwise clear what the other had just written.
    /// </summary>
    private async Task<AssessAttempt> SaveAnswersLockedAsync(string? token, AssessAttempt attempt,
        List<SitAnswerInput>? answers, CancellationToken cancellationToken)
    {
        // The lock is keyed by the attempt id, so saves for different attempts never wait on each
        // other.
        var attemptId = attempt.Id;
        await _db.ExecuteLockedAsync(AttemptLockKey(attemptId), async ct =>
        {
            // The duplicate that waited has to see what the first write left behind.
            var current = await _db.AssessAttempts.Include(a => a.Sitting)
                .FirstOrDefaultAsync(a => a.Id == attemptId, ct);
            // A voided attempt is also left alone, along with handed-in ones and ones waiting on
            // payment.
            if (current is null || current.SubmittedAt is not null
                || current.AwaitingPayment || current.IsVoided)
            {
                return;
            }
            await UpsertAnswersAsync(current, answers, ct);
            current.LastSeenAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(ct);
        }, cancellationToken);
        // Reloads so the caller sees what the locked write stored; if the token no longer
        // resolves, the attempt passed in is returned instead.
        return await FindAttemptAsync(token, cancellationToken) ?? attempt;
    }

    public async Task<SitOutcome<SitAttemptDto>> EventAsync(string? token, SitEventRequest request,
        CancellationToken cancellationToken = default)
    {
        var (attempt, error) = await GuardAsync(token, request.TabId, cancellationToken);
        if (error is not null)
        {
            return error;
        }
        // Events are counted only while the form is open and not waiting on payment; afterwards
        // any type, even an unknown one, just returns the state.
        if (attempt!.SubmittedAt is null && !attempt.AwaitingPayment)
        {
            switch (request.Type)
            {
                case "TabHidden":
                    attempt.TabSwitches++;
                    break;
                case "Paste":
                    attempt.PasteAttempts++;
                    break;
                case "FullscreenExit":
                    attempt.FullscreenExits++;
                    break;
                // A ping changes no counter but still refreshes LastSeenAt below.
                case "Ping":
                    break;
                default:
                    // An unknown event type returns before anything is saved.
                    return SitOutcome<SitAttemptDto>.Fail(400, "Unknown event.");
            }
            // Past the allowed number of tab switches, the form is handed in.
            var maxSwitches = await _db.AssessSittings.AsNoTracking()
                .Where(s => s.Id == attempt.SittingId)
                .Select(s => s.MaxTabSwitches)
                .FirstAsync(cancellationToken);
            // A null limit turns the rule off. With a limit of 3, the fourth TabHidden makes
            // TabSwitches 4, which is more than 3, so the form is handed in.
            if (maxSwitches is { } limit && attempt.TabSwitches > limit)
            {
                await SubmitAttemptAsync(attempt, "TooManyTabSwitches", cancellationToken, null);
            }
            attempt.LastSeenAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken, includeAnswers: true));
    }

    public async Task<SitOutcome<SitAttemptDto>> SubmitAsync(string? token, SitSubmitRequest request,
        CancellationToken cancellationToken = default)
    {
        var (attempt, error) = await GuardAsync(token, request.TabId, cancellationToken);
        if (error is not null)
        {
            return error;
        }
        // An attempt that is already handed in skips all of this and just returns its state, so a
        // repeated submit does no harm.
        if (attempt!.SubmittedAt is null)
        {
            // The answers arrive in the same request, so write them before anyone asks
            // whether every required question has one.
            if (!attempt.AwaitingPayment)
            {
                attempt = await SaveAnswersLockedAsync(token, attempt, request.Answers, cancellationToken);
            }
            // Counted after the answers are written; one missing gives "Answer the 1 required
            // question first."
            var missing = await MissingRequiredAsync(attempt, cancellationToken);
            if (missing > 0)
            {
                return SitOutcome<SitAttemptDto>.Fail(400, $"Answer the {missing} required {(missing == 1 ? "question" : "questions")} first.");
            }
            var sitting = attempt.Sitting;
            // Payment is taken before handing in only for AfterForm sittings with a positive price
            // whose organisation has the Payments entitlement.
            var paysFirst = sitting.PaymentMode == AssessPaymentMode.AfterForm
                && (sitting.PriceMinor ?? 0) > 0
                && (await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken)).Payments;
            if (paysFirst)
            {
                // A repeated submit while waiting keeps the first AwaitingPaymentSince time.
                if (!attempt.AwaitingPayment)
                {
                    attempt.AwaitingPayment = true;
                    attempt.AwaitingPaymentSince = DateTimeOffset.UtcNow;
                    await _db.SaveChangesAsync(cancellationToken);
                }
                return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken));
            }
            // Once the form waits on payment its answers are frozen, so none are passed on. The
            // email is sent only after saving, and only if this call did the handing in.
            var handedIn = await SubmitAttemptAsync(attempt, "Candidate", cancellationToken,
                attempt.AwaitingPayment ? null : request.Answers);
            await _db.SaveChangesAsync(cancellationToken);
            if (handedIn)
            {
                await SendConfirmationAsync(attempt, cancellationToken);
            }
        }
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken));
    }

    private async Task SendConfirmationAsync(AssessAttempt attempt, CancellationToken cancellationToken)
    {
        var sitting = attempt.Sitting;
        // Skipped when there is no sender, the sitting turned confirmations off, or there is no
        // address, before any entitlement lookup.
        if (_email is null || !sitting.SendConfirmationEmail || string.IsNullOrWhiteSpace(attempt.Email))
        {
            return;
        }
        if (!(await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken)).ConfirmationEmails)
        {
            return;
        }
        // Only the organisation's name is read; a missing organisation gives an empty name rather
        // than stopping the email.
        var organisation = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == sitting.OrganizationId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;
        await _email.SendAsync(
            toEmail: attempt.Email,
            toName: attempt.Name ?? string.Empty,
            subject: $"We received your response to {sitting.Title}",
            htmlBody: AssessEmails.ResponseReceivedHtml(organisation, sitting.Title, attempt.Name,
                sitting.CompletionMessage),
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// A capped deadline or a held close: the earlier wins.
    /// </summary>
    private static DateTimeOffset? DeadlineFor(AssessSitting sitting, DateTimeOffset start)
    {
        // A duration of zero or less means no time limit. With a start at 10:00, 60 minutes and a
        // close at 10:30, the close wins at 10:30; with neither set, the result is null.
        var deadline = sitting.DurationMinutes is { } limit && limit > 0
            ? start.AddMinutes(limit)
            : (DateTimeOffset?)null;
        if (sitting.ClosesAt is { } closes && (deadline is null || closes < deadline))
        {
            deadline = closes;
        }
        return deadline;
    }

    public async Task<SitOutcome<SitAttemptDto>> PreviewAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        // The sitting must belong to the given organisation and not be deleted, otherwise the
        // result is 404.
        var sitting = await _db.AssessSittings
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt == null,
                cancellationToken);
        if (sitting is null)
        {
            return SitOutcome<SitAttemptDto>.Fail(404, "Sitting not found.");
        }
        var now = DateTimeOffset.UtcNow;
        // The preview attempt is never added to the context or saved, so it only feeds
        // BuildStateAsync.
        var attempt = new AssessAttempt
        {
            SittingId = sitting.Id,
            StartedAt = now,
            DeadlineAt = DeadlineFor(sitting, now),
        };
        return SitOutcome<SitAttemptDto>.Success(await BuildStateAsync(attempt, cancellationToken));
    }
}
