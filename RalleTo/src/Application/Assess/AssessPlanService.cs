/*
 * Manages the assessment product's subscription plans and prepaid seat packs. It serves admin
 * listing, create and update, and a read-only public pricing view. Each create or update validates
 * the input, trims and normalises code and name, and rejects duplicates already stored. It then
 * copies the input onto a tracked entity, unflags other highlighted rows in memory, and writes
 * everything with a single SaveChangesAsync. Feature lines are stored as JSON strings and read
 * back with a tolerant parser. Admin DTOs leave out price entries in the base Currency, while the
 * public view passes every entry through.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessPlanService : IAssessPlanService
{
    /// <summary>
    /// Base currency code for the plain price fields; it is sent with the public pricing and
    /// filtered out of the admin extra-price lists.
    /// </summary>
    public const string Currency = "GHS";
    /// <summary>
    /// Limits enforced by ValidateFeatureLines on each of the included and excluded feature lists.
    /// </summary>
    private const int MaxFeatureLines = 20, MaxFeatureLineLength = 120;
    private readonly IApplicationDbContext _db;
    public AssessPlanService(IApplicationDbContext db) => _db = db;

    /// <summary>
    /// Returns every plan, inactive and private ones included, sorted by SortOrder then Name;
    /// mapping runs in memory after ToListAsync because MapPlan parses JSON.
    /// </summary>
    public async Task<IReadOnlyList<AssessPlanDto>> ListPlansAsync(CancellationToken cancellationToken = default) =>
        (await _db.AssessPlans.AsNoTracking().OrderBy(p => p.SortOrder).ThenBy(p => p.Name).ToListAsync(cancellationToken)).Select(MapPlan).ToList();

    public async Task<AssessPlanDto?> GetPlanAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // A missing id gives null rather than a failed Result, unlike the update methods.
        var plan = await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        return plan is null ? null : MapPlan(plan);
    }

    public async Task<Result<AssessPlanDto>> CreatePlanAsync(UpsertAssessPlanDto dto, CancellationToken cancellationToken = default)
    {
        // Validation runs first and tolerates null Code and Name; once it passes, both are known
        // to be non-empty, so the Trim calls below cannot meet null.
        var invalid = ValidatePlan(dto);
        if (invalid is not null) return Result<AssessPlanDto>.Failure(invalid);

        // Normalised exactly as ValidatePlan did, so the stored code is the one that was checked;
        // " Standard " becomes "standard".
        var code = dto.Code.Trim().ToLowerInvariant();
        var name = dto.Name.Trim();
        if (await _db.AssessPlans.AnyAsync(p => p.Code == code, cancellationToken))
            return Result<AssessPlanDto>.Failure($"A plan with code '{code}' already exists.");
        if (await _db.AssessPlans.AnyAsync(p => p.Name == name, cancellationToken))
            return Result<AssessPlanDto>.Failure($"A plan named '{name}' already exists.");
        // No existing id is passed, so any active trial already stored blocks a new active trial.
        if (await CheckSingleActiveTrialAsync(dto, null, cancellationToken) is { } trialError)
            return Result<AssessPlanDto>.Failure(trialError);

        var entity = new AssessPlan { Code = code, Name = name };
        Apply(entity, dto);
        // The plan is added before the highlight pass, and the one SaveChangesAsync below writes
        // the new plan and the unflagged plans together.
        _db.AssessPlans.Add(entity);
        await ClearOtherHighlightsAsync(entity, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessPlanDto>.Success(MapPlan(entity));
    }

    public async Task<Result<AssessPlanDto>> UpdatePlanAsync(Guid id, UpsertAssessPlanDto dto, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking because the same instance is modified and saved below.
        var entity = await _db.AssessPlans.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        // The lookup comes before validation, so a missing id reports "not found" even when the
        // input is also invalid.
        if (entity is null) return Result<AssessPlanDto>.Failure("Plan not found.");
        var invalid = ValidatePlan(dto);
        if (invalid is not null) return Result<AssessPlanDto>.Failure(invalid);

        var code = dto.Code.Trim().ToLowerInvariant();
        var name = dto.Name.Trim();
        // The uniqueness query only runs when the code actually changes, and it excludes this
        // plan's own row.
        if (!string.Equals(entity.Code, code, StringComparison.Ordinal) && await _db.AssessPlans.AnyAsync(p => p.Id != id && p.Code == code, cancellationToken))
            return Result<AssessPlanDto>.Failure($"A plan with code '{code}' already exists.");
        if (!string.Equals(entity.Name, name, StringComparison.Ordinal) && await _db.AssessPlans.AnyAsync(p => p.Id != id && p.Name == name, cancellationToken))
            return Result<AssessPlanDto>.Failure($"A plan named '{name}' already exists.");
        // The plan's own id is passed so that re-saving the current active trial does not count as
        // a second one.
        if (await CheckSingleActiveTrialAsync(dto, id, cancellationToken) is { } trialError)
            return Result<AssessPlanDto>.Failure(trialError);

        entity.Code = code;
        entity.Name = name;
        Apply(entity, dto);
        entity.UpdatedAt = DateTimeOffset.UtcNow;
        await ClearOtherHighlightsAsync(entity, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessPlanDto>.Success(MapPlan(entity));
    }

    /// <summary>Null when the input is fine; otherwise a message naming the first fix needed.</summary>
    public static string? ValidatePlan(UpsertAssessPlanDto dto)
    {
        const int twelveMonths = 12;
        // Null Code becomes empty and fails the length rule instead of throwing.
        var code = (dto.Code ?? string.Empty).Trim().ToLowerInvariant();
        // Length is measured after trimming; the pattern allows lowercase letters and digits in
        // groups joined by single hyphens, so "pro-plus" passes while "pro--plus" and "-pro" fail.
        if (code.Length is < 2 or > 30 || !CodePattern.IsMatch(code))
            return "Plan code must be 2 to 30 lowercase letters, numbers or hyphens, e.g. 'standard'.";
        // Whitespace-only names trim to length 0 and are rejected together with names over 50
        // characters.
        if ((dto.Name ?? string.Empty).Trim().Length is > 50 or 0)
            return "Plan name is required and must be 50 characters or fewer.";
        // Measured before trimming, although Apply stores the trimmed text.
        if (dto.Description is { Length: > 300 }) return "Description must be 300 characters or fewer.";
        if (dto.BadgeText is { Length: > 30 }) return "Badge text must be 30 characters or fewer.";
        if (dto.IncludedSeatsPerMonth < 0) return "Included seats cannot be negative.";
        // A pattern on a nullable matches only when a value is present, so null passes here and in
        // the limit checks below.
        if (dto.MaxCandidatesPerSitting is < 1) return "Candidates per sitting must be at least 1 when set.";
        if (dto.MaxStaffUsers is < 1) return "Staff users must be at least 1 when set.";
        // Unlike candidates and staff, zero is accepted for papers and sittings.
        if (dto.MaxPapers is < 0 || dto.MaxSittings is < 0) return "Paper and sitting limits cannot be negative.";
        if (dto.AiMonthlyCredits is < 0) return "AI credits cannot be negative.";
        switch (dto.Kind)
        {
            case AssessPlanKind.Paid:
                // "is not > 0" also rejects null, so a paid plan must carry a monthly price.
                if (dto.AmountMajor is not > 0) return "A paid plan needs a monthly price above zero.";
                // Null is allowed here; only a supplied annual price of zero or less is rejected.
                if (dto.AnnualAmountMajor is <= 0) return "The annual price must be above zero, or left empty.";
                // With a null annual price the lifted comparison is false and the check is
                // skipped; with monthly 100, annual 1250 fails and 1200 passes.
                if (dto.AnnualAmountMajor > dto.AmountMajor * twelveMonths)
                    return "The annual price cannot be more than twelve times the monthly price.";
                if (dto.OveragePerSeatMajor is < 0) return "The overage price cannot be negative.";
                break;
            case AssessPlanKind.Trial:
            case AssessPlanKind.Custom:
                // Any supplied price field fails; the message then depends on which of the two
                // kinds was sent.
                if (dto.AmountMajor is not null || dto.AnnualAmountMajor is not null || dto.OveragePerSeatMajor is not null)
                    return dto.Kind == AssessPlanKind.Trial
                        ? "The trial plan is free and cannot have a price or overage."
                        : "A custom plan is sold by contacting sales and cannot have a price.";
                break;
            // Catches values cast into the enum that are none of the three handled kinds.
            default:
                return "Unknown plan kind.";
        }

        if (dto.Kind != AssessPlanKind.Paid && dto.ExtraPrices.Count > 0)
            return "Only a paid plan can have a price in another currency.";
        // The ?? chain returns the first message found, checking extra prices, then included
        // features, then excluded features.
        return AssessPlanPricing.Validate(dto.ExtraPrices)
               ?? ValidateFeatureLines(dto.AvailableFeatures, "Included features")
               ?? ValidateFeatureLines(dto.NotAvailableFeatures, "Excluded features");
    }

    private static string? ValidateFeatureLines(string[]? lines, string label)
    {
        // A null list passes; Apply's Clean stores it as an empty JSON array.
        if (lines is null) return null;
        if (lines.Length > MaxFeatureLines) return $"{label}: at most {MaxFeatureLines} lines.";
        // Blank lines, or lines over 120 characters after trimming, fail; the 20-line cap counts
        // raw lines before any blanks are dropped.
        if (lines.Any(l => string.IsNullOrWhiteSpace(l) || l.Trim().Length > MaxFeatureLineLength))
            return $"{label}: each line must be 1 to {MaxFeatureLineLength} characters.";
        return null;
    }

    // Only one active trial is served at a time, so an admin cannot run two.
    private async Task<string?> CheckSingleActiveTrialAsync(UpsertAssessPlanDto dto, Guid? existingId, CancellationToken cancellationToken)
    {
        // Inactive trials and every other kind skip the query entirely.
        if (dto.Kind != AssessPlanKind.Trial || !dto.IsActive) return null;
        var otherActive = await _db.AssessPlans.AnyAsync(
            p => p.Kind == AssessPlanKind.Trial && p.IsActive && (existingId == null || p.Id != existingId), cancellationToken);
        return otherActive ? "There is already an active trial plan. Deactivate it first, or edit it instead." : null;
    }

    /// <summary>Only one plan is highlighted; saving another clears the others.</summary>
    private async Task ClearOtherHighlightsAsync(AssessPlan saved, CancellationToken cancellationToken)
    {
        // Only a highlighted plan that is also active and public unflags the others; a hidden
        // highlighted plan leaves existing highlights alone.
        if (!saved.IsHighlighted || !saved.IsActive || !saved.IsPublic) return;
        // Rows are loaded tracked and changed in memory only; nothing persists until the caller's
        // SaveChangesAsync.
        var others = await _db.AssessPlans.Where(p => p.Id != saved.Id && p.IsHighlighted).ToListAsync(cancellationToken);
        foreach (var other in others)
        {
            other.IsHighlighted = false;
            other.UpdatedAt = DateTimeOffset.UtcNow;
        }
    }

    private static void Apply(AssessPlan entity, UpsertAssessPlanDto dto)
    {
        // Blank descriptions are stored as null, and others are trimmed.
        entity.Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim();
        entity.Kind = dto.Kind;
        entity.AmountMajor = dto.AmountMajor;
        entity.AnnualAmountMajor = dto.AnnualAmountMajor;
        entity.IncludedSeatsPerMonth = dto.IncludedSeatsPerMonth;
        entity.OveragePerSeatMajor = dto.OveragePerSeatMajor;
        AssessPlanPricing.WriteExtras(entity, dto.ExtraPrices);
        entity.MaxCandidatesPerSitting = dto.MaxCandidatesPerSitting;
        entity.MaxStaffUsers = dto.MaxStaffUsers;
        entity.MaxPapers = dto.MaxPapers;
        entity.MaxSittings = dto.MaxSittings;
        entity.LogoEnabled = dto.LogoEnabled;
        entity.CustomColourEnabled = dto.CustomColourEnabled;
        entity.PrintedSlipsEnabled = dto.PrintedSlipsEnabled;
        entity.ExcelExportEnabled = dto.ExcelExportEnabled;
        entity.PaperScoreGridEnabled = dto.PaperScoreGridEnabled;
        entity.AiEnabled = dto.AiEnabled;
        entity.AiMonthlyCredits = dto.AiMonthlyCredits;
        entity.ConfirmationEmailsEnabled = dto.ConfirmationEmailsEnabled;
        entity.FileUploadsEnabled = dto.FileUploadsEnabled;
        entity.StrictExamEnabled = dto.StrictExamEnabled;
        entity.ResumeLaterEnabled = dto.ResumeLaterEnabled;
        entity.CertificatesEnabled = dto.CertificatesEnabled;
        entity.QuestionPoolsEnabled = dto.QuestionPoolsEnabled;
        entity.PaymentsEnabled = dto.PaymentsEnabled;
        entity.EventsEnabled = dto.EventsEnabled;
        entity.MaxEvents = dto.MaxEvents;
        entity.MaxRegistrationsPerEvent = dto.MaxRegistrationsPerEvent;
        entity.BookingsEnabled = dto.BookingsEnabled;
        entity.MaxBookingOffers = dto.MaxBookingOffers;
        entity.MaxBookingsPerMonth = dto.MaxBookingsPerMonth;
        entity.InvoicesEnabled = dto.InvoicesEnabled;
        entity.MaxInvoicesPerMonth = dto.MaxInvoicesPerMonth;
        // Lines are trimmed and blanks dropped before being serialised as a JSON array.
        entity.AvailableFeaturesJson = System.Text.Json.JsonSerializer.Serialize(Clean(dto.AvailableFeatures));
        entity.NotAvailableFeaturesJson = System.Text.Json.JsonSerializer.Serialize(Clean(dto.NotAvailableFeatures));
        entity.IsActive = dto.IsActive;
        entity.IsPublic = dto.IsPublic;
        entity.SortOrder = dto.SortOrder;
        // Copied as given; ClearOtherHighlightsAsync runs after Apply so that it sees this value.
        entity.IsHighlighted = dto.IsHighlighted;
        entity.BadgeText = string.IsNullOrWhiteSpace(dto.BadgeText) ? null : dto.BadgeText.Trim();
    }

    /// <summary>
    /// Turns [" A ", "", "B"] into ["A","B"], and turns null into an empty array.
    /// </summary>
    private static string[] Clean(string[]? lines) =>
        (lines ?? Array.Empty<string>()).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();

    // ---- packaged seats ------------------------------------------------------

    public async Task<IReadOnlyList<AssessSeatPackDto>> ListSeatPacksAsync(CancellationToken cancellationToken = default) =>
        (await _db.AssessSeatPacks.AsNoTracking().OrderBy(p => p.SortOrder).ThenBy(p => p.Seats).ToListAsync(cancellationToken)).Select(MapPack).ToList();

    /// <summary>
    /// Same flow as CreatePlanAsync, except that packs have no code and only the name must be
    /// unique.
    /// </summary>
    public async Task<Result<AssessSeatPackDto>> CreateSeatPackAsync(UpsertAssessSeatPackDto dto, CancellationToken cancellationToken = default)
    {
        var invalid = ValidatePack(dto);
        if (invalid is not null) return Result<AssessSeatPackDto>.Failure(invalid);
        var name = dto.Name.Trim();
        if (await _db.AssessSeatPacks.AnyAsync(p => p.Name == name, cancellationToken))
            return Result<AssessSeatPackDto>.Failure($"A seat pack named '{name}' already exists.");

        var entity = new AssessSeatPack { Name = name };
        ApplyPack(entity, dto);
        _db.AssessSeatPacks.Add(entity);
        // Clears other pack highlights under the same active-and-public rule, saved in the same
        // SaveChangesAsync.
        await ClearOtherPackHighlightsAsync(entity, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessSeatPackDto>.Success(MapPack(entity));
    }

    public async Task<Result<AssessSeatPackDto>> UpdateSeatPackAsync(Guid id, UpsertAssessSeatPackDto dto, CancellationToken cancellationToken = default)
    {
        // Tracked load, checked before validation as in UpdatePlanAsync.
        var entity = await _db.AssessSeatPacks.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        if (entity is null) return Result<AssessSeatPackDto>.Failure("Seat pack not found.");
        var invalid = ValidatePack(dto);
        if (invalid is not null) return Result<AssessSeatPackDto>.Failure(invalid);
        var name = dto.Name.Trim();
        // Checks name uniqueness only when the name changes, excluding this pack's own row.
        if (!string.Equals(entity.Name, name, StringComparison.Ordinal) && await _db.AssessSeatPacks.AnyAsync(p => p.Id != id && p.Name == name, cancellationToken))
            return Result<AssessSeatPackDto>.Failure($"A seat pack named '{name}' already exists.");
        entity.Name = name;
        ApplyPack(entity, dto);
        entity.UpdatedAt = DateTimeOffset.UtcNow;
        await ClearOtherPackHighlightsAsync(entity, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessSeatPackDto>.Success(MapPack(entity));
    }

    /// <summary>Null when the input is fine; otherwise a message naming the first fix needed.</summary>
    public static string? ValidatePack(UpsertAssessSeatPackDto dto)
    {
        // The name must be 1 to 60 characters after trimming.
        if ((dto.Name ?? string.Empty).Trim().Length is > 60 or 0)
            return "Pack name is required and must be 60 characters or fewer.";
        // Inclusive bounds; keeping Seats at least 1 gives PricePerSeat a non-zero divisor for
        // packs saved here.
        if (dto.Seats is < 1 or > 100000) return "Seats must be between 1 and 100,000.";
        if (dto.PriceMajor <= 0) return "Price must be above zero.";
        if (dto.ValidityMonths is < 1 or > 36) return "Validity must be between 1 and 36 months.";
        // The extra-price helper's message, or null, is the final result.
        return AssessSeatPackPricing.Validate(dto.ExtraPrices);
    }

    private static void ApplyPack(AssessSeatPack entity, UpsertAssessSeatPackDto dto)
    {
        // Name is set by the callers, so ApplyPack copies every other field.
        entity.Seats = dto.Seats;
        entity.PriceMajor = dto.PriceMajor;
        AssessSeatPackPricing.WriteExtras(entity, dto.ExtraPrices);
        entity.ValidityMonths = dto.ValidityMonths;
        entity.IsActive = dto.IsActive;
        entity.IsPublic = dto.IsPublic;
        entity.SortOrder = dto.SortOrder;
        entity.IsHighlighted = dto.IsHighlighted;
    }

    private async Task ClearOtherPackHighlightsAsync(AssessSeatPack saved, CancellationToken cancellationToken)
    {
        // Same rule as ClearOtherHighlightsAsync: only a highlighted pack that is also active and
        // public unflags the others, in memory only.
        if (!saved.IsHighlighted || !saved.IsActive || !saved.IsPublic) return;
        var others = await _db.AssessSeatPacks.Where(p => p.Id != saved.Id && p.IsHighlighted).ToListAsync(cancellationToken);
        foreach (var other in others)
        {
            other.IsHighlighted = false;
            other.UpdatedAt = DateTimeOffset.UtcNow;
        }
    }

    // ---- the public pricing page ---------------------------------------------

    public async Task<PublicAssessPricingDto> GetPublicPricingAsync(CancellationToken cancellationToken = default)
    {
        // The public page shows only rows that are both active and public, sorted as in the admin
        // lists.
        var plans = await _db.AssessPlans.AsNoTracking()
            .Where(p => p.IsActive && p.IsPublic)
            .OrderBy(p => p.SortOrder).ThenBy(p => p.Name).ToListAsync(cancellationToken);
        var packs = await _db.AssessSeatPacks.AsNoTracking()
            .Where(p => p.IsActive && p.IsPublic)
            .OrderBy(p => p.SortOrder).ThenBy(p => p.Seats).ToListAsync(cancellationToken);

        // Each pack carries its computed per-seat price, and its price list is not filtered by
        // Currency, unlike MapPack.
        return new PublicAssessPricingDto(
            Currency,
            plans.Select(MapPublicPlan).ToList(),
            packs.Select(p => new PublicAssessSeatPackDto(
                p.Id, p.Name, p.Seats, p.PriceMajor, PricePerSeat(p), p.ValidityMonths, p.IsHighlighted,
                AssessSeatPackPricing.All(p))).ToList());
    }

    /// <summary>Percentage saved by paying a year at once, or null when there is nothing to show.</summary>
    public static int? AnnualSavingPercent(decimal? monthly, decimal? annual)
    {
        // Null, zero or negative prices on either side produce no figure.
        if (monthly is not > 0 || annual is not > 0) return null;
        var twelveMonths = monthly!.Value * 12m;
        // With monthly 100 and annual 1000, twelve months is 1200 and the saving is 200/1200 =
        // 16.67%, which rounds to 17; an annual price at or above 1200 gives null.
        return annual!.Value < twelveMonths
            ? (int)Math.Round((twelveMonths - annual.Value) / twelveMonths * 100m, MidpointRounding.AwayFromZero)
            : null;
    }

    /// <summary>
    /// Rounded to two places with halves away from zero: 250 over 30 seats gives 8.33, and 1 over 8
    /// seats gives 0.13.
    /// </summary>
    public static decimal PricePerSeat(AssessSeatPack pack) =>
        Math.Round(pack.PriceMajor / pack.Seats, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The public shape sends Kind as text and adds the computed saving percentage. It omits the
    /// id, activity and ordering fields and most feature flags, and passes every price entry
    /// unfiltered.
    /// </summary>
    public static PublicAssessPlanDto MapPublicPlan(AssessPlan p) => new(
        p.Code, p.Name, p.Description, p.Kind.ToString(),
        p.AmountMajor, p.AnnualAmountMajor, AnnualSavingPercent(p.AmountMajor, p.AnnualAmountMajor),
        p.IncludedSeatsPerMonth, p.OveragePerSeatMajor,
        p.MaxCandidatesPerSitting, p.MaxStaffUsers, p.MaxPapers, p.MaxSittings,
        p.LogoEnabled, p.CustomColourEnabled, p.PrintedSlipsEnabled, p.ExcelExportEnabled, p.PaperScoreGridEnabled,
        SafeParseArray(p.AvailableFeaturesJson), SafeParseArray(p.NotAvailableFeaturesJson),
        p.IsHighlighted, p.BadgeText, AssessPlanPricing.All(p));

    /// <summary>
    /// Full admin shape, whose extra prices exclude the base Currency so that they line up with the
    /// ExtraPrices accepted on input.
    /// </summary>
    private static AssessPlanDto MapPlan(AssessPlan p) => new(
        p.Id, p.Code, p.Name, p.Description, p.Kind,
        p.AmountMajor, p.AnnualAmountMajor, p.IncludedSeatsPerMonth, p.OveragePerSeatMajor,
        p.MaxCandidatesPerSitting, p.MaxStaffUsers, p.MaxPapers, p.MaxSittings,
        p.LogoEnabled, p.CustomColourEnabled, p.PrintedSlipsEnabled, p.ExcelExportEnabled, p.PaperScoreGridEnabled,
        p.AiEnabled, p.AiMonthlyCredits, p.ConfirmationEmailsEnabled, p.FileUploadsEnabled,
        p.StrictExamEnabled, p.ResumeLaterEnabled, p.CertificatesEnabled, p.QuestionPoolsEnabled, p.PaymentsEnabled,
        p.EventsEnabled, p.MaxEvents, p.MaxRegistrationsPerEvent,
        p.BookingsEnabled, p.MaxBookingOffers, p.MaxBookingsPerMonth,
        p.InvoicesEnabled, p.MaxInvoicesPerMonth,
        SafeParseArray(p.AvailableFeaturesJson), SafeParseArray(p.NotAvailableFeaturesJson),
        p.IsActive, p.IsPublic, p.SortOrder, p.IsHighlighted, p.BadgeText, p.CreatedAt, p.UpdatedAt,
        AssessPlanPricing.All(p).Where(x => x.Currency != Currency).ToList());

    /// <summary>
    /// Admin pack shape, with the per-seat price computed and base-currency entries removed from
    /// the price list.
    /// </summary>
    private static AssessSeatPackDto MapPack(AssessSeatPack p) => new(
        p.Id, p.Name, p.Seats, p.PriceMajor, PricePerSeat(p), p.ValidityMonths, p.IsActive, p.IsPublic, p.SortOrder, p.IsHighlighted, p.CreatedAt, p.UpdatedAt,
        AssessSeatPackPricing.All(p).Where(x => x.Currency != Currency).ToList());

    /// <summary>
    /// Blank text, a JSON null or unparsable JSON all yield an empty array, so one bad stored value
    /// does not break a listing.
    /// </summary>
    private static string[] SafeParseArray(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return Array.Empty<string>();
        try { return System.Text.Json.JsonSerializer.Deserialize<string[]>(json) ?? Array.Empty<string>(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Compiled once and shared by every ValidatePlan call.
    /// </summary>
    private static readonly Regex CodePattern = new("^[a-z0-9]+(-[a-z0-9]+)*$", RegexOptions.Compiled);
}
