/*
 * Handles the assessment sittings of one organisation: listing, loading, creating, editing,
 * duplicating, publishing, closing, moving to a recycle bin, restoring and removing for good.
 * Create and update both pass the request through ApplyAsync. It checks the request against the
 * plan, existing candidates, attempts and paid payments, then writes onto the entity so that one
 * SaveChangesAsync persists it. After each change the caller gets a fresh DTO built by GetAsync
 * and ToDtoAsync. A sitting with attempts is binned by setting DeletedAt, which hides it from Load
 * and ListAsync, and PurgeExpiredAsync later removes it through RemoveForGoodAsync. The status
 * shown is derived from the clock by EffectiveStatus rather than read as stored.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessSittingService : IAssessSittingService
{
    /// <summary>
    /// How long a sitting stays in the recycle bin before it is removed for good.
    /// </summary>
    public const int BinDays = 30;

    /// <summary>
    /// Every query and save goes through this context. Entities loaded with tracking (Load with
    /// track true, or the FirstOrDefaultAsync calls in the delete methods) are persisted by the
    /// next SaveChangesAsync after their properties are set.
    /// </summary>
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Holds the short ids: one is reserved when a sitting is created and released by
    /// RemoveForGoodAsync, and NewShortIdAsync asks it whether a random id is free.
    /// </summary>
    private readonly ISlugService _slugs;
    private readonly string _baseUrl;
    /// <summary>
    /// Optional. When it is null, RemoveForGoodAsync still deletes the attempt rows but leaves
    /// uploaded files alone.
    /// </summary>
    private readonly IFileProxyService? _files;

    public AssessSittingService(IApplicationDbContext db, ISlugService slugs, IConfiguration config, IFileProxyService? files = null)
    {
        _db = db;
        _slugs = slugs;
        _files = files;
        // The trailing slash is trimmed so that the links built by appending "/slug" have a single
        // slash. A configured value ending in "/" gives the same links as one without it.
        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.example").TrimEnd('/');
    }

    /// <summary>
    /// Open, Scheduled, Closed or Draft, computed from the clock so a sitting that passes its
    /// closing time shows as closed without waiting for a background job.
    /// </summary>
    public static string EffectiveStatus(AssessSittingStatus status, DateTimeOffset? opensAt, DateTimeOffset? closesAt, DateTimeOffset now) =>
        status == AssessSittingStatus.Draft ? "Draft"
        : status == AssessSittingStatus.Closed || (closesAt.HasValue && now >= closesAt.Value) ? "Closed"
        : opensAt.HasValue && now < opensAt.Value ? "Scheduled"
        : "Open";

    /// <summary>
    /// Binned sittings are excluded and returned only as a count. Rows are ordered newest first by
    /// opening time, or by creation time for a sitting with no opening time. The projection counts
    /// candidates in the database, so no candidate rows are loaded.
    /// </summary>
    public async Task<AssessSittingListDto> ListAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var rows = await _db.AssessSittings.AsNoTracking()
            .Where(s => s.OrganizationId == organizationId && s.DeletedAt == null)
            .OrderByDescending(s => s.OpensAt ?? s.CreatedAt)
            .Select(s => new
            {
                s.Id, s.Title, s.PaperId, PaperTitle = s.Paper.Title, s.Paper.Kind, s.Status, s.OpensAt, s.ClosesAt,
                s.DurationMinutes, s.AccessMode, Candidates = s.Candidates.Count,
                OrganisationSlug = s.Organization.Slug, s.Slug, s.ShortId, s.UseShortLink,
            })
            .ToListAsync(cancellationToken);
        // One clock reading is shared by every row, so all statuses in the list are judged at the
        // same instant.
        var now = DateTimeOffset.UtcNow;
        // Binned sittings still count toward MaxSittings in CreateAsync, so the list reports them
        // beside that limit.
        var inBin = await _db.AssessSittings.AsNoTracking().CountAsync(s => s.OrganizationId == organizationId && s.DeletedAt != null, cancellationToken);
        // Null means the plan sets no limit, which CreateAsync treats as unlimited.
        var maxSittings = (await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken)).MaxSittings;
        // The link uses the short id at the root when UseShortLink is on. Otherwise it is the
        // organisation slug followed by the sitting slug.
        return new AssessSittingListDto
        {
            InBin = inBin,
            MaxSittings = maxSittings,
            Sittings = rows.Select(r => new AssessSittingSummaryDto
            {
                Id = r.Id, Title = r.Title, PaperId = r.PaperId, PaperTitle = r.PaperTitle, PaperKind = r.Kind.ToString(),
                Status = EffectiveStatus(r.Status, r.OpensAt, r.ClosesAt, now), OpensAt = r.OpensAt, ClosesAt = r.ClosesAt,
                DurationMinutes = r.DurationMinutes, AccessMode = r.AccessMode.ToString(), Candidates = r.Candidates,
                Link = r.UseShortLink ? $"{_baseUrl}/{r.ShortId}" : $"{_baseUrl}/{r.OrganisationSlug}/{r.Slug}",
            }).ToList(),
        };
    }

    /// <summary>
    /// The load is untracked and skips binned sittings and other organisations' sittings. Null
    /// means none of them matched.
    /// </summary>
    public async Task<AssessSittingDto?> GetAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var s = await Load(organizationId, sittingId, false, cancellationToken);
        return s is null ? null : await ToDtoAsync(s, cancellationToken);
    }

    /// <summary>
    /// Returns an empty list when the organisation is missing or not linked to a school, because
    /// FirstOrDefaultAsync then yields a null SchoolId. Only active classes are returned, sorted by
    /// name.
    /// </summary>
    public async Task<IReadOnlyList<AssessSchoolClassDto>> GetSchoolClassesAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var schoolId = await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId)
            .Select(o => o.SchoolId).FirstOrDefaultAsync(cancellationToken);
        if (schoolId is null) return [];
        return await _db.ClassRooms.AsNoTracking()
            .Where(c => c.SchoolId == schoolId && c.IsActive)
            .OrderBy(c => c.ClassName)
            .Select(c => new AssessSchoolClassDto { Id = c.Id, Name = c.ClassName })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The limit count has no DeletedAt filter, so binned sittings use up the plan until they are
    /// purged. For example, with a maximum of 3, two live sittings and one binned one block a new
    /// sitting. ApplyAsync runs before a slug or short id is made, so a rejected request reserves
    /// nothing.
    /// </summary>
    public async Task<Result<AssessSittingDto>> CreateAsync(Guid organizationId, Guid userId, SaveAssessSittingRequest request, CancellationToken cancellationToken = default)
    {
        var max = (await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken)).MaxSittings;
        if (max is not null && await _db.AssessSittings.CountAsync(s => s.OrganizationId == organizationId, cancellationToken) >= max)
            return Result<AssessSittingDto>.Failure($"Your plan allows {max} {(max == 1 ? "sitting" : "sittings")}. That includes sittings in the recycle bin, which are removed for good after {BinDays} days. Delete a sitting nobody has sat, or choose a bigger plan under Billing.");

        var sitting = new AssessSitting { OrganizationId = organizationId, CreatedByUserId = userId };
        // A new sitting cannot have attempts yet, so it is passed as unlocked and every setting,
        // including paper and access mode, is checked and written.
        var error = await ApplyAsync(sitting, request, organizationId, false, cancellationToken);
        if (error is not null) return Result<AssessSittingDto>.Failure(error);
        // Built from the title that ApplyAsync has already trimmed and set.
        sitting.Slug = await UniqueSlugAsync(organizationId, sitting.Title, cancellationToken);
        sitting.ShortId = await NewShortIdAsync(cancellationToken);
        // This reservation is only given up in RemoveForGoodAsync, not when the sitting is binned.
        _slugs.Reserve(sitting.ShortId, TenantSlugKind.AssessSitting, sitting.Id);

        _db.AssessSittings.Add(sitting);
        await _db.SaveChangesAsync(cancellationToken);
        // Re-reads through GetAsync so the result carries the derived values (status, links,
        // locks). The null-forgiving operator relies on the row having just been saved.
        return Result<AssessSittingDto>.Success(await GetAsync(organizationId, sitting.Id, cancellationToken))!;
    }

    /// <summary>
    /// Any attempt locks the sitting, voided ones included, because AnyAsync has no filter. While
    /// locked, ApplyAsync rejects changes to paper, access mode and the extra detail fields.
    /// </summary>
    public async Task<Result<AssessSittingDto>> UpdateAsync(Guid organizationId, Guid sittingId, SaveAssessSittingRequest request, CancellationToken cancellationToken = default)
    {
        var sitting = await Load(organizationId, sittingId, true, cancellationToken);
        if (sitting is null) return Result<AssessSittingDto>.Failure("Sitting not found.");
        var locked = await _db.AssessAttempts.AnyAsync(a => a.SittingId == sittingId, cancellationToken);
        var error = await ApplyAsync(sitting, request, organizationId, locked, cancellationToken);
        if (error is not null) return Result<AssessSittingDto>.Failure(error);
        // Set only after validation has passed. A rejected request returns before this line and
        // before any save.
        sitting.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessSittingDto>.Success(await GetAsync(organizationId, sitting.Id, cancellationToken))!;
    }

    /// <summary>
    /// A fresh copy of a sitting's set-up, without the link, the code or any candidates, ready to edit.
    /// </summary>
    public async Task<Result<AssessSittingDto>> DuplicateAsync(Guid organizationId, Guid userId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        // Works from the DTO and goes through CreateAsync, so the plan limit and every ApplyAsync
        // check apply again. If the paper has been unpublished since, the copy is refused. Opening
        // and closing times, the results release time, the shared code and the slug are not
        // copied. A shared-code copy therefore gets a newly generated code, and field ids are left
        // out so that ApplyFields adds new rows.
        var source = await GetAsync(organizationId, sittingId, cancellationToken);
        if (source is null) return Result<AssessSittingDto>.Failure("Sitting not found.");
        // Cut to the 200-character title limit. A 200-character title loses the whole " (copy)"
        // suffix and comes out unchanged.
        var copy = $"{source.Title} (copy)";
        var request = new SaveAssessSittingRequest
        {
            Title = copy.Length > 200 ? copy[..200] : copy,
            PaperId = source.PaperId,
            DurationMinutes = source.DurationMinutes,
            AccessMode = source.AccessMode,
            SchoolClassId = source.SchoolClassId,
            CollectName = source.CollectName,
            NameRequired = source.NameRequired,
            CollectEmail = source.CollectEmail,
            EmailRequired = source.EmailRequired,
            ResultsVisibility = source.ResultsVisibility,
            ShuffleQuestions = source.ShuffleQuestions,
            ShuffleOptions = source.ShuffleOptions,
            QuestionsPerCandidate = source.QuestionsPerCandidate,
            DrawPerCategory = source.DrawPerCategory,
            ShowQuestionNumbers = source.ShowQuestionNumbers,
            ShowTimer = source.ShowTimer,
            ShowProgressBar = source.ShowProgressBar,
            NavigationMode = source.NavigationMode,
            RequireFullscreen = source.RequireFullscreen,
            RequireSingleTab = source.RequireSingleTab,
            RequireSafeExamBrowser = source.RequireSafeExamBrowser,
            BlockCopyPaste = source.BlockCopyPaste,
            MaxTabSwitches = source.MaxTabSwitches,
            AllowContact = source.AllowContact,
            AutoSave = source.AutoSave,
            ShowMarks = source.ShowMarks,
            AllowResultPrint = source.AllowResultPrint,
            MaxResponses = source.MaxResponses,
            SendConfirmationEmail = source.SendConfirmationEmail,
            CertificateEnabled = source.CertificateEnabled,
            PassMarkPercent = source.PassMarkPercent,
            CompletionMessage = source.CompletionMessage,
            CodeLength = source.CodeLength,
            CodeStyle = source.CodeStyle,
            CodeGuessLimit = source.CodeGuessLimit,
            AllowResume = source.AllowResume,
            PaymentMode = source.PaymentMode,
            PriceMajor = source.PriceMajor,
            OrganisationPaysFee = source.OrganisationPaysFee,
            UseShortLink = source.UseShortLink,
            Fields = source.Fields.Select(f => new AssessSittingFieldDto
            {
                Label = f.Label,
                Type = f.Type,
                Options = f.Options,
                IsRequired = f.IsRequired,
                HelpText = f.HelpText,
                MinNumber = f.MinNumber,
                MaxNumber = f.MaxNumber,
            }).ToList(),
        };
        return await CreateAsync(organizationId, userId, request, cancellationToken);
    }

    /// <summary>
    /// Needs at least one question on the paper and a closing time still in the future. The first
    /// check only rejects Published, so a Closed sitting can be published again.
    /// </summary>
    public async Task<Result<AssessSittingDto>> PublishAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var sitting = await Load(organizationId, sittingId, true, cancellationToken);
        if (sitting is null) return Result<AssessSittingDto>.Failure("Sitting not found.");
        if (sitting.Status == AssessSittingStatus.Published) return Result<AssessSittingDto>.Failure("This sitting is already published.");
        if (!await _db.AssessQuestions.AnyAsync(q => q.PaperId == sitting.PaperId, cancellationToken))
            return Result<AssessSittingDto>.Failure("The form has no questions yet. Add some before publishing.");
        // A closing time equal to the current instant also counts as passed.
        if (sitting.ClosesAt is { } closesAt && closesAt <= DateTimeOffset.UtcNow)
            return Result<AssessSittingDto>.Failure("The closing time has already passed. Change it before publishing.");

        sitting.Status = AssessSittingStatus.Published;
        sitting.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessSittingDto>.Success(await GetAsync(organizationId, sitting.Id, cancellationToken))!;
    }

    /// <summary>
    /// Only the stored Published status moves to Closed. A sitting whose closing time has passed
    /// still has Published stored, and shows as Closed only through EffectiveStatus, so it can
    /// still be closed here.
    /// </summary>
    public async Task<Result<AssessSittingDto>> CloseAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var sitting = await Load(organizationId, sittingId, true, cancellationToken);
        if (sitting is null) return Result<AssessSittingDto>.Failure("Sitting not found.");
        if (sitting.Status != AssessSittingStatus.Published) return Result<AssessSittingDto>.Failure("Only a published sitting can be closed.");

        sitting.Status = AssessSittingStatus.Closed;
        sitting.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessSittingDto>.Success(await GetAsync(organizationId, sitting.Id, cancellationToken))!;
    }

    /// <summary>
    /// A sitting with no attempts skips the bin and is removed at once. One with attempts needs
    /// mayDeleteResponses and is then only binned. The Published check uses the stored status, so a
    /// sitting past its closing time must still be closed first.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid organizationId, Guid sittingId, bool mayDeleteResponses = false, CancellationToken cancellationToken = default)
    {
        var sitting = await _db.AssessSittings
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt == null, cancellationToken);
        if (sitting is null) return Result.Failure("Sitting not found.");
        if (sitting.Status == AssessSittingStatus.Published) return Result.Failure("Close this sitting before deleting it.");

        // Voided attempts count here too, so a sitting with only voided attempts still goes to the
        // bin rather than being removed.
        var hasAttempts = await _db.AssessAttempts.AnyAsync(a => a.SittingId == sittingId, cancellationToken);
        if (!hasAttempts)
        {
            await RemoveForGoodAsync(sitting, cancellationToken);
            return Result.Success();
        }
        if (!mayDeleteResponses) return Result.Failure("Candidates have sat this one. Only an admin can delete a sitting that has responses.");

        // Starts the BinDays count that PurgeExpiredAsync measures from. The slug and short id
        // stay reserved.
        sitting.DeletedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// What is in the recycle bin, with the date each item goes for good and how many responses and
    /// candidates it holds, so somebody looking for a sitting they deleted can still find it.
    /// </summary>
    public async Task<IReadOnlyList<AssessDeletedSittingDto>> BinAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // Responses counts only attempts that are not voided, while candidates are counted in
        // full. Newest deletions come first.
        var rows = await _db.AssessSittings.AsNoTracking()
            .Where(s => s.OrganizationId == organizationId && s.DeletedAt != null)
            .OrderByDescending(s => s.DeletedAt)
            .Select(s => new { s.Id, s.Title, PaperTitle = s.Paper.Title, s.DeletedAt, Responses = s.Attempts.Count(a => !a.IsVoided), Candidates = s.Candidates.Count })
            .ToListAsync(cancellationToken);
        var now = DateTimeOffset.UtcNow;
        return rows.Select(r =>
        {
            // The query's filter guarantees DeletedAt is set.
            var purge = r.DeletedAt!.Value.AddDays(BinDays);
            // DaysLeft rounds up, so a part day counts as a whole day. Deleted 29.5 days ago, the
            // purge is 0.5 days away and shows 1. An item past its date but not yet purged shows 0
            // because of Math.Max.
            return new AssessDeletedSittingDto
            {
                Id = r.Id,
                Title = r.Title,
                PaperTitle = r.PaperTitle,
                DeletedAt = r.DeletedAt.Value,
                PurgeAt = purge,
                DaysLeft = Math.Max(0, (int)Math.Ceiling((purge - now).TotalDays)),
                Responses = r.Responses,
                Candidates = r.Candidates,
            };
        }).ToList();
    }

    /// <summary>
    /// Clearing DeletedAt makes the sitting visible again to Load and ListAsync. Its slug and short
    /// id were never released while it was binned, so nothing needs reserving again.
    /// </summary>
    public async Task<Result> RestoreAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        var sitting = await _db.AssessSittings
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt != null, cancellationToken);
        if (sitting is null) return Result.Failure("That sitting is not in the recycle bin.");
        sitting.DeletedAt = null;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>Remove a sitting from the bin now, before the thirty days are up.</summary>
    public async Task<Result> DeleteForeverAsync(Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        // Only binned sittings qualify. A live sitting without attempts is removed through
        // DeleteAsync instead.
        var sitting = await _db.AssessSittings
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt != null, cancellationToken);
        if (sitting is null) return Result.Failure("That sitting is not in the recycle bin.");
        await RemoveForGoodAsync(sitting, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Remove everything that has sat in the bin for thirty days.
    /// </summary>
    public async Task<int> PurgeExpiredAsync(CancellationToken cancellationToken = default)
    {
        // Takes in every organisation, not one. A sitting deleted exactly BinDays ago is due. For
        // example, a run 30 days and a minute after a deletion removes that sitting.
        var cutoff = DateTimeOffset.UtcNow.AddDays(-BinDays);
        var due = await _db.AssessSittings.Where(s => s.DeletedAt != null && s.DeletedAt <= cutoff).ToListAsync(cancellationToken);
        // Each sitting is removed in turn with its own saves. If one fails partway, the sittings
        // before it stay removed and the exception ends the loop.
        foreach (var sitting in due) await RemoveForGoodAsync(sitting, cancellationToken);
        return due.Count;
    }

    /// <summary>
    /// The order is: uploaded files, then attempts, then the sitting, then the short id
    /// reservation. Files are deleted before any database row, so their addresses are still
    /// readable from the answers.
    /// </summary>
    private async Task RemoveForGoodAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        // Answers are included because their text holds the upload addresses scanned below.
        var attempts = await _db.AssessAttempts.Include(a => a.Answers).Where(a => a.SittingId == sitting.Id).ToListAsync(cancellationToken);
        // Only answers whose text UploadedUrl recognises as an upload yield an address. Every
        // other answer yields null and is skipped.
        if (_files is not null)
            foreach (var url in attempts.SelectMany(a => a.Answers).Select(a => UploadedUrl(a.Text)).Where(u => u is not null))
                await _files.DeleteAsync(url!, cancellationToken);

        // Attempts are deleted in a save of their own before the sitting's delete is saved.
        _db.AssessAttempts.RemoveRange(attempts);
        await _db.SaveChangesAsync(cancellationToken);
        _db.AssessSittings.Remove(sitting);
        await _db.SaveChangesAsync(cancellationToken);
        // Released only after the rows are gone, so the short id stays taken for as long as the
        // sitting exists.
        await _slugs.ReleaseAsync(TenantSlugKind.AssessSitting, sitting.Id, cancellationToken);
    }

    /// <summary>
    /// The address of the file for an upload answer, which is stored as its address followed by the
    /// name the candidate uploaded it under, or <c>null</c> for any other kind of answer.
    /// </summary>
    private static string? UploadedUrl(string? text) =>
        text is not null && text.Contains('|') && text.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? text[..text.IndexOf('|')]
            : null;

    /// <summary>
    /// Tracking is asked for by the callers that modify the sitting. Fields and Paper are included
    /// because ApplyFields, CheckFieldsUnchanged and ToDtoAsync read them. Binned sittings and
    /// other organisations' sittings return null.
    /// </summary>
    private Task<AssessSitting?> Load(Guid organizationId, Guid sittingId, bool track, CancellationToken cancellationToken)
    {
        var query = (track ? _db.AssessSittings.AsQueryable() : _db.AssessSittings.AsNoTracking());
        return query.Include(s => s.Fields).Include(s => s.Paper)
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId && s.DeletedAt == null, cancellationToken);
    }

    /// <summary>
    /// Checks a save against the form, what the plan allows and anything already fixed by candidates
    /// or payments, and writes it onto the sitting. Keeps the existing shared code while it still fits,
    /// so the code people were given still works. Returns the message to show, or <c>null</c>.
    /// </summary>
    private async Task<string?> ApplyAsync(AssessSitting sitting, SaveAssessSittingRequest request, Guid organizationId, bool locked, CancellationToken cancellationToken)
    {
        // Parsing ignores case, so "sharedcode" and "SharedCode" both match.
        if (!Enum.TryParse<AssessAccessMode>(request.AccessMode, true, out var accessMode)) return "Choose how candidates get in.";
        if (!Enum.TryParse<AssessResultsVisibility>(request.ResultsVisibility, true, out var visibility)) return "Choose what candidates see when they finish.";
        if (!Enum.TryParse<AssessNavigationMode>(request.NavigationMode, true, out var navigation)) return "Choose how candidates move through the form.";
        // Equal opening and closing times are rejected as well.
        if (request.OpensAt is { } opens && request.ClosesAt is { } closes && closes <= opens)
            return "The closing time must be after the opening time.";
        // Applies only when opening time, closing time and duration are all set. For example,
        // 09:00 to 09:45 with a 60-minute duration is rejected.
        if (request.ClosesAt is { } closesAt && request.DurationMinutes is { } minutes && request.OpensAt is { } opensAt
            && closesAt - opensAt < TimeSpan.FromMinutes(minutes))
            return "The sitting window is shorter than the time each candidate gets.";

        // While locked, the paper is not checked again because it cannot change. Only a change of
        // paper or access mode is refused here.
        if (locked)
        {
            if (request.PaperId != sitting.PaperId || accessMode != sitting.AccessMode)
                return "The form and how candidates get in cannot change once someone has started this sitting.";
        }
        else
        {
            // The paper must belong to this organisation and be published. A paper id from another
            // organisation is treated the same as none.
            var paper = await _db.AssessPapers.AsNoTracking()
                .Where(p => p.Id == request.PaperId && p.OrganizationId == organizationId)
                .Select(p => new { p.IsPublished }).FirstOrDefaultAsync(cancellationToken);
            if (paper is null) return "Choose a form for this sitting.";
            if (!paper.IsPublished) return "Publish the form first. A sitting can only use a published form.";
            // The SchoolStudents mode needs the organisation to have a linked school.
            if (accessMode == AssessAccessMode.SchoolStudents
                && !await _db.AssessOrganizations.AnyAsync(o => o.Id == organizationId && o.SchoolId != null, cancellationToken))
                return "Only a school linked to Renvovex can let students in with an admission number.";
        }

        // A class is kept only in SchoolStudents mode and is optional there. Every other mode
        // writes null.
        Guid? schoolClassId = null;
        if (accessMode == AssessAccessMode.SchoolStudents && request.SchoolClassId is { } classId)
        {
            var linkedSchoolId = await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId)
                .Select(o => o.SchoolId).FirstOrDefaultAsync(cancellationToken);
            if (linkedSchoolId is null || !await _db.ClassRooms.AnyAsync(c => c.Id == classId && c.SchoolId == linkedSchoolId, cancellationToken))
                return "Choose a class from your linked school.";
            schoolClassId = classId;
        }

        // A null request value keeps the sitting's current value, which for a new sitting is the
        // entity's default.
        var codeLength = request.CodeLength ?? sitting.CodeLength;
        // The range is inclusive: 4 and 10 pass, 3 and 11 fail.
        if (codeLength is < 4 or > 10) return "A code must be between 4 and 10 characters.";
        var codeStyle = AssessCodes.ParseStyle(request.CodeStyle);
        // A blank style keeps the current one. A non-blank style that ParseStyle rejects still
        // fails below.
        if (codeStyle is null && string.IsNullOrWhiteSpace(request.CodeStyle)) codeStyle = sitting.CodeStyle;
        if (codeStyle is not { } style) return "Choose digits, letters, or letters and digits for the code.";
        var guessLimit = request.CodeGuessLimit ?? sitting.CodeGuessLimit;
        if (guessLimit is < 3 or > 100) return "Allow between 3 and 100 wrong codes.";
        // Once candidates exist their codes exist, so length and style are fixed. The guess limit
        // can still change.
        if ((codeLength != sitting.CodeLength || style != sitting.CodeStyle)
            && await _db.AssessCandidates.AnyAsync(c => c.SittingId == sitting.Id, cancellationToken))
            return "The length and type of the codes are fixed once the sitting has candidates, since their codes already exist.";

        string? sharedCode = null;
        // A style or length set in the request is normalised and validated. Otherwise the current
        // code is kept if it still fits the length and style, and a new one is generated if not.
        // For example, a length change from 6 to 8 invalidates the old code and generates a new
        // one. Other modes store null at the later assignment.
        if (accessMode == AssessAccessMode.SharedCode)
        {
            var current = sitting.SharedCode is { } existingCode && AssessCodes.IsValid(existingCode, codeLength, style) ? existingCode : null;
            sharedCode = !string.IsNullOrWhiteSpace(request.SharedCode)
                ? AssessCodes.Normalise(request.SharedCode, style)
                : current ?? AssessCodes.Generate(codeLength, style);
            if (!AssessCodes.IsValid(sharedCode, codeLength, style))
                return $"The shared code must be exactly {codeLength} {AssessCodes.Describe(style)}.";
        }

        var plan = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        // These plan checks refuse only switching a feature on. A sitting that already has it, for
        // example from before a plan change, can keep it and save other edits.
        if (!plan.StrictExam
            && ((request.RequireFullscreen && !sitting.RequireFullscreen)
                || (request.RequireSingleTab && !sitting.RequireSingleTab)
                || (request.RequireSafeExamBrowser && !sitting.RequireSafeExamBrowser)
                || (request.MaxTabSwitches is not null && sitting.MaxTabSwitches is null)))
            return "Strict exam controls (fullscreen, one tab, Safe Exam Browser, handing in after page leaves) are not part of your plan.";
        if (!plan.ResumeLater && request.AllowResume && !sitting.AllowResume)
            return "Saving and continuing later is not part of your plan.";
        if (!plan.Certificates && request.CertificateEnabled && !sitting.CertificateEnabled)
            return "Certificates are not part of your plan.";
        if (!plan.QuestionPools && request.QuestionsPerCandidate is not null && sitting.QuestionsPerCandidate is null)
            return "Giving each candidate a draw of the questions is not part of your plan.";

        // IsDefined also rejects numeric strings such as "7", which TryParse accepts even when no
        // member has that value.
        if (!Enum.TryParse<AssessPaymentMode>(request.PaymentMode, true, out var paymentMode) || !Enum.IsDefined(paymentMode))
            return "Choose when people pay.";
        // Stays null for the None mode, and that null is what the paid-payment lock compares
        // against.
        long? priceMinor = null;
        if (paymentMode != AssessPaymentMode.None)
        {
            var rules = await AssessCurrency.ForOrganizationAsync(_db, organizationId, cancellationToken);
            // The price must be given and fall inside the organisation's currency range once
            // converted to minor units. Both bounds are inclusive.
            if (request.PriceMajor is not { } price
                || AssessMoney.ToMinor(price) < rules.MinPriceMinor || AssessMoney.ToMinor(price) > rules.MaxPriceMinor)
                return $"Charge {AssessCurrency.PriceRange(rules)}.";
            priceMinor = AssessMoney.ToMinor(price);
            // Without payments in the plan, unchanged paid settings can be saved again but not
            // altered.
            if (!plan.Payments && (sitting.PaymentMode != paymentMode || sitting.PriceMinor != priceMinor))
                return "Taking payments comes with a paid plan, and is not available on the free trial.";
            // The terms are required only when a sitting moves from no payment to a paid mode.
            if (sitting.PaymentMode == AssessPaymentMode.None
                && !await _db.AssessOrganizations.AnyAsync(o => o.Id == organizationId && o.PaymentTermsAcceptedAt != null, cancellationToken))
                return "Accept the terms for taking payments first. You can do that on the Wallet page.";
            // Paying before the form is allowed only with seat codes, and paying after it only
            // with a shared code or open access.
            if (paymentMode == AssessPaymentMode.BeforeForm && accessMode != AssessAccessMode.SeatCodes)
                return "Paying to get a code needs candidates to get in with their own code. Choose a personal code for each person.";
            if (paymentMode == AssessPaymentMode.AfterForm && accessMode is not (AssessAccessMode.SharedCode or AssessAccessMode.Open))
                return "Paying when handing in needs the form to be open to anyone with the link, or to use one shared code.";
        }

        // Forced to false when no payment is taken, so the flag cannot linger on a free sitting.
        var organisationPaysFee = paymentMode != AssessPaymentMode.None && request.OrganisationPaysFee;
        // Once any payment is Paid, the payment mode, price and fee flag are frozen.
        if (sitting.Id != Guid.Empty
            && (sitting.PaymentMode != paymentMode || sitting.PriceMinor != priceMinor || sitting.OrganisationPaysFee != organisationPaysFee)
            && await _db.AssessPayments.AnyAsync(p => p.SittingId == sitting.Id && p.Status == AssessPaymentStatus.Paid, cancellationToken))
            return "Somebody has paid for this sitting, so the price, when people pay and who covers the transaction fees cannot change. Make a copy of the sitting to change them.";
        // These payment values are written before the later checks. The later checks can still
        // return an error, and the caller then saves nothing.
        sitting.PaymentMode = paymentMode;
        sitting.PriceMinor = priceMinor;
        sitting.OrganisationPaysFee = organisationPaysFee;

        // While locked, the fields must match what is stored, and nothing is written. Otherwise
        // the list is replaced with the requested one.
        var fieldsError = locked ? CheckFieldsUnchanged(sitting, request.Fields) : ApplyFields(sitting, request.Fields);
        if (fieldsError is not null) return fieldsError;
        var slugError = await ApplySlugAsync(sitting, request, organizationId, cancellationToken);
        if (slugError is not null) return slugError;

        // The title is set before any slug is generated, because CreateAsync builds the slug from
        // it.
        sitting.Title = request.Title.Trim();
        // Paper, access mode and the question draw settings are written only while unlocked. On a
        // locked sitting a changed draw count is ignored rather than refused.
        if (!locked)
        {
            var perCandidate = request.QuestionsPerCandidate;
            if (perCandidate is not null)
            {
                // The check is skipped when the paper has no questions yet. Publishing such a
                // sitting is refused later anyway.
                var questionCount = await _db.AssessQuestions.CountAsync(q => q.PaperId == request.PaperId, cancellationToken);
                if (questionCount > 0 && perCandidate > questionCount)
                    return $"The form has {questionCount} {(questionCount == 1 ? "question" : "questions")}, so each candidate cannot be given {perCandidate}.";
            }
            sitting.PaperId = request.PaperId;
            sitting.AccessMode = accessMode;
            sitting.QuestionsPerCandidate = perCandidate;
            // Drawing per category needs a per-candidate count. With a null count it is stored as
            // false.
            sitting.DrawPerCategory = perCandidate is not null && request.DrawPerCategory;
        }

        // Reads sitting.PaperId after the assignment above, so a locked sitting is judged by its
        // stored paper.
        var isSurvey = await _db.AssessPapers.AsNoTracking()
            .AnyAsync(p => p.Id == sitting.PaperId && p.Kind == AssessFormKind.Survey, cancellationToken);
        sitting.SharedCode = sharedCode;
        sitting.CodeLength = codeLength;
        sitting.CodeStyle = style;
        sitting.CodeGuessLimit = guessLimit;
        sitting.ResultsReleaseAt = request.ResultsReleaseAt;
        sitting.AllowResume = request.AllowResume;
        sitting.OpensAt = request.OpensAt;
        sitting.ClosesAt = request.ClosesAt;
        sitting.DurationMinutes = request.DurationMinutes;
        sitting.SchoolClassId = schoolClassId;
        sitting.CollectName = request.CollectName;
        // Requiring a name or email only counts when it is collected. Collect off with required on
        // stores false.
        sitting.NameRequired = request.CollectName && request.NameRequired;
        sitting.CollectEmail = request.CollectEmail;
        sitting.EmailRequired = request.CollectEmail && request.EmailRequired;
        sitting.ResultsVisibility = visibility;
        sitting.ShuffleQuestions = request.ShuffleQuestions;
        sitting.ShuffleOptions = request.ShuffleOptions;
        sitting.UseShortLink = request.UseShortLink;
        sitting.NavigationMode = navigation;
        sitting.ShowQuestionNumbers = request.ShowQuestionNumbers;
        sitting.ShowTimer = request.ShowTimer;
        sitting.ShowProgressBar = request.ShowProgressBar;
        sitting.RequireFullscreen = request.RequireFullscreen;
        sitting.RequireSingleTab = request.RequireSingleTab;
        sitting.RequireSafeExamBrowser = request.RequireSafeExamBrowser;
        sitting.BlockCopyPaste = request.BlockCopyPaste;
        sitting.MaxTabSwitches = request.MaxTabSwitches;
        sitting.AllowContact = request.AllowContact;
        sitting.AutoSave = request.AutoSave;
        sitting.ShowMarks = request.ShowMarks;
        sitting.AllowResultPrint = request.AllowResultPrint;
        sitting.MaxResponses = request.MaxResponses;

        if (request.SendConfirmationEmail)
        {
            // Checked in two steps: the plan must allow confirmation emails, and the sitting must
            // both collect and require email.
            if (!await ConfirmationEmailsAllowedAsync(sitting.OrganizationId, cancellationToken))
                return (await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken))
                    .Say("Confirmation emails are not part of your plan.", "Confirmation emails are");
            if (!sitting.CollectEmail || !sitting.EmailRequired)
                return "Confirmation emails need the sitting to ask for, and require, each candidate's email.";
        }
        sitting.SendConfirmationEmail = request.SendConfirmationEmail;

        // The certificate settings are reset first, so they stay on only when this request enables
        // them and passes both checks. The pass mark defaults to 50 when none is given.
        sitting.CertificateEnabled = false;
        sitting.PassMarkPercent = null;
        if (request.CertificateEnabled)
        {
            if (isSurvey) return "Certificates are for quizzes.";
            if (visibility == AssessResultsVisibility.Nothing)
                return "Certificates need candidates to see their results. Choose what they see after they hand in.";
            sitting.CertificateEnabled = true;
            sitting.PassMarkPercent = request.PassMarkPercent ?? 50;
        }
        // A blank or whitespace-only message is stored as null. Any other message is trimmed.
        sitting.CompletionMessage = string.IsNullOrWhiteSpace(request.CompletionMessage) ? null : request.CompletionMessage.Trim();

        // A survey has no marks or time limit, so the exam-only settings are switched off.
        if (isSurvey)
        {
            // These overrides run last, so they win over anything the request set for a survey.
            sitting.DurationMinutes = null;
            sitting.ResultsVisibility = AssessResultsVisibility.Nothing;
            sitting.RequireFullscreen = false;
            sitting.RequireSingleTab = false;
            sitting.RequireSafeExamBrowser = false;
            sitting.BlockCopyPaste = false;
            sitting.MaxTabSwitches = null;
            sitting.ShuffleOptions = false;
            sitting.ShowTimer = false;
        }
        // Null means the request was accepted and written onto the sitting.
        return null;
    }

    /// <summary>
    /// Writes the extra details candidates are asked for onto the sitting. Anything genuinely new is
    /// added, anything no longer there is removed, and anything still there is updated, so the
    /// <see cref="AssessAnswer"/>s that point at it keep pointing at the right thing.
    /// </summary>
    private string? ApplyFields(AssessSitting sitting, List<AssessSittingFieldDto> requested)
    {
        // The dictionary of existing fields by id decides reuse. The seen set stops two requested
        // entries from claiming the same existing id, so the second becomes a new field. Labels
        // are compared without case, so "Email" and "email" clash.
        var existing = sitting.Fields.ToDictionary(f => f.Id);
        var kept = new List<AssessSittingField>();
        var seen = new HashSet<Guid>();
        var labels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < requested.Count; i++)
        {
            var f = requested[i];
            var label = f.Label.Trim();
            // The number in the message is 1-based, so the first entry is reported as detail 1.
            if (label.Length is > 100 or 0) return $"Extra detail {i + 1}: give it a name of 100 characters or fewer.";
            if (!labels.Add(label)) return $"Two extra details are both called \"{label}\".";
            if (!Enum.TryParse<AssessFieldType>(f.Type, true, out var type)) return $"\"{label}\": unknown type.";

            // Choices only make sense on a dropdown, and there their text has to be usable as one:
            // trimmed, different from each other, and not too long to read.
            var options = Array.Empty<string>();
            if (type == AssessFieldType.Dropdown)
            {
                // Blank choices are dropped before counting, so a list of three where one is blank
                // counts as two. Duplicates are judged in lower case.
                options = f.Options.Select(o => o.Trim()).Where(o => o.Length > 0).ToArray();
                if (options.Length is < 2 or > 50) return $"\"{label}\": give a list of between 2 and 50 choices.";
                if (options.Any(o => o.Length > 100) || options.Select(o => o.ToLowerInvariant()).Distinct().Count() != options.Length)
                    return $"\"{label}\": each choice must be different and 100 characters or fewer.";
            }

            // A question boxed in by two numbers, each optional, so they have to make sense on their own.
            decimal? minNumber = null, maxNumber = null;
            if (type == AssessFieldType.Number)
            {
                minNumber = f.MinNumber;
                maxNumber = f.MaxNumber;
                // Either bound may be missing. Both are compared only when both are given, and
                // equal values pass.
                if (minNumber is not null && maxNumber is not null && minNumber > maxNumber)
                    return $"\"{label}\": the lowest must be less than or equal to the highest.";
            }

            // Help under the label, capped in length.
            if (f.HelpText is { Length: > 300 }) return $"\"{label}\": help text must be 300 characters or fewer.";

            // One question per row: keep ones already there (by the id the page sent back), add new ones.
            AssessSittingField field;
            // An id that is unknown or already used makes a new field, which is added both to the
            // sitting and to the context.
            if (f.Id is { } id && existing.TryGetValue(id, out var current) && seen.Add(id))
            {
                field = current;
            }
            else
            {
                field = new AssessSittingField();
                sitting.Fields.Add(field);
                _db.AssessSittingFields.Add(field);
            }
            // SortOrder follows the request order, and CheckFieldsUnchanged and ToDtoAsync sort by
            // it.
            field.SortOrder = i;
            field.Label = label;
            field.Type = type;
            field.Options = options;
            field.IsRequired = f.IsRequired;
            field.HelpText = string.IsNullOrWhiteSpace(f.HelpText) ? null : f.HelpText.Trim();
            // Bounds are kept only on number fields, so a change of type clears them.
            field.MinNumber = type == AssessFieldType.Number ? minNumber : null;
            field.MaxNumber = type == AssessFieldType.Number ? maxNumber : null;
            kept.Add(field);
        }

        // Anything left over has been taken off the page. Remove it from the sitting now, but also
        // tell the database so, only where it was already saved: a new question that was added and
        // taken away again in one go was never saved, so there is nothing for the database to delete.
        foreach (var gone in sitting.Fields.Where(f => !kept.Contains(f)).ToList())
        {
            // The foreach runs over a ToList copy, because removing from sitting.Fields while
            // enumerating it directly would throw.
            sitting.Fields.Remove(gone);
            if (existing.ContainsKey(gone.Id)) _db.AssessSittingFields.Remove(gone);
        }
        return null;
    }

    /// <summary>
    /// Checks a save on a sitting that already has someone on it, so a page still showing the old
    /// boxes cannot blank out or rearrange the answers already saved against them.
    /// </summary>
    private static string? CheckFieldsUnchanged(AssessSitting sitting, List<AssessSittingFieldDto> requested)
    {
        // The fields are compared position by position after sorting by SortOrder. Each position
        // must match on id, trimmed label (case matters), type (case ignored), the required flag
        // and the trimmed choices. Swapping two fields fails because the ids then differ by
        // position. Help text and number bounds are not compared, and nothing is written, so those
        // stay as stored.
        var existing = sitting.Fields.OrderBy(f => f.SortOrder).ToList();
        var unchanged = existing.Count == requested.Count && existing.Select((f, i) =>
            requested[i].Id == f.Id
            && string.Equals(requested[i].Label.Trim(), f.Label, StringComparison.Ordinal)
            && string.Equals(requested[i].Type, f.Type.ToString(), StringComparison.OrdinalIgnoreCase)
            && requested[i].IsRequired == f.IsRequired
            && requested[i].Options.Select(o => o.Trim()).SequenceEqual(f.Options)).All(x => x);
        return unchanged ? null : "The extra details candidates are asked for cannot change once someone has started this sitting.";
    }

    /// <summary>
    /// Applies a new address for the sitting if one was asked for, checking its format and that no
    /// other sitting of the organisation already answers to it.
    /// </summary>
    private async Task<string?> ApplySlugAsync(AssessSitting sitting, SaveAssessSittingRequest request, Guid organizationId, CancellationToken cancellationToken)
    {
        // A blank request slug means no change. A sitting with an empty slug is skipped as well,
        // and CreateAsync sets its slug after ApplyAsync returns.
        if (string.IsNullOrWhiteSpace(request.Slug) || sitting.Slug.Length == 0) return null;
        var slug = SlugRules.Normalize(request.Slug);
        // An unchanged slug is accepted even while the short link is on.
        if (slug == sitting.Slug) return null;
        if (request.UseShortLink) return "The address cannot be edited while the shortened address is in use. Switch back to the full address first.";
        if (slug.Length < 3 || !SlugRules.IsValidFormat(slug))
            return "Use at least 3 lowercase letters, digits or single hyphens for the address, with no spaces.";
        // There is no DeletedAt filter, so a binned sitting's slug also counts as taken.
        var clash = await _db.AssessSittings.AnyAsync(s => s.OrganizationId == organizationId && s.Id != sitting.Id && s.Slug == slug, cancellationToken);
        if (clash) return "Another sitting already uses that address. Choose a different one.";

        sitting.Slug = slug;
        return null;
    }

    /// <summary>A slug from the title, with a number added while it is already taken.</summary>
    private async Task<string> UniqueSlugAsync(Guid organizationId, string title, CancellationToken cancellationToken)
    {
        // A title that gives no valid slug falls back to "sitting". The StartsWith query loads
        // every slug that starts with the full base, and a candidate built from a cut base is
        // checked against the database on its own.
        var baseSlug = SlugRules.IsValidFormat(Slugify(title)) ? Slugify(title) : "sitting";
        // There is no DeletedAt filter, so binned sittings keep their slugs taken. The prefix
        // match also loads longer slugs such as "quiz-night" for "quiz". Those are only compared
        // exactly, so they cause no false clash.
        var taken = await _db.AssessSittings.AsNoTracking()
            .Where(s => s.OrganizationId == organizationId && s.Slug.StartsWith(baseSlug)).Select(s => s.Slug).ToListAsync(cancellationToken);
        var candidate = baseSlug;
        // Numbering starts at 2, so clashes give "quiz", then "quiz-2", then "quiz-3".
        var n = 2;
        while (taken.Contains(candidate))
        {
            var suffix = $"-{n}";
            // For example, a 50-character base with "-12" is cut to 47 characters, and any
            // trailing hyphen is trimmed, so the slug stays within 50 characters.
            var trimmed = baseSlug.Length + suffix.Length > 50 ? baseSlug[..(50 - suffix.Length)].TrimEnd('-') : baseSlug;
            candidate = trimmed + suffix;
            if (trimmed != baseSlug && !taken.Contains(candidate)
                && await _db.AssessSittings.AsNoTracking().AnyAsync(s => s.OrganizationId == organizationId && s.Slug == candidate, cancellationToken))
                taken.Add(candidate);
            n++;
        }
        return candidate;
    }

    private static string Slugify(string value)
    {
        // Lowercases the text, turns "&" into "and" and collapses every run of other characters
        // into one hyphen. For example, "Maths & Science: Term 1" becomes
        // "maths-and-science-term-1". Non-ASCII letters become hyphens too, so a title made only
        // of them gives an empty string, and the caller then uses "sitting".
        var cleaned = Regex.Replace(value.ToLowerInvariant().Replace("&", " and "), "[^a-z0-9]+", "-").Trim('-');
        return cleaned.Length <= 50 ? cleaned : cleaned[..50].TrimEnd('-');
    }

    private async Task<string> NewShortIdAsync(CancellationToken cancellationToken)
    {
        // Each try draws 10 characters from the 36-symbol alphabet with the cryptographic
        // generator, which allows about 3.7 × 10^15 ids. The slug service decides availability.
        // After 20 taken ids in a row the method throws instead of looping further.
        for (var attempt = 0; attempt < 20; attempt++)
        {
            var id = string.Create(10, 0, (span, _) =>
            {
                for (var i = 0; i < span.Length; i++)
                    span[i] = ShortIdAlphabet[RandomNumberGenerator.GetInt32(ShortIdAlphabet.Length)];
            });
            if (await _slugs.IsAvailableAsync(id, cancellationToken)) return id;
        }
        throw new InvalidOperationException("Could not find a free short address.");
    }

    private const string ShortIdAlphabet = "abcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>Whether this tenant's plan lets them send a receipt email to everyone who finishes.</summary>
    private async Task<bool> ConfirmationEmailsAllowedAsync(Guid organizationId, CancellationToken cancellationToken) =>
        (await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken)).ConfirmationEmails;

    /// <summary>
    /// Runs several separate queries for counts, locks, the organisation slug and the class name.
    /// FirstAsync throws if the organisation row is missing. The lock flags reuse the server's own
    /// conditions: StructureLocked matches UpdateAsync's attempt check, CodesLocked matches the
    /// candidate check in ApplyAsync, and PaymentLocked matches the paid-payment check.
    /// </summary>
    private async Task<AssessSittingDto> ToDtoAsync(AssessSitting s, CancellationToken cancellationToken)
    {
        var paperQuestionCount = await _db.AssessQuestions.AsNoTracking().CountAsync(q => q.PaperId == s.PaperId, cancellationToken);
        var organisationSlug = await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == s.OrganizationId)
            .Select(o => o.Slug).FirstAsync(cancellationToken);
        // Fields are returned in SortOrder, the order that CheckFieldsUnchanged expects on a
        // locked sitting.
        var fields = s.Fields.OrderBy(f => f.SortOrder);
        var className = s.SchoolClassId is null ? null : await _db.ClassRooms.AsNoTracking()
            .Where(c => c.Id == s.SchoolClassId).Select(c => c.ClassName).FirstOrDefaultAsync(cancellationToken);
        // Counts only payments with the Paid status, the same condition that freezes payment
        // changes in ApplyAsync.
        var paymentLocked = await _db.AssessPayments.AsNoTracking().AnyAsync(p => p.SittingId == s.Id && p.Status == AssessPaymentStatus.Paid, cancellationToken);
        var codesLocked = await _db.AssessCandidates.AsNoTracking().AnyAsync(c => c.SittingId == s.Id, cancellationToken);
        var confirmationEmailsAvailable = await ConfirmationEmailsAllowedAsync(s.OrganizationId, cancellationToken);
        var candidates = await _db.AssessCandidates.AsNoTracking().Where(c => c.SittingId == s.Id).CountAsync(cancellationToken);
        return new AssessSittingDto
        {
            Id = s.Id,
            Title = s.Title,
            PaperId = s.PaperId,
            PaperTitle = s.Paper.Title,
            PaperKind = s.Paper.Kind.ToString(),
            PaperQuestionCount = paperQuestionCount,
            Status = EffectiveStatus(s.Status, s.OpensAt, s.ClosesAt, DateTimeOffset.UtcNow),
            IsPublished = s.Status == AssessSittingStatus.Published,
            OpensAt = s.OpensAt,
            ClosesAt = s.ClosesAt,
            DurationMinutes = s.DurationMinutes,
            AccessMode = s.AccessMode.ToString(),
            SchoolClassId = s.SchoolClassId,
            SchoolClassName = className,
            SharedCode = s.SharedCode,
            CodeLength = s.CodeLength,
            CodeStyle = s.CodeStyle.ToString(),
            CodeGuessLimit = s.CodeGuessLimit,
            ResultsReleaseAt = s.ResultsReleaseAt,
            AllowResume = s.AllowResume,
            PaymentMode = s.PaymentMode.ToString(),
            PriceMajor = s.PriceMinor is null ? null : AssessMoney.ToMajor(s.PriceMinor.Value),
            OrganisationPaysFee = s.OrganisationPaysFee,
            FeeMajor = s.PriceMinor is null ? null : AssessMoney.ToMajor(AssessMoney.Fee(s.PriceMinor.Value)),
            TotalMajor = s.PriceMinor is null ? null : AssessMoney.ToMajor(AssessMoney.Split(s.PriceMinor.Value, s.OrganisationPaysFee).Item1),
            CreditMajor = s.PriceMinor is null ? null : AssessMoney.ToMajor(AssessMoney.Split(s.PriceMinor.Value, s.OrganisationPaysFee).Item3),
            PaymentLocked = paymentLocked,
            CodesLocked = codesLocked,
            CollectName = s.CollectName,
            NameRequired = s.NameRequired,
            CollectEmail = s.CollectEmail,
            EmailRequired = s.EmailRequired,
            ResultsVisibility = s.ResultsVisibility.ToString(),
            ShuffleQuestions = s.ShuffleQuestions,
            ShuffleOptions = s.ShuffleOptions,
            QuestionsPerCandidate = s.QuestionsPerCandidate,
            DrawPerCategory = s.DrawPerCategory,
            NavigationMode = s.NavigationMode.ToString(),
            ShowQuestionNumbers = s.ShowQuestionNumbers,
            ShowTimer = s.ShowTimer,
            ShowProgressBar = s.ShowProgressBar,
            RequireFullscreen = s.RequireFullscreen,
            RequireSingleTab = s.RequireSingleTab,
            RequireSafeExamBrowser = s.RequireSafeExamBrowser,
            BlockCopyPaste = s.BlockCopyPaste,
            MaxTabSwitches = s.MaxTabSwitches,
            AllowContact = s.AllowContact,
            AutoSave = s.AutoSave,
            ShowMarks = s.ShowMarks,
            AllowResultPrint = s.AllowResultPrint,
            MaxResponses = s.MaxResponses,
            SendConfirmationEmail = s.SendConfirmationEmail,
            CertificateEnabled = s.CertificateEnabled,
            PassMarkPercent = s.PassMarkPercent,
            // Whether the plan lets them turn on the receipt email alongside their own settings.
            ConfirmationEmailsAvailable = confirmationEmailsAvailable,
            CompletionMessage = s.CompletionMessage,
            PaperCompletionMessage = s.Paper.CompletionMessage,
            Candidates = candidates,
            UseShortLink = s.UseShortLink,
            Slug = s.Slug,
            Link = $"{_baseUrl}/{organisationSlug}/{s.Slug}",
            ShortLink = $"{_baseUrl}/{s.ShortId}",
            StructureLocked = await _db.AssessAttempts.AsNoTracking().AnyAsync(a => a.SittingId == s.Id, cancellationToken),
            Fields = fields.Select(f => new AssessSittingFieldDto
            {
                Id = f.Id,
                Label = f.Label,
                Type = f.Type.ToString(),
                Options = f.Options,
                IsRequired = f.IsRequired,
                HelpText = f.HelpText,
                MinNumber = f.MinNumber,
                MaxNumber = f.MaxNumber,
            }).ToList(),
        };
    }
}
