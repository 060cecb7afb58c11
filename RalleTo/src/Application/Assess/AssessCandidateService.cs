using System.Text.RegularExpressions;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The validator only bounds `Count` to between 1 and `MaxGeneratePerCall`. Plan and seat limits
/// are applied later by the service.
/// </summary>
public class GenerateAssessSeatsRequestValidator : AbstractValidator<GenerateAssessSeatsRequest>
{
    public GenerateAssessSeatsRequestValidator()
    {
        RuleFor(x => x.Count).InclusiveBetween(1, AssessCandidateService.MaxGeneratePerCall);
    }
}

/// <summary>
/// A sitting's named candidates and their seat codes. A seat code is the candidate's entire login for a
/// by-seat-code sitting, so this is what decides who gets into the form and who gets shut out. Everything
/// here is scoped to the caller's own school.
///
/// Once a candidate has started the form the row is kept for good. Deleting a name an examiner has
/// marked (and may already have graded) would orphan a transcript for no reason.
/// </summary>
public class AssessCandidateService(IApplicationDbContext db) : IAssessCandidateService
{
    /// <summary>
    /// Shared with the request validator so both enforce the same per-call limit.
    /// </summary>
    internal const int MaxGeneratePerCall = 1000;
    private const int MaxSeatCodesPerSitting = 10_000;

    /// <summary>
    /// The rule is only rough shape: one `@`, at least one dot after it, and no whitespace.
    /// </summary>
    private static readonly Regex EmailShape =
        new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

    public async Task<Result<AssessCandidateListDto>> ListAsync(
        Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        return sitting is null
            ? Result<AssessCandidateListDto>.Failure("Sitting not found.")
            : Result<AssessCandidateListDto>.Success(await BuildAsync(sitting, cancellationToken));
    }

    public async Task<Result<AssessCandidateListDto>> AddAsync(
        Guid organizationId, Guid sittingId, AddAssessCandidatesRequest request,
        CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        if (sitting is null) return Result<AssessCandidateListDto>.Failure("Sitting not found.");

        var mode = CheckMode(sitting);
        if (mode is not null) return Result<AssessCandidateListDto>.Failure(mode);

        // Emails are compared without regard to case. Because each accepted row is added to this
        // set, a repeated email within the same request is caught as well as one already stored.
        var emailsUsed = (await db.AssessCandidates.AsNoTracking()
                .Where(c => c.SittingId == sittingId && c.Email != null)
                .Select(c => c.Email!).ToListAsync(cancellationToken))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var rows = new List<(string? Name, string? Email)>();
        // Any bad row fails the whole request before anything is written. Row numbers in messages
        // start at 1 to match what staff see.
        for (var i = 0; i < request.Candidates.Count; i++)
        {
            var name = request.Candidates[i].Name?.Trim();
            var email = request.Candidates[i].Email?.Trim();
            name = string.IsNullOrEmpty(name) ? null : name;
            email = string.IsNullOrEmpty(email) ? null : email;

            var where = $"Row {i + 1}";
            if (name is null && email is null)
                return Result<AssessCandidateListDto>.Failure($"{where}: add a name or an email, or generate blank seats instead.");
            if (sitting.CollectName && sitting.NameRequired && name is null)
                return Result<AssessCandidateListDto>.Failure($"{where}: this sitting needs each candidate's name.");
            if (sitting.CollectEmail && sitting.EmailRequired && email is null)
                return Result<AssessCandidateListDto>.Failure($"{where}: this sitting needs each candidate's email.");
            if (name is not null && name.Length > 200)
                return Result<AssessCandidateListDto>.Failure($"{where}: the name is too long.");
            if (email is not null)
            {
                if (email.Length > 256 || !EmailShape.IsMatch(email))
                    return Result<AssessCandidateListDto>.Failure($"{where}: \"{email}\" is not a valid email.");
                if (!emailsUsed.Add(email))
                    return Result<AssessCandidateListDto>.Failure(
                        $"{where}: \"{email}\" is already a candidate in this sitting.");
            }

            rows.Add((name, email));
        }

        // Names and emails are checked, but the plan, allowance and code-space limits are all
        // applied in `CreateAsync`.
        return await CreateAsync(sitting, rows, cancellationToken);
    }

