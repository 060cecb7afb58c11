using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessEventService : IAssessEventService
{
    /// <summary>Most ticket types one event may sell.</summary>
    public const int MaxTicketTypes = 10;

    /// <summary>Most custom questions one event asks.</summary>
    public const int MaxFields = 10;

    /// <summary>Most guests one registration brings on top of the named person.</summary>
    public const int MaxGuests = 10;

    /// <summary>Most places one event may hold.</summary>
    public const int MaxCapacity = 100_000;

    private const int CodeLength = 8;

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender? _email;
    private readonly IFileProxyService? _files;
    private readonly string _baseUrl;
    /// <summary>
    /// Holds Assess:TicketSecret or, when that is null or empty, JwtSettings:SigningKey. It is
    /// checked only when a signing key is first needed, so a missing or short value lets
    /// construction succeed and fails later instead.
    /// </summary>
    private readonly string _ticketSecret;

    // Ticket links and door passes are signed with different keys derived from the same secret,
    // each derived once and kept.
    private byte[]? _ticketKey;
    private byte[]? _doorPassKey;

    /// <summary>
    /// Derives the ticket-link key on first read and caches it in _ticketKey, so later reads return
    /// the same bytes without checking the secret again.
    /// </summary>
    private byte[] TicketKey
    {
        get
        {
            if (_ticketKey is not null) return _ticketKey;
            // Rejects a blank secret, one equal to the literal placeholder, or one under 16
            // characters. Nothing is cached on failure, so every read keeps throwing until a
            // usable secret is configured.
            if (string.IsNullOrWhiteSpace(_ticketSecret) || _ticketSecret == "###" || _ticketSecret.Length < 16)
                throw new InvalidOperationException("Set Assess:TicketSecret (or JwtSettings:SigningKey) to a secret of at least 16 characters to sign event ticket links.");
            return _ticketKey = AssessTicketToken.DeriveKey(_ticketSecret);
        }
    }

    private byte[] DoorPassKey
    {
        get
        {
            if (_doorPassKey is not null) return _doorPassKey;
            if (string.IsNullOrWhiteSpace(_ticketSecret) || _ticketSecret == "###" || _ticketSecret.Length < 16)
                throw new InvalidOperationException("Set Assess:TicketSecret (or JwtSettings:SigningKey) to a secret of at least 16 characters to sign event door passes.");
            // Applies the same checks as TicketKey but derives through AssessDoorPass instead of
            // AssessTicketToken, and caches the result in its own field.
            return _doorPassKey = AssessDoorPass.DeriveKey(_ticketSecret);
        }
    }

    private const string EventsNotInPlan = "Events are not part of your plan. Choose a plan that includes them under Billing.";

    /// <summary>
    /// The email and file services are optional, so the service can be built without them.
    /// </summary>
    public AssessEventService(IApplicationDbContext db, IConfiguration config, IEmailSender? email = null,
        IFileProxyService? files = null)
    {
        _db = db;
        _email = email;
        _files = files;

        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://events.example").TrimEnd('/');
        var ticketSecret = config["Assess:TicketSecret"];
        // The null-forgiving operator only quiets the compiler. If both settings are missing,
        // _ticketSecret is null and the key getters throw on first use.
        _ticketSecret = !string.IsNullOrEmpty(ticketSecret) ? ticketSecret : config["JwtSettings:SigningKey"]!;
    }

    /// <summary>When an event ends. An event with no stated end runs the default length from when it starts.</summary>
    public static DateTimeOffset EndOf(AssessEvent e) => e.EndsAt ?? e.StartsAt + DefaultLength;

    /// <summary>When registration stops: its stated close, otherwise when the event starts.</summary>
    public static DateTimeOffset RegistrationEnds(AssessEvent e) => e.RegistrationClosesAt ?? e.StartsAt;

    /// <summary>What this event should be showing right now, from its status and the clock. Nobody has to
    /// come back and mark an event over, and nothing else about it changes when one ends.</summary>
    public static string EffectiveStatus(AssessEvent e, int placesTaken, DateTimeOffset now)
    {
        // Draft and Cancelled are checked before the clock, so a cancelled event never reads as
        // Past. The remaining checks run in order: Past once the end is reached, then Live or
        // Closed once registration has stopped, then Full only while registration is still open.
        // Example: registration closes at 17:00 and the event starts at 18:00. At 17:30 this gives
        // Closed, and at 18:30 (before the end) it gives Live.
        if (e.Status == AssessEventStatus.Draft) return AssessEventStatus.Draft.ToString();
        if (e.Status == AssessEventStatus.Cancelled) return AssessEventStatus.Cancelled.ToString();
        if (now >= EndOf(e)) return "Past";
        if (now >= RegistrationEnds(e)) return now >= e.StartsAt ? "Live" : "Closed";
        // A null capacity never reports Full. With capacity 50 and 50 places taken, the result is
        // Full.
        if (e.Capacity is { } capacity && placesTaken >= capacity) return "Full";
        return "Open";
    }

    public async Task<AssessEventDto?> GetAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // Loads without tracking, since the entity is only read to build the DTO. A null from
        // LoadAsync becomes a null result rather than a failure.
        var e = await LoadAsync(organizationId, id, track: false, cancellationToken);
        return e is null ? null : await ToDtoAsync(e, cancellationToken);
    }

    public async Task<Result<AssessEventDto>> CreateAsync(Guid organizationId, Guid userId, SaveAssessEventRequest request,
        CancellationToken cancellationToken = default)
    {
        var currency = await AssessCurrency.ForOrganizationAsync(_db, organizationId, cancellationToken);
        // Validation runs first, against the organisation's currency, so a malformed request fails
        // before any plan or database check.
        var problem = Validate(request, null, currency);
        if (problem is not null) return Result<AssessEventDto>.Failure(problem);

        var entitlements = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);

        // Counts only events whose DeletedAt is null. CreateProblem compares that count with the
        // plan's entitlements.
        var existing = await _db.AssessEvents.CountAsync(x => x.OrganizationId == organizationId && x.DeletedAt == null, cancellationToken);
        var created = CreateProblem(entitlements, existing);
        if (created is not null) return Result<AssessEventDto>.Failure(created);

        // Any ticket priced above zero requires both the payments entitlement and accepted payment
        // terms. A request with only free tickets skips both checks.
        if (request.TicketTypes.Any(t => t.PriceMinor > 0))
        {
            if (!entitlements.Payments) return Result<AssessEventDto>.Failure(entitlements.Say(
                "Your plan does not include taking payments, so tickets must stay free.",
                "Taking payments is"));
            if (!await TermsAcceptedAsync(organizationId, cancellationToken))
                return Result<AssessEventDto>.Failure("Accept the payment terms on the Wallet page before selling paid tickets.");
        }

        var e = new AssessEvent
        {
            OrganizationId = organizationId,
            CreatedByUserId = userId,
            Slug = await UniqueSlugAsync(organizationId, request.Title, cancellationToken),
            DoorToken = NewToken(),
        };
        Apply(e, request);
        // Passing an empty list of existing types means every requested ticket type is added as
        // new.
        ApplyTicketTypes(e, request, new List<AssessEventTicketType>());
        ApplyFields(e, request);
        _db.AssessEvents.Add(e);
        await _db.SaveChangesAsync(cancellationToken);

        // The audit entry is written after the event has been saved. The result is then re-read
        // through GetAsync, and the null-forgiving operator relies on that just-saved event being
        // found.
        await AssessAudit.RecordAndSaveAsync(_db, "event.created", $"Created the event {e.Title}.",
            organizationId: organizationId, entityType: "event", entityId: e.Id, cancellationToken: cancellationToken);
        return Result<AssessEventDto>.Success((await GetAsync(organizationId, e.Id, cancellationToken))!);
    }

    public async Task<Result<AssessEventDto>> UpdateAsync(Guid organizationId, Guid id, SaveAssessEventRequest request,
        CancellationToken cancellationToken = default)
    {
        // The update runs inside RetryAsync, and failure holds whatever the last attempt reported.
        // Mails collected by a successful attempt go out only after the loop, so nothing is sent
        // while the update can still fail.
        List<PendingMail> mails = [];
        string? failure = null;

        await RetryAsync(async ct =>
        {
            failure = await TryUpdateAsync(organizationId, id, request, mails, ct);
            return failure is null;
        }, cancellationToken);

        if (failure is not null) return Result<AssessEventDto>.Failure(failure);
        await SendAsync(mails, cancellationToken);
        return Result<AssessEventDto>.Success((await GetAsync(organizationId, id, cancellationToken))!);
    }

    public async Task<Result<AssessEventDto>> PublishAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var e = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (e is null) return Result<AssessEventDto>.Failure("Event not found.");
        if (e.Status == AssessEventStatus.Cancelled) return Result<AssessEventDto>.Failure("A cancelled event cannot be published.");
        // Publishing an event that is already published changes nothing and still reports success.
        if (e.Status == AssessEventStatus.Published) return Result<AssessEventDto>.Success((await ToDtoAsync(e, cancellationToken))!);

        var entitlements = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        if (!entitlements.Events) return Result<AssessEventDto>.Failure(entitlements.Say(
            "Events are not part of your plan. Choose a plan that includes them under Billing.", "Events are"));

        // Uses EndOf, so an event with no end date counts as ended DefaultLength after its start
        // and cannot be published once that has passed.
        if (EndOf(e) <= DateTimeOffset.UtcNow) return Result<AssessEventDto>.Failure("This event has already ended. Change its date before publishing.");

        e.Status = AssessEventStatus.Published;
        e.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await AssessAudit.RecordAndSaveAsync(_db, "event.published", $"Published the event {e.Title}.",
            organizationId: organizationId, entityType: "event", entityId: e.Id, cancellationToken: cancellationToken);
        return Result<AssessEventDto>.Success((await ToDtoAsync(e, cancellationToken))!);
    }

    public async Task<Result<AssessEventDto>> UnpublishAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var e = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (e is null) return Result<AssessEventDto>.Failure("Event not found.");
        // Drafts and cancelled events are returned unchanged with success.
        if (e.Status != AssessEventStatus.Published) return Result<AssessEventDto>.Success((await ToDtoAsync(e, cancellationToken))!);

        // Any registration, whatever its status, blocks the return to draft.
        if (await _db.AssessEventRegistrations.AnyAsync(r => r.EventId == id, cancellationToken))
            return Result<AssessEventDto>.Failure("People have registered, so this event cannot go back to a draft. Cancel it instead.");

        e.Status = AssessEventStatus.Draft;
        e.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessEventDto>.Success((await ToDtoAsync(e, cancellationToken))!);
    }

    public async Task<Result> DeleteAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var e = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (e is null) return Result.Failure("Event not found.");
        // The same registration check as unpublishing: any registration prevents removal.
        if (await _db.AssessEventRegistrations.AnyAsync(r => r.EventId == id, cancellationToken))
            return Result.Failure("People have registered for this event, so it cannot be deleted. Cancel it instead.");

        _db.AssessEvents.Remove(e);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    // --- registrations -----------------------------------------------------

    public async Task<Result<AssessRegistrationRowDto>> AddRegistrationAsync(Guid organizationId, Guid id, AddAssessRegistrationRequest request,
        CancellationToken cancellationToken = default)
    {
        // The name is trimmed before the length test, so a whitespace-only name has length 0 and
        // fails. Names over 200 characters fail with the same message.
        var name = (request.Name ?? string.Empty).Trim();
        if (name.Length == 0 || name.Length > 200) return Result<AssessRegistrationRowDto>.Failure("Enter the person's name.");

        // A blank email becomes null. With a null email, SendTicket has no effect further down.
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();
        if (email is not null && (email.Length > 256 || !EmailPattern.IsMatch(email)))
            return Result<AssessRegistrationRowDto>.Failure("That email address is not valid.");

        // NormalisePhone reports problems through its out parameter, which is checked before
        // anything is loaded.
        var phone = NormalisePhone(request.Phone, out var phoneProblem);
        if (phoneProblem is not null) return Result<AssessRegistrationRowDto>.Failure(phoneProblem);

        if (request.Guests < 0 || request.Guests > MaxGuests)
            return Result<AssessRegistrationRowDto>.Failure($"Guests must be between 0 and {MaxGuests}.");

        List<PendingMail> mails = [];
        string? failure = null;
        var createdId = Guid.Empty;

        await RetryAsync(async ct =>
        {
            // Both are reset at the start of each attempt, so a retried run does not carry over
            // mails or a failure message from the run before.
            mails.Clear();
            failure = null;

            var e = await LoadAsync(organizationId, id, track: true, ct);
            if (e is null) { failure = "Event not found."; return false; }
            if (e.Status != AssessEventStatus.Published) { failure = "Only a published event takes registrations."; return false; }
            // Registrations are still accepted after the start, up to EndOf; the registration
            // close date is not checked here.
            if (DateTimeOffset.UtcNow >= EndOf(e)) { failure = "This event is over."; return false; }

            failure = await RegistrationLimitProblemAsync(organizationId, e.Id, true, ct);
            if (failure is not null) return false;

            // A requested ticket type id must belong to this event, otherwise the lookup gives
            // null and the request fails. With no id, the type with the lowest SortOrder is used.
            var type = request.TicketTypeId is { } wanted
                ? e.TicketTypes.FirstOrDefault(t => t.Id == wanted)
                : e.TicketTypes.OrderBy(t => t.SortOrder).FirstOrDefault();
            if (type is null) { failure = "Choose a ticket type."; return false; }

            // Example: with capacity 50, 48 places taken and 2 guests, places is 3 and 48 + 3 >
            // 50, so the registration is over capacity. Without OverrideCapacity it becomes
            // Waitlisted; with it, Going.
            var places = 1 + request.Guests;
            var taken = await PlacesTakenAsync(id, ct);
            var overCapacity = e.Capacity is { } capacity && taken + places > capacity;
            var status = overCapacity && !request.OverrideCapacity
                ? AssessRegistrationStatus.Waitlisted
                : AssessRegistrationStatus.Going;
            // Over capacity with the waitlist turned off is refused outright rather than silently
            // accepted.
            if (status == AssessRegistrationStatus.Waitlisted && !e.WaitlistEnabled)
            { failure = "The event is full. Tick the box to take the places anyway, or turn on the waitlist."; return false; }

            var answers = new List<AssessEventRegistrationAnswer>();
            foreach (var answer in request.Answers ?? Array.Empty<AssessRegistrationAnswerDto>())
            {
                var label = (answer.Label ?? string.Empty).Trim();
                var value = (answer.Value ?? string.Empty).Trim();
                // Pairs with a blank label or value are dropped. SortOrder counts only the kept
                // answers, so if the first and third pairs are kept they get 0 and 1.
                if (label.Length == 0 || value.Length == 0) continue;
                answers.Add(new AssessEventRegistrationAnswer
                {
                    SortOrder = answers.Count,
                    Label = Truncate(label, 100),
                    Value = Truncate(value, 2000),
                });
            }

            var reg = await NewRegistrationAsync(e, type, name, email, phone, request.Guests, status,
                AssessRegistrationSource.Staff, request.Note, answers, ct);
            // Revision is raised in the same save that adds the registration, so both changes are
            // written together.
            e.Revision++;
            await _db.SaveChangesAsync(ct);
            createdId = reg.Id;

            // The ticket mail is built inside the attempt but added to mails only when SendTicket
            // is set and an email exists. It is sent after the loop ends.
            if (request.SendTicket && email is not null)
                mails.Add(await TicketMailAsync(e, reg, ct));
            return true;
        }, cancellationToken);

        if (failure is not null) return Result<AssessRegistrationRowDto>.Failure(failure);
        await SendAsync(mails, cancellationToken);
        // Re-reads the new registration through createdId, which is set only after a successful
        // save.
        return Result<AssessRegistrationRowDto>.Success((await RowAsync(createdId, cancellationToken))!);
    }

    public async Task<Result<byte[]>> GuestTemplateAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var e = await LoadAsync(organizationId, id, track: false, cancellationToken);
        if (e is null) return Result<byte[]>.Failure("Event not found.");

        var types = e.TicketTypes
            .OrderBy(t => t.SortOrder)
            .Select(t => (t.Name, Price: t.PriceMinor / 100m, t.Quantity))
            .ToList();
        // The template's guest limit is the smaller of the event's own maximum and MaxGuests; for
        // example, an event allowing 20 gets 10.
        return Result<byte[]>.Success(AssessEventGuestImport.BuildTemplate(e.Title, types,
            Math.Min(e.MaxGuestsPerRegistration, MaxGuests)));
    }
}
