using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Context;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Calsario.Hubtel;

namespace RalleTo.Application.Assess;

public class AssessEventService : IAssessEventService
{
    public async Task<IdDto<Guid>> CreateAsync(SaveAssessEventRequest request, Guid? organizationId, CancellationToken ct)
    {
        var (app, id) = await RequireAsync(organizationId, ct);

        // Keep the currency aligned with the organisation's ticketable ability.
        var rules = await _currency.GetRulesAsync(app.Id, ct);
        var entity = new AssessEvent { OrganizationId = app.Id };
        ApplyRequest(entity, request);
        // A currency is forced only when the organisation's rules enforce it. With null, the
        // currency from the request is kept.
        AlignCurrency(entity, rules.AbilityEnforced ? rules.CurrencyCode : null);
        // This runs after the request is applied, so it sees the final values.
        EnsureSelfServiceCurrencyRule(request, app);

        // The slug comes from the title after the request is applied and is made unique across
        // events.
        entity.Slug = await UniqueSlugAsync(entity.Title, null, ct);
        _db.AssessEvents.Add(entity);
        // Children are staged before the single save, so the event and its children are written
        // together.
        await ReplaceChildrenAsync(entity.Id, request, ct);
        await _db.SaveChangesAsync(ct);
        Activity.Record(id, AuditAction.EventCreated, "Event", entity.Id.ToString(), new { entity.Title });
        return new IdDto<Guid>(entity.Id);
    }