    public async Task<Result<AssessCandidateListDto>> GenerateAsync(
        Guid organizationId, Guid sittingId, int count, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        if (sitting is null) return Result<AssessCandidateListDto>.Failure("Sitting not found.");

        var mode = CheckMode(sitting);
        if (mode is not null) return Result<AssessCandidateListDto>.Failure(mode);

        // The validator enforces the same range. This check covers callers that reach the service
        // without going through it.
        if (count is < 1 or > MaxGeneratePerCall)
            return Result<AssessCandidateListDto>.Failure($"Generate between 1 and {MaxGeneratePerCall} seats at a time.");

        // Blank seats carry neither name nor email, so they skip the row checks that `AddAsync`
        // applies.
        return await CreateAsync(sitting,
            Enumerable.Repeat<(string? Name, string? Email)>((null, null), count).ToList(), cancellationToken);
    }

    public async Task<Result<AssessCandidateListDto>> UpdateAsync(
        Guid organizationId, Guid sittingId, Guid candidateId, UpdateAssessCandidateRequest request,
        CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        var candidate = sitting is null ? null : await db.AssessCandidates
            .FirstOrDefaultAsync(c => c.Id == candidateId && c.SittingId == sittingId, cancellationToken);
        if (sitting is null || candidate is null)
            return Result<AssessCandidateListDto>.Failure("Candidate not found.");

        // A blank or whitespace-only value clears the field rather than being rejected.
        var name = string.IsNullOrWhiteSpace(request.Name) ? null : request.Name.Trim();
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();
        if (name is not null && name.Length > 200)
            return Result<AssessCandidateListDto>.Failure("The name is too long.");
        if (email is not null)
        {
            if (email.Length > 256 || !EmailShape.IsMatch(email))
                return Result<AssessCandidateListDto>.Failure($"\"{email}\" is not a valid email.");

            // The comparison is on lower-case text so it ignores case, as adding does. The
            // candidate's own row is excluded, so saving an unchanged email is not a clash.
            var lower = email.ToLowerInvariant();
            if (await db.AssessCandidates.AnyAsync(c => c.SittingId == sittingId && c.Id != candidateId
                                                    && c.Email != null && c.Email.ToLower() == lower, cancellationToken))
                return Result<AssessCandidateListDto>.Failure(
                    $"\"{email}\" is already a candidate in this sitting.");
        }

        candidate.Name = name;
        candidate.Email = email;
        candidate.UpdatedAt = DateTimeOffset.UtcNow;
        // The sitting is not checked for closing or access mode here, so edits go through on any
        // sitting that is found.
        await db.SaveChangesAsync(cancellationToken);
        return Result<AssessCandidateListDto>.Success(await BuildAsync(sitting, cancellationToken));
    }

    public async Task<Result<AssessCandidateListDto>> RemoveAsync(
        Guid organizationId, Guid sittingId, Guid candidateId, CancellationToken cancellationToken = default)
    {
        var sitting = await FindAsync(organizationId, sittingId, cancellationToken);
        var candidate = sitting is null ? null : await db.AssessCandidates
            .FirstOrDefaultAsync(c => c.Id == candidateId && c.SittingId == sittingId, cancellationToken);
        if (sitting is null || candidate is null)
            return Result<AssessCandidateListDto>.Failure("Candidate not found.");

        // Any attempt linked to the candidate, voided or not, keeps the row.
        if (await db.AssessAttempts.AnyAsync(a => a.CandidateId == candidateId, cancellationToken))
            return Result<AssessCandidateListDto>.Failure(
                "This candidate has started the form, so they cannot be removed.");

        db.AssessCandidates.Remove(candidate);
        await db.SaveChangesAsync(cancellationToken);
        return Result<AssessCandidateListDto>.Success(await BuildAsync(sitting, cancellationToken));
    }

