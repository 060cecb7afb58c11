using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One party registered for an <c>AssessEvent</c> — the registrant plus any plus-ones up to the event's <c>MaxGuestsPerRegistration</c>, entering a single ticket type together.
/// A walk-in minted at the door is the same entity (VA s.12.6) — no separate subtype — so the five acquisition channels all land in one roster.
/// </summary>
public class AssessEventRegistration : BaseEntity
{
    /// <summary>
    /// A registration always names both its event and the ticket type it entered on.
    /// </summary>
    public Guid EventId { get; set; }
    public AssessEvent Event { get; set; } = default!;
    public Guid TicketTypeId { get; set; }
    public AssessEventTicketType TicketType { get; set; } = default!;

    /// <summary>The id a guest sees on screen and gives to a door worker — see <see cref="EventTicketCodeGenerator"/> for why this isn't a sequential number the way an application's reference is.</summary>
    public string TicketCode { get; set; } = string.Empty;
    /// <summary>
    /// The registrant's own name; plus-ones are counted in Guests, not named.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Captured regardless of whether the form currently shows this field, matching <c>BookingService.SubmitAsync</c>'s email handling.</summary>
    public string? Email { get; set; }
    /// <summary>
    /// May be required by the event's RequirePhone setting.
    /// </summary>
    public string? Phone { get; set; }

    /// <summary>Plus-ones — so this registration's party size is <c>Guests + 1</c>, not the single person. Kept as one party (one ticket code) rather than one code per guest on purpose: the organization's whole complaint about the per-guest version is that too many people miss their code at the door and have to fall back to a name lull.</summary>
    public int Guests { get; set; }
    /// <summary>
    /// Moves between states such as waitlisted, active, attended and cancelled, with the dated
    /// fields below tracking each move.
    /// </summary>
    public AssessRegistrationStatus Status { get; set; }

    /// <summary>How many of this party's places have actually been let in so far — never more than <see cref="Places"/>. A fresh walk-in is born <see cref="AssessRegistrationStatus.Attended"/> with this already set to the whole party (VA s.12.6), since every place was just admitted one by one at the door rather than redeemed through a ticket code.</summary>
    public int AdmittedCount { get; set; }

    /// <summary>First admission only — a later guest entering on a plus-one still just raises <see cref="AdmittedCount"/>, this stays pinned to whoever walked in first. This is also what the door roster's sign-in time (VA s.17.f.14) means.</summary>
    public DateTimeOffset? CheckedInAt { get; set; }

    /// <summary>Which channel this registration arrived through.</summary>
    public AssessRegistrationSource Source { get; set; }

    /// <summary>Set only while <see cref="Status"/> is <see cref="AssessRegistrationStatus.Waitlisted"/> and cleared the moment it becomes anything else — rather than being carried across the transition the way <see cref="CheckedInAt"/> is carried across a cancel. Distinct from <see cref="CreatedAt"/>, which this codebase's query convention uses to mean the registration's <em>submission</em> order; without this field a promotion would visibly demote a longer-waiting registrant below someone who only just joined the waitlist.</summary>
    public DateTimeOffset? WaitlistedAt { get; set; }

    /// <summary>Set the moment a waitlisted entry is carried onto a ticket automatically — distinguishes a promotion (VA s.12.5 l.4301, the accepted detail when a confirmed registration cancels) from an entirely ordinary active registration that happened to be accepted straight away, which never touched the waitlist at all.</summary>
    public DateTimeOffset? PromotedAt { get; set; }

    /// <summary>Set only once <see cref="Status"/> has actually become <see cref="AssessRegistrationStatus.Cancelled"/> — a youth admitted in error is cancelled from inside (VA s.17.f.58, l.158) exactly like any other registration, so this cannot simply be pinned to "attended means cancelled later."</summary>
    public DateTimeOffset? CancelledAt { get; set; }

    /// <summary>Free text an organizer or admission officer attaches after the fact — accepted, declined, or admitted in error (VA s.17.f.57, l.154).</summary>
    public string? Note { get; set; }
    /// <summary>
    /// Example: Guests 2 gives Places 3; capacity and admission counts use this figure.
    /// </summary>
    public int Places => 1 + Guests;
    /// <summary>
    /// One answer row per custom field the registrant filled in.
    /// </summary>
    public ICollection<AssessEventRegistrationAnswer> Answers { get; set; } = new List<AssessEventRegistrationAnswer>();
}