    public async Task<IReadOnlyList<AssessEventRowDto>> ListAsync(Guid? organizationId, CancellationToken ct)
    {
        var (app, _) = await RequireAsync(organizationId, ct);
        var events = await _db.AssessEvents.Where(e => e.OrganizationId == app.Id).OrderBy(e => e.StartsAt).ToListAsync(ct);
        var ids = events.Select(e => e.Id).ToList();
        // With no events, the registrations query is skipped, avoiding an empty IN list.
        var regs = ids.Count == 0
            ? new List<RegLite>()
            : await _db.AssessEventRegistrations.Where(r => ids.Contains(r.EventId))
                .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount)).ToListAsync(ct);
        var now = DateTimeOffset.UtcNow;

        // Go-live slug — same source the public site uses, so the list's link matches.
        var slug = await _db.AssessSites
            .Where(s => s.OrganizationId == app.Id && s.GoLiveEventId != null)
            .Select(s => s.PublicSlug).FirstOrDefaultAsync(ct);

        return [.. events.Select(e =>
        {
            // Registrations are split per event in memory, one pass over the loaded list for each
            // event.
            var counts = CountsOf(regs.Where(r => r.EventId == e.Id));
            return new AssessEventRowDto
            {
                Id = e.Id,
                Title = e.Title,
                Slug = e.Slug,
                Status = EffectiveStatus(e, counts.Going, now),
                StartsAt = e.StartsAt,
                EndsAt = e.EndsAt,
                Where = e.IsOnline ? "Online" : e.VenueName,
                IsOnline = e.IsOnline,
                Capacity = e.Capacity,
                Counts = counts,
                Link = PublicLink(slug, e.Slug),
            };
        })];
    }

    public async Task<AssessEventDto> GetAsync(Guid id, Guid? organizationId, CancellationToken ct)
    {
        var (app, _) = await RequireAsync(organizationId, ct);
        // The lookup is scoped to the organisation, so an id from another organisation behaves
        // exactly like a missing one.
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        var regs = await _db.AssessEventRegistrations.Where(r => r.EventId == id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount)).ToListAsync(ct);

        return new AssessEventDto
        {
            Id = e.Id,
            Title = e.Title,
            Slug = e.Slug,
            Description = e.Description,
            StartsAt = e.StartsAt,
            EndsAt = e.EndsAt,
            Timezone = e.Timezone,
            IsOnline = e.IsOnline,
            VenueName = e.VenueName,
            Address = e.Address,
            Capacity = e.Capacity,
            Status = EffectiveStatus(e, regs.Where(r => r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests), DateTimeOffset.UtcNow),
            CurrencyCode = e.CurrencyCode,
            PriceMinor = e.PriceMinor,
            Counts = CountsOf(regs),
            TicketTypes = [.. (await _db.AssessEventTicketTypes.Where(t => t.EventId == id).ToListAsync(ct))
                .OrderBy(t => t.SortOrder).Select(t => new AssessEventTicketTypeDto
                {
                    Id = t.Id,
                    Name = t.Name,
                    Description = t.Description,
                    PriceMinor = t.PriceMinor,
                    Quantity = t.Quantity,
                })],
            Fields = [.. (await _db.AssessEventFields.Where(f => f.EventId == id).ToListAsync(ct))
                .OrderBy(f => f.SortOrder).Select(f => new AssessEventFieldDto
                {
                    Label = f.Label,
                    Type = f.Type.ToString(),
                    Options = f.Options,
                    IsRequired = f.IsRequired,
                    HelpText = f.HelpText,
                })],
        };
    }

    public async Task<bool> UpdateAsync(Guid id, SaveAssessEventRequest request, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);

        var mails = new List<PendingMail>();
        string? failure = null;

        // The execution strategy may run this whole body again on a transient connection failure.
        // Everything inside must be repeatable, and each attempt opens its own transaction.
        var saved = await _db.Database.CreateExecutionStrategy().ExecuteAsync(async strategyCt =>
        {
            await using var tx = await _db.Database.BeginTransactionAsync(strategyCt);
            var saved = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, strategyCt);
            if (saved is null)
                return false;
            // The request is applied to a detached entity first. The tracked row is only
            // overwritten after the registration checks have passed.
            var e = new AssessEvent { OrganizationId = app.Id };

            // This is cleared at the start of each attempt, so a failure message from an earlier
            // attempt can't outlive a later successful one.
            failure = null;
            ApplyRequest(e, request);
            // Returning false without committing leaves the transaction to roll back when it is
            // disposed, so nothing from this attempt is saved.
            await ProcessRegistrationsAsync(id, e, request, mails, strategyCt).OnFailure(x => failure = x);
            if (failure is not null)
                return false;

            // Keep the currency aligned with the organisation's ticketable ability.
            var rules = await _currency.GetRulesAsync(app.Id, strategyCt);
            AlignCurrency(e, rules.AbilityEnforced ? rules.CurrencyCode : null);

            EnsureSelfServiceCurrencyRule(request, app);

            saved.Title = e.Title;
            saved.Slug = e.Slug;
            saved.Description = e.Description;
            saved.StartsAt = e.StartsAt;
            saved.EndsAt = e.EndsAt;
            saved.Timezone = e.Timezone;
            saved.VenueName = e.VenueName;
            saved.Address = e.Address;
            saved.IsOnline = e.IsOnline;
            saved.OnlineUrl = e.OnlineUrl;
            saved.Capacity = e.Capacity;
            saved.Status = e.Status;
            saved.CurrencyCode = e.CurrencyCode;
            saved.PriceMinor = e.PriceMinor;
            
            // Children are replaced inside the same transaction, so the event fields and its
            // ticket types and fields commit or roll back together.
            await ReplaceChildrenAsync(saved.Id, request, strategyCt);
            await _db.SaveChangesAsync(strategyCt);
            await tx.CommitAsync(strategyCt);
            return true;
        }, ct);

        // Mails go out only after the commit. A rolled-back or not-found update never notifies
        // anyone.
        if (saved)
            await SendQueuedMailsAsync(mails, orgId, ct);
        // The failure is raised after the strategy has finished. By then the transaction is
        // already disposed, and the error does not pass through the retry handling.
        if (failure is not null)
            throw new InvalidOperationException(failure);

        // False means no event with this id exists in the caller's organisation.
        return saved;
    }

    public async Task<IReadOnlyList<AssessEventTicketTypeInfoDto>> TicketInventoryAsync(string slug, CancellationToken ct)
    {
        // Public lookup is by slug alone, with no organisation scope. Deleted events are treated
        // as missing.
        var e = await _db.AssessEvents.AsNoTracking().SingleOrDefaultAsync(x => x.Slug == slug && !x.IsDeleted, ct)
            ?? throw new KeyNotFoundException("Event not found.");
        var types = await _db.AssessEventTicketTypes.AsNoTracking().Where(t => t.EventId == e.Id).OrderBy(t => t.SortOrder).ToListAsync(ct);
        var regs = await _db.AssessEventRegistrations.AsNoTracking().Where(r => r.EventId == e.Id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount)).ToListAsync(ct);
        return [.. types.Select(t => new AssessEventTicketTypeInfoDto
        {
            Id = t.Id,
            Name = t.Name,
            Quantity = t.Quantity,
            Taken = regs.Where(r => r.TicketTypeId == t.Id && r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests),
        })];
    }

    public async Task<PublicEventDto?> GetPublicAsync(string slug, CancellationToken ct)
    {
        // Unlike the inventory call, a missing or deleted slug returns null here instead of
        // throwing.
        var e = await _db.AssessEvents.AsNoTracking().SingleOrDefaultAsync(x => x.Slug == slug && !x.IsDeleted, ct);

        if (e is null)
            return null;

        // Live counts so the public page can show what's left (tickets and capacity).
        var regs = await _db.AssessEventRegistrations.AsNoTracking().Where(r => r.EventId == e.Id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount)).ToListAsync(ct);

        var types = await _db.AssessEventTicketTypes.AsNoTracking().Where(t => t.EventId == e.Id).OrderBy(t => t.SortOrder).ToListAsync(ct);
        var fields = await _db.AssessEventFields.AsNoTracking().Where(f => f.EventId == e.Id).OrderBy(f => f.SortOrder).ToListAsync(ct);

        return new PublicEventDto
        {
            Title = e.Title,
            Slug = e.Slug,
            Description = e.Description,
            StartsAt = e.StartsAt,
            EndsAt = e.EndsAt,
            Timezone = e.Timezone,
            IsOnline = e.IsOnline,
            VenueName = e.VenueName,
            Address = e.Address,
            CurrencyCode = e.CurrencyCode,
            Status = EffectiveStatus(e, regs.Where(r => r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests), DateTimeOffset.UtcNow),
            Capacity = e.Capacity,
            SpotsLeft = AssessInventory.SpotsLeft(e.Capacity, regs.Select(r => (r.Status, r.Guests))),
            TicketTypes = [.. types.Select(t => new PublicTicketTypeDto
            {
                Id = t.Id,
                Name = t.Name,
                Description = t.Description,
                PriceMinor = t.PriceMinor,
                Quantity = t.Quantity,
                Sold = regs.Where(r => r.TicketTypeId == t.Id && r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests),
                SortOrder = t.SortOrder,
            })],

            Fields = [.. fields.Select(f => new PublicEventFieldDto
            {
                Id = f.Id,
                Label = f.Label,
                Type = f.Type.ToString(),
                Options = f.Options,
                IsRequired = f.IsRequired,
                HelpText = f.HelpText,
            })],
        };
    }

    public async Task<IdDto<Guid>> DuplicateAsync(Guid id, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var source = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();

        var copy = new AssessEvent { OrganizationId = app.Id };
        // The copy goes through the same request path as a create. Registrations are not copied.
        ApplyRequest(copy, await EventAsRequestAsync(source, ct));
        // Title200 is applied after the suffix, so a long title is trimmed to fit once " (copy)"
        // is added.
        copy.Title = Title200(source.Title + " (copy)");
        copy.Slug = await UniqueSlugAsync(copy.Title, null, ct);
        // A copy always starts as a draft, whatever the source status was.
        copy.Status = AssessEventStatus.Draft;

        _db.AssessEvents.Add(copy);
        await _db.SaveChangesAsync(ct);
        Activity.Record(orgId, AuditAction.EventDuplicated, "Event", copy.Id.ToString(), new { copy.Title, from = source.Title });
        return new IdDto<Guid>(copy.Id);
    }

    public async Task<int> ImportGuestsAsync(Guid id, IReadOnlyList<AssessGuestImportRowDto> rows, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var source = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        var types = await _db.AssessEventTicketTypes.Where(t => t.EventId == id).OrderBy(t => t.SortOrder).ToListAsync(ct);

        // Resolve a ticket column by exact name only — ignore blank or unrecognised names.
        var byName = types.GroupBy(t => t.Name.Trim(), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);

        // Rows without a name or a plausible email are dropped silently. They show up only as the
        // skipped count in the audit entry.
        var good = rows.Where(r => !string.IsNullOrWhiteSpace(r.Name) && AssessMailPolicy.IsPlausible(r.Email)).ToList();
        // Rows whose ticket name is blank or unknown fall into the null group and are checked
        // against the event capacity instead. Each row counts 1 + Guests, so two rows with 0 and 3
        // guests count 5.
        var counts = good.GroupBy(r => r.TicketType is not null && byName.TryGetValue(r.TicketType.Trim(), out var tid) ? tid : (Guid?)null)
            .Select(g => new { TicketTypeId = g.Key, Guests = g.Sum(r => 1 + r.Guests) }).OrderBy(x => x.TicketTypeId).ToList();

        // First strict match decides — whole file refuses, nothing imported.
        foreach (var g in counts)
        {
            var limit = g.TicketTypeId is Guid tid ? types.Find(t => t.Id == tid)?.Quantity : source.Capacity;
            // Each ticket group is checked against the live count before anything is added. A null
            // limit means no cap, so the check is skipped. For example, a limit of 50 with 45
            // active leaves 5, and a group of 6 rows refuses the whole file.
            if (AssessInventory.SpotsLeft(limit, await ActiveCountsAsync(source, ct)) is { } left && g.Guests > left)
                throw new InvalidOperationException(left == 0 ? "Sold out." : $"Only {left} spots left.");
        }

        _db.AssessEventRegistrations.AddRange(good.Select(r => new AssessEventRegistration
        {
            EventId = id,
            TicketTypeId = r.TicketType is not null && byName.TryGetValue(r.TicketType.Trim(), out var tid) ? tid : null,
            Name = r.Name.Trim(),
            Email = r.Email.Trim(),
            Phone = string.IsNullOrWhiteSpace(r.Phone) ? null : r.Phone.Trim(),
            Guests = r.Guests,
        }));
        // One save for all rows: either every kept row is imported or none is.
        await _db.SaveChangesAsync(ct);
        Activity.Record(orgId, AuditAction.GuestImported, "Event", id.ToString(), new { imported = good.Count, skipped = rows.Count - good.Count });
        return good.Count;
    }

    public async Task<AssessEventDto> ConcludeAsync(Guid id, bool? shareOnly, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        // Cancelled and archived events keep their status. Only other statuses become Completed.
        if (e.Status is not (AssessEventStatus.Cancelled or AssessEventStatus.Archived))
            e.Status = AssessEventStatus.Completed;
        // Only a caller who chooses it turns ticket sales off — there is no default.
        if (shareOnly is bool so)
            e.ShareOnly = so;
        await _db.SaveChangesAsync(ct);
        Activity.Record(orgId, AuditAction.EventStatusChanged, "Event", id.ToString(), new { to = e.Status.ToString() });
        return await GetAsync(id, organizationId, ct);
    }

    public async Task<bool> DeleteAsync(Guid id, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct);
        if (e is null)
            return false;

        // A ticket holder is offered the refund the preview gave — never left with nothing.
        await RefundService.RefundHoldersAsync(id, RefundReason.EventDeleted, ct);
        // This is a soft delete. The row remains, and public lookups skip it through IsDeleted.
        e.IsDeleted = true;
        e.Status = AssessEventStatus.Archived;
        await _db.SaveChangesAsync(ct);
        Activity.Record(orgId, AuditAction.EventDeleted, "Event", id.ToString(), new { });
        return true;
    }

    
    private async Task<AssessEventRegistration> GetRegistrationEntityAsync(Guid id, Guid? organizationId, CancellationToken ct)
    {
        var (app, _) = await RequireAsync(organizationId, ct);
        var r = await _db.AssessEventRegistrations.SingleOrDefaultAsync(x => x.Id == id, ct)
            ?? throw new KeyNotFoundException();
        // A registration is reachable only through an event owned by the caller's organisation.
        // Another organisation's id reads as not found.
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == r.EventId && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        return r;
    }

    // Groups formed at registration, keyed by the leader — used to show the group and expand it.
    public async Task<Dictionary<Guid, AssessEventRegistrationGroupInfoDto>> GroupMapAsync(IEnumerable<Guid> leaderIds, CancellationToken ct)
    {
        var leaders = leaderIds.ToList();
        // An empty input returns an empty map without touching the database.
        if (leaders.Count == 0)
            return [];

        // A lead appears in its own group only if its GroupLeadRegistrationId points at itself.
        // Otherwise LeadName falls back to the first member returned.
        var rows = await _db.AssessEventRegistrations.Where(r => r.GroupLeadRegistrationId != null && leaders.Contains(r.GroupLeadRegistrationId!.Value))
            .Select(r => new { Leader = r.GroupLeadRegistrationId!.Value, Member = r.Id, r.Name, r.Email, r.Phone, r.Status }).ToListAsync(ct);

        return rows.GroupBy(r => r.Leader).ToDictionary(g => g.Key, g =>
        {
            var members = g.ToList();
            var leader = members.FirstOrDefault(m => m.Member == g.Key);
            return new AssessEventRegistrationGroupInfoDto
            {
                LeadName = leader?.Name ?? members[0].Name,
                MemberCount = members.Count,
                CancelledCount = members.Count(m => m.Status == AssessRegistrationStatus.Cancelled),
                Members = [.. members.Select(m => new AssessEventRegistrationGroupMemberDto
                {
                    Id = m.Member,
                    Name = m.Name,
                    Email = m.Email,
                    Phone = m.Phone,
                    Status = m.Status.ToString(),
                })],
            };
        });
    }

    // A settled payment wins over the registration's own recorded amount; the latest one counts.
    private async Task<Dictionary<Guid, long?>> TrueAmounts(IEnumerable<AssessEventRegistration> regs, CancellationToken ct)
    {
        var ids = regs.Select(r => r.Id).ToList();
        // A paid complimentary payment counts only once it has a paid time. When several payments
        // exist, the one with the latest PaidAt is taken.
        var paid = (await _db.AssessPayments.Where(p => p.Purpose == AssessPaymentPurpose.EventRegistration
                && p.SubjectId != null && p.Status == AssessPaymentStatus.Paid
                && (p.PaidAt != null || !p.IsComplimentary) && ids.Contains(p.SubjectId!.Value))
            .ToListAsync(ct))
            .GroupBy(p => p.SubjectId!.Value)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(p => p.PaidAt).First());

        return regs.ToDictionary(r => r.Id, r => paid.TryGetValue(r.Id, out var p)
            ? p.AmountMinor
            // A cancelled booking tells the truth as cancelled — its dodged charge stays unknown, not a price.
            : AssessImportCoercion.Amount(AssessImportCoercion.Text(r.AmountPaid), UnisonCurrency.ResolveCode(r.AmountPaidCode), cancelled: r.Status == AssessRegistrationStatus.Cancelled));
    }

    public async Task<AssessEventExportDto> ExportRegistrantsAsync(Guid id, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        var types = (await _db.AssessEventTicketTypes.Where(t => t.EventId == id).ToListAsync(ct)).ToDictionary(t => t.Id, t => t.Name);
        var regs = await _db.AssessEventRegistrations.Where(r => r.EventId == id).OrderByDescending(r => r.RegisteredAt).ToListAsync(ct);

        // Only registrants who opted in to marketing within the consent window are exported.
        var cutoff = DateTimeOffset.UtcNow.AddMonths(-AssessPolicy.ExportConsentMonths);
        // Opt-in, registration date and email plausibility must all hold. A registrant who opted
        // in before the cutoff is left out.
        var keep = regs.Where(r => r.MarketingOptIn && r.RegisteredAt >= cutoff && AssessMailPolicy.IsPlausible(r.Email)).ToList();
        // A share-only event's registrants are not buyers — nothing is exported.
        if (app.ShareOnly)
            keep = [];

        async Task<List<AssessEventAnswerExportDto>?> AnswersOfAsync()
        {
            // With no one to export, no answers are queried, and the result carries null rather
            // than empty columns.
            if (keep.Count == 0)
                return null;
            var fields = (await _db.AssessEventFields.Where(f => f.EventId == id).OrderBy(f => f.SortOrder).ToListAsync(ct))
                .Where(f => f.Type is not (AssessEventInputType.File or AssessEventInputType.Signature)).ToList();
            if (fields.Count == 0)
                return null;
            var answers = await _db.AssessEventRegistrationAnswers.Where(a => keep.Select(r => r.Id).Contains(a.RegistrationId)).ToListAsync(ct);
            var byKey = answers.ToLookup(a => a.FieldId);
            var cols = fields.Select(f => new AssessEventAnswerExportDto { Label = f.Label, Type = f.Type.ToString(), AnswersByRegistration = [] }).ToList();
            for (var i = 0; i < fields.Count; i++)
            {
                var group = byKey[fields[i].Id].ToList();
                // Each answer array lines up index by index with the order of keep. A registrant
                // with no answer gets null in their slot.
                cols[i].AnswersByRegistration = keep.Select(r => group.FirstOrDefault(a => a.RegistrationId == r.Id)?.Value).ToArray();
            }
            return cols;
        }
        var amounts = await TrueAmounts(keep, ct);

        // Members travel to the cap together — never a lead without their people.
        var exported = AssessExportCap.Expand(keep.Select(r => r.GroupLeadRegistrationId ?? r.Id), () => id).Take(AssessPolicy.ExportGroupCap).ToList();
        var included = keep.Where(r => exported.Contains(r.Id)).ToList();
        var rows = included.Select(r => new AssessEventRegistrantExportDto
        {
            Name = r.Name,
            Email = r.Email,
            Phone = r.Phone,
            Country = r.Country,
            Ticket = r.TicketTypeId is Guid t && types.TryGetValue(t, out var tn) ? tn : null,
            Status = r.Status.ToString(),
            Guests = r.Guests,
            AdmittedCount = r.AdmittedCount,
            MarketingOptIn = r.MarketingOptIn,
            Role = r.GroupLeadRegistrationId is null ? AssessExportRole.Registrant : AssessExportRole.GroupMember,
            RegistrationId = r.Id,
            GroupedUnderId = r.GroupLeadRegistrationId,
            AmountMinor = amounts[r.Id],
            CurrencyCode = UnisonCurrency.ResolveCode(r.AmountPaidCode) ?? UnisonCurrency.ResolveCode(e.CurrencyCode),
            RegisteredAt = r.RegisteredAt,
        }).ToList();

        // The export itself is the disclosure — written for every export, whatever the client says.
        AssessDataAccess.Record(organizationId: orgId, kind: AssessDataAccessKind.ContactsExport, subject: e.Title,
            description: $"Exported {rows.Count} of {keep.Count} consenting registrants"
                + (exported.Count > 1 ? $" with their {exported.Count - rows.Count} group members" : ""),
            entityTable: "assess_events", entityId: e.Id, recordCount: rows.Count);

        return new AssessEventExportDto
        {
            Title = e.Title,
            Rows = rows,
            Answers = await AnswersOfAsync(),
            EligibleCount = keep.Count,
            ExcludedCount = regs.Count - included.Count,
            CurrencyCode = UnisonCurrency.ResolveCode(e.CurrencyCode),
            Denomination = e.CurrencyMode == AssessEventCurrencyMode.Seeds
                ? AssessPolicy.SeedsPerMetro : AssessPolicy.MinorPerCurrency,
        };
    }

    public async Task<InternalAssessEventRegistrationsDto> GetRegistrationsAsync(
        Guid id, AssessRegistrationSearchRequest search, Guid? organizationId, CancellationToken ct)
    {
        var (app, orgId) = await RequireAsync(organizationId, ct);
        var e = await _db.AssessEvents.SingleOrDefaultAsync(x => x.Id == id && x.OrganizationId == app.Id, ct)
            ?? throw new KeyNotFoundException();
        var types = (await _db.AssessEventTicketTypes.Where(t => t.EventId == id).ToListAsync(ct)).ToDictionary(t => t.Id, t => t.Name);
        var all = (await _db.AssessEventRegistrations.Where(r => r.EventId == id).ToListAsync(ct))
            .OrderByDescending(r => r.RegisteredAt).ToList();
        // Every registration id is passed in. Only those that lead a group get an entry, and the
        // others show no group.
        var groups = await GroupMapAsync(all.Select(r => r.Id), ct);
        var amounts = await TrueAmounts(all, ct);

        var rows = all.Where(r => AssessRegistrationSearch.Matches(r, search)).Select(r => new AssessEventRegistrantDto
        {
            Name = r.Name,
            Email = r.Email,
            Ticket = r.TicketTypeId is Guid t && types.TryGetValue(t, out var n) ? n : null,
            Status = r.Status.ToString(),
            Guests = r.Guests,
            AdmittedCount = r.AdmittedCount,
            AmountMinor = amounts[r.Id],
            CurrencyCode = UnisonCurrency.ResolveCode(r.AmountPaidCode) ?? UnisonCurrency.ResolveCode(e.CurrencyCode),
            RegisteredAt = r.RegisteredAt,
            GroupLeadRegistrationId = r.GroupLeadRegistrationId,
            Group = groups.TryGetValue(r.Id, out var grp) ? grp : null,
        }).ToList();

        return new InternalAssessEventRegistrationsDto
        {
            Title = e.Title,
            Private = e.Private,
            CurrencyMode = e.CurrencyMode,
            BankEncoded = !AssessCurrency.HasCurrencyAbility(app.Entitlements),
            Refundable = e is { Status: AssessEventStatus.Cancelled or AssessEventStatus.Completed },
            Registrations = rows,
        };
    }
}