    /// <summary>
    /// Sittings from another school, or ones soft-deleted, read as not found. The sitting is loaded
    /// untracked and never changed here.
    /// </summary>
    private Task<AssessSitting?> FindAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken)
        => db.AssessSittings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId
                                  && s.DeletedAt == null, cancellationToken);

    /// <summary>
    /// Why no one can be added, or <c>null</c> when the sitting has candidates at all. Works on the
    /// stored status as well as the clock, so a sitting someone closed by hand takes no new candidates.
    /// </summary>
    private static string? CheckMode(AssessSitting sitting)
    {
        // The closed check comes first, so a closed sitting reports that it is closed whatever its
        // access mode.
        if (AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt,
                DateTimeOffset.UtcNow) == "Closed")
            return "This sitting is closed, so no one new can be added.";

        return sitting.AccessMode switch
        {
            AssessAccessMode.SeatCodes => null,
            AssessAccessMode.SharedCode => "This sitting uses one shared code, so there are no candidates to add.",
            _ => "This sitting lets your school's students in by admission number, so there are no candidates to add."
        };
    }

    /// <summary>
    /// Writes the rows. A name-and-email candidate gets a fresh code every time, so a seat code can never
    /// already be on someone else's paper. A blank row is the point: those are the ones you print.
    /// </summary>
    private async Task<Result<AssessCandidateListDto>> CreateAsync(
        AssessSitting sitting, List<(string? Name, string? Email)> rows, CancellationToken cancellationToken)
    {
        var plan = await AssessEntitlements.ForAsync(db, sitting.OrganizationId, cancellationToken);

        // Every candidate in the sitting counts towards the per-sitting cap, including blank seats
        // and those who have already started.
        var existing = await db.AssessCandidates.CountAsync(c => c.SittingId == sitting.Id, cancellationToken);
        // The plan's per-sitting cap is checked before the monthly allowance and packs. `left` is
        // clamped at zero for a sitting that is already over a lowered cap.
        if (plan.MaxCandidatesPerSitting is { } perSitting && existing + rows.Count > perSitting)
        {
            var left = Math.Max(0, perSitting - existing);
            return Result<AssessCandidateListDto>.Failure(
                $"Your plan allows {perSitting} candidates in a sitting, and this one has {existing}. You can add {left} more.");
        }

        // Adding a seat is the thing a school is here to do, so a capped plan does not refuse it: it
        // spends a pack. Only when there is none left does the request fail, and then the message names
        // the way out.
        var fromPacks = 0;
        if (plan.SeatsCapped)
        {
            var used = await SeatsUsedThisMonthAsync(sitting.OrganizationId, cancellationToken);
            // `fromPacks` is the number of seats in this request that the pack ledger has to
            // cover. The ledger is only asked for its balance when that number is above zero.
            fromPacks = AssessSeatPackLedger.Overflow(used, plan.IncludedSeatsPerMonth, rows.Count);

            var packSeatsLeft = fromPacks > 0
                ? await AssessSeatPackLedger.SeatsLeftAsync(db, sitting.OrganizationId, cancellationToken)
                : 0;

            // This is checked before the general shortfall below, because both fire on the same
            // condition. A pack-only school must get the message that tells it its plan has ended.
            if (plan.PackOnly && fromPacks > packSeatsLeft)
                return Result<AssessCandidateListDto>.Failure(
                    $"Your plan has ended and you are running on seat packs. You have {packSeatsLeft} " +
                    $"{(packSeatsLeft == 1 ? "seat" : "seats")} left. Buy another seat pack under Billing, or choose a plan.");

            if (fromPacks > packSeatsLeft)
            {
                // Seats still open this month are the unused allowance plus pack seats. For
                // example, 500 included, 480 used and 30 pack seats gives 20 + 30 = 50. `Math.Max`
                // keeps the allowance part at zero once usage has passed it.
                var left = Math.Max(0, plan.IncludedSeatsPerMonth - used) + packSeatsLeft;
                return Result<AssessCandidateListDto>.Failure(
                    $"Your plan includes {plan.IncludedSeatsPerMonth} candidate seats a month and {used} are used. " +
                    $"You can add {left} more this month. Choose a bigger plan under Billing, or buy a seat pack.");
            }
        }

        // These are all the seat codes in the sitting. The set doubles as the count for the two
        // size limits and as the clash check while generating.
        var taken = (await db.AssessCandidates.AsNoTracking().Where(c => c.SittingId == sitting.Id)
            .Select(c => c.SeatCode).ToListAsync(cancellationToken)).ToHashSet();

        // This hard ceiling applies whatever the plan or code length allows.
        if (taken.Count + rows.Count > MaxSeatCodesPerSitting)
            return Result<AssessCandidateListDto>.Failure(
                "A sitting can have at most 10,000 seat codes.");

        // A sitting may use at most half of the codes its length and style can produce. This keeps
        // the retry loop below short: with a space of 1,000 codes, a sitting stops at 500, so each
        // draw still has at least an even chance of being new.
        if (taken.Count + rows.Count > AssessCodes.Space(sitting.CodeLength, sitting.CodeStyle) / 2d)
            return Result<AssessCandidateListDto>.Failure(
                "Codes of this length cannot cover that many seats safely. Make the codes longer in the sitting's settings.");

        foreach (var row in rows)
        {
            string code;
            // Draw again until the code is not in `taken`. Each new code is added to `taken` as it
            // is drawn, so a batch can clash neither with existing seats nor with itself.
            do
            {
                code = AssessCodes.Generate(sitting.CodeLength, sitting.CodeStyle);
            } while (!taken.Add(code));

            db.AssessCandidates.Add(new AssessCandidate
            {
                SittingId = sitting.Id,
                Name = row.Name,
                Email = row.Email,
                SeatCode = code
            });
        }

        // Packs are drawn only when this request actually reached into them. The draw happens
        // before the single `SaveChangesAsync` below.
        if (fromPacks > 0)
            await AssessSeatPackLedger.TakeAsync(db, sitting.OrganizationId, fromPacks, cancellationToken);

        await db.SaveChangesAsync(cancellationToken);
        return Result<AssessCandidateListDto>.Success(await BuildAsync(sitting, cancellationToken));
    }

    /// <summary>Candidates taken on for the calendar month, in UTC.</summary>
    private Task<int> SeatsUsedThisMonthAsync(Guid organizationId, CancellationToken cancellationToken)
        => SeatsUsedThisMonthAsync(db, organizationId, cancellationToken);

    /// <summary>What an organization has taken on this calendar month in candidate seats.</summary>
    public static async Task<int> SeatsUsedThisMonthAsync(
        IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // Midnight on the 1st in UTC, so the month turns over at the same instant for every school
        // whatever its time zone.
        var monthStart = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);

        // One seat per candidate added, and one per self-signup the school did not pre-fill. A signup
        // that filled its details against a name an examiner had already typed is the same candidate
        // twice, so it is not counted again. Pre-filled blank seats are counted once when generated.
        var seeded = await db.AssessCandidates.CountAsync(c =>
            c.Sitting.OrganizationId == organizationId && c.CreatedAt >= monthStart, cancellationToken);

        // Signups that matched no pre-made candidate are counted here. Voided attempts are
        // excluded, so voiding one gives the seat back.
        var unseeded = await db.AssessAttempts.CountAsync(a =>
            a.Sitting.OrganizationId == organizationId && a.CandidateId == null
            && !a.IsVoided && a.CreatedAt >= monthStart, cancellationToken);

        return seeded + unseeded;
    }

    private async Task<AssessCandidateListDto> BuildAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        var plan = await AssessEntitlements.ForAsync(db, sitting.OrganizationId, cancellationToken);

        // Seat code breaks ties, because a generated batch can share one `CreatedAt`, and this
        // keeps the list order stable between loads.
        var candidates = await db.AssessCandidates.AsNoTracking()
            .Where(c => c.SittingId == sitting.Id)
            .OrderBy(c => c.CreatedAt)
            .ThenBy(c => c.SeatCode)
            .Select(c => new AssessCandidateDto
            {
                Id = c.Id,
                Name = c.Name,
                Email = c.Email,
                SeatCode = c.SeatCode,
                CreatedAt = c.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new AssessCandidateListDto
        {
            SittingId = sitting.Id,
            SittingTitle = sitting.Title,
            AccessMode = sitting.AccessMode.ToString(),
            CollectName = sitting.CollectName,
            NameRequired = sitting.NameRequired,
            CollectEmail = sitting.CollectEmail,
            EmailRequired = sitting.EmailRequired,
            Status = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt,
                DateTimeOffset.UtcNow),
            Candidates = candidates,
            Seats = new AssessSeatUsageDto
            {
                UsedThisMonth = await SeatsUsedThisMonthAsync(sitting.OrganizationId, cancellationToken),

                // What the plan allots, so the sidebar can say "240 of 500 left this month". Only shown
                // when there really is a number there: a school still in its trial gets the trial's
                // allowance, not the paid one, and the page must not read that as the whole plan.
                IncludedPerMonth = plan is null || plan.IncludedSeatsPerMonth <= 0 || plan.Trial
                    ? null : plan.IncludedSeatsPerMonth,
                MaxPerSitting = plan?.MaxCandidatesPerSitting,
                OverageAllowed = plan?.OverageAllowed ?? false,
                PackSeatsLeft = await AssessSeatPackLedger.SeatsLeftAsync(db, sitting.OrganizationId, cancellationToken),
                PackOnly = plan?.PackOnly ?? false,
                PrintedSlipsEnabled = plan?.PrintedSlips ?? false,
                ExportEnabled = plan?.ExcelExport ?? false
            }
        };
    }
}
