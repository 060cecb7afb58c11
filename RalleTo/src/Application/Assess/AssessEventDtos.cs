/*
 * Request and response shapes for Assess events on three sides. The organiser side lists, edits
 * and registers guests, and the public side lets visitors register and view tickets. At the door,
 * a code is sent and checked, tickets are scanned and arrivals are admitted. AssessEventDto and
 * the Counts of AssessRegistrationsDto have setters, so they can be filled step by step; the other
 * properties are init-only. Lists and arrays start empty, and non-nullable strings start as empty
 * text.
 */
namespace RalleTo.Application.Assess;

/// <summary>The organiser's events page: the events and what the plan still allows.</summary>
public class AssessEventListDto
{
    public bool Enabled { get; init; }
    /// <summary>
    /// Nullable limits keep an absent value apart from zero.
    /// </summary>
    public int? MaxEvents { get; init; }
    public int? MaxRegistrationsPerEvent { get; init; }
    public bool CanCreate { get; init; }
    public string? CannotCreateReason { get; init; }
    public List<AssessEventRowDto> Items { get; init; } = [];
}

public class AssessEventRowDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public bool IsOnline { get; init; }
    public string? VenueName { get; init; }
    public int? Capacity { get; init; }
    /// <summary>
    /// Starts as a fresh counts object, so a row built without counts reports zeros rather than
    /// null.
    /// </summary>
    public AssessEventCountsDto Counts { get; init; } = new();
    public string Link { get; init; } = string.Empty;
}

public class AssessEventCountsDto
{
    /// <summary>Places held by going registrations, guests included.</summary>
    public int Going { get; init; }
    /// <summary>
    /// Kept beside Going, which counts places including guests, so the two figures can differ when
    /// registrations bring guests.
    /// </summary>
    public int GoingRegistrations { get; init; }
    public int Waitlisted { get; init; }
    public int Cancelled { get; init; }
    public int Admitted { get; init; }
}

/// <summary>One event as the organiser edits it.</summary>
public class AssessEventDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>The status as saved (Draft, Published, Cancelled); Status is what shows now.</summary>
    public string StoredStatus { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTimeOffset StartsAt { get; set; }
    public DateTimeOffset? EndsAt { get; set; }
    public bool IsOnline { get; set; }
    public string? VenueName { get; set; }
    public string? VenueAddress { get; set; }
    public string? OnlineUrl { get; set; }
    public int? Capacity { get; set; }
    public bool WaitlistEnabled { get; set; }
    public DateTimeOffset? RegistrationClosesAt { get; set; }
    public int MaxGuestsPerRegistration { get; set; }
    public bool RequirePhone { get; set; }
    public string? ConfirmationMessage { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }
    public string Link { get; set; } = string.Empty;
    public string DoorLink { get; set; } = string.Empty;
    public AssessEventCountsDto Counts { get; set; } = new();
    public bool HasRegistrations { get; set; }
    public int? RegistrationLimit { get; set; }
    public List<AssessEventTicketTypeDto> TicketTypes { get; set; } = [];
    public List<AssessEventFieldDto> Fields { get; set; } = [];
    /// <summary>
    /// TicketTypes holds the editable ticket types with numeric prices; TicketInfo holds the
    /// visitor view with formatted price text and places left, as a separate list.
    /// </summary>
    public List<AssessEventTicketTypeInfoDto> TicketInfo { get; set; } = [];
}

public class AssessEventTicketTypeDto
{
    /// <summary>Null for a ticket type the request adds.</summary>
    public Guid? Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    /// <summary>
    /// A whole-number long, unlike the decimal AmountPaidMajor and TicketPriceMajor on registration
    /// rows.
    /// </summary>
    public long PriceMinor { get; init; }
    public int? Quantity { get; init; }
}

public class AssessEventFieldDto
{
    public string Label { get; init; } = string.Empty;
    /// <summary>An <c>AssessFieldType</c> name.</summary>
    public string Type { get; init; } = string.Empty;
    public string[] Options { get; init; } = [];
    public bool IsRequired { get; init; }
    public string? HelpText { get; init; }
}

/// <summary>A ticket type trimmed to what a visitor sees: its name, price and places left.</summary>
public class AssessEventTicketTypeInfoDto
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    /// <summary>
    /// Formatted text rather than a number, unlike PriceMinor on the editable and public ticket
    /// types.
    /// </summary>
    public string Price { get; init; } = string.Empty;
    public int? Left { get; init; }
    public bool Available { get; init; }
}

public class SaveAssessEventRequest
{
    public string Title { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public bool IsOnline { get; init; }
    public string? VenueName { get; init; }
    public string? VenueAddress { get; init; }
    public string? OnlineUrl { get; init; }
    public int? Capacity { get; init; }
    public bool WaitlistEnabled { get; init; }
    public DateTimeOffset? RegistrationClosesAt { get; init; }
    public int MaxGuestsPerRegistration { get; init; }
    /// <summary>
    /// Defaults to true when the request omits it, while AssessEventDto.RequirePhone defaults to
    /// false.
    /// </summary>
    public bool RequirePhone { get; init; } = true;
    public string? ConfirmationMessage { get; init; }
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    public List<AssessEventTicketTypeDto> TicketTypes { get; init; } = [];
    /// <summary>
    /// These fields carry no id; only the public field shape has one.
    /// </summary>
    public List<AssessEventFieldDto> Fields { get; init; } = [];
}

public class AssessRegistrationsDto
{
    public List<AssessRegistrationRowDto> Items { get; init; } = [];
    /// <summary>
    /// Has a setter while Items is init-only, so the counts can be set after the object is built.
    /// </summary>
    public AssessEventCountsDto Counts { get; set; } = new();
}

public class AssessRegistrationRowDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public Guid TicketTypeId { get; init; }
    public string TicketType { get; init; } = string.Empty;
    public int Guests { get; init; }
    public string Status { get; init; } = string.Empty;
    public string TicketCode { get; init; } = string.Empty;
    /// <summary>
    /// Tracked as its own count, so part of a group can be in while the rest is not yet.
    /// </summary>
    public int AdmittedCount { get; init; }
    public DateTimeOffset? CheckedInAt { get; init; }
    public string? CheckedInBy { get; init; }
    public string? CheckedInVia { get; init; }
    public string Source { get; init; } = string.Empty;
    /// <summary>Paid, Refunded, Complimentary or Free.</summary>
    public string PaymentKind { get; init; } = string.Empty;
    public decimal AmountPaidMajor { get; init; }
    public string? PaymentReference { get; init; }
    public decimal TicketPriceMajor { get; init; }
    public DateTimeOffset RegisteredAt { get; init; }
    public string? Note { get; init; }
    public List<AssessRegistrationAnswerDto> Answers { get; init; } = [];
}

public class AssessRegistrationAnswerDto
{
    public string? Label { get; init; }
    public string? Value { get; init; }
}

/// <summary>A registration the organiser's staff add by hand.</summary>
public class AddAssessRegistrationRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? Phone { get; init; }
    /// <summary>Null takes the first ticket type.</summary>
    public Guid? TicketTypeId { get; init; }
    public int Guests { get; init; }
    public string? Note { get; init; }
    /// <summary>
    /// Staff requests carry SendTicket and OverrideCapacity; the public RegisterForEventRequest has
    /// neither and carries a TurnstileToken instead.
    /// </summary>
    public bool SendTicket { get; init; }
    /// <summary>Takes the places even when that goes over capacity.</summary>
    public bool OverrideCapacity { get; init; }
    /// <summary>
    /// Answers here pair a label with a value, while the public RegisterForEventRequest answers by
    /// field id.
    /// </summary>
    public IReadOnlyList<AssessRegistrationAnswerDto>? Answers { get; init; }
}

public class AssessGuestImportDto
{
    /// <summary>False for a preview, which writes nothing.</summary>
    public bool Committed { get; init; }
    public int Ready { get; init; }
    public int Added { get; init; }
    public int Waitlisted { get; init; }
    public int Skipped { get; init; }
    public int Errors { get; init; }
    public List<AssessGuestImportRowDto> Rows { get; init; } = [];
}

public class AssessGuestImportRowDto
{
    /// <summary>
    /// Numbered so each outcome can be matched to its input row.
    /// </summary>
    public int Row { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string TicketType { get; init; } = string.Empty;
    /// <summary>Ready, Added, Waitlisted, Skipped or Error.</summary>
    public string Outcome { get; init; } = string.Empty;
    public string? Message { get; init; }
}

public class AdmitRequest
{
    /// <summary>How many of the group arrived; null admits everyone still outside.</summary>
    public int? Count { get; init; }
    /// <summary>Who is admitting, when it is not the signed-in user.</summary>
    public string? By { get; init; }
}

public class DoorPassDto
{
    public string Pass { get; init; } = string.Empty;
    /// <summary>
    /// Returned beside the pass so the client can tell when it lapses.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; init; }
}

// ── public side ──

public class PublicEventDto
{
    /// <summary>
    /// The ticket types' PriceMinor values are bare numbers, and this currency travels with them in
    /// the same response.
    /// </summary>
    public string Currency { get; init; } = string.Empty;
    public string OrganisationName { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string? BannerUrl { get; init; }
    public string? BrandColor { get; init; }
    public string Title { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public bool IsOnline { get; init; }
    public string? VenueName { get; init; }
    public string? VenueAddress { get; init; }
    /// <summary>Open, Full, Sold out, Closed, Past or Cancelled.</summary>
    public string State { get; init; } = string.Empty;
    public bool CanRegister { get; init; }
    public bool WaitlistOpen { get; init; }
    public int MaxGuests { get; init; }
    public bool RequirePhone { get; init; }
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    public List<PublicEventTicketTypeDto> TicketTypes { get; init; } = [];
    public List<PublicEventFieldDto> Fields { get; init; } = [];
}

public class PublicEventTicketTypeDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public long PriceMinor { get; init; }
    /// <summary>
    /// Only a yes or no, with no places-left count, unlike AssessEventTicketTypeInfoDto.Left.
    /// </summary>
    public bool Available { get; init; }
}

public class PublicEventFieldDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// The id that RegisterForEventAnswer.FieldId refers back to.
    /// </summary>
    public string Label { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public string[] Options { get; init; } = [];
    public bool IsRequired { get; init; }
    public string? HelpText { get; init; }
}

public class RegisterForEventRequest
{
    /// <summary>
    /// Name, email and phone are all nullable here; this type does not itself enforce an event's
    /// RequirePhone.
    /// </summary>
    public string? Name { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    /// <summary>Null takes the first ticket type.</summary>
    public Guid? TicketTypeId { get; init; }
    public int Guests { get; init; }
    public List<RegisterForEventAnswer>? Answers { get; init; }
    public string? TurnstileToken { get; init; }
}

public class RegisterForEventAnswer
{
    public Guid FieldId { get; init; }
    public string? Value { get; init; }
}

public class RegisteredDto
{
    public string Status { get; init; } = string.Empty;
    /// <summary>The signed ticket link token; empty while payment is pending.</summary>
    public string? Token { get; init; }
    public bool NeedsPayment { get; init; }
    public Guid RegistrationId { get; init; }
    public string? PaymentUrl { get; init; }
    public string? ReceiptToken { get; init; }
}

public class TicketDto
{
    public string EventTitle { get; init; } = string.Empty;
    public string OrganisationName { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string? BannerUrl { get; init; }
    public string? BrandColor { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public bool IsOnline { get; init; }
    public string? VenueName { get; init; }
    public string? VenueAddress { get; init; }
    public string? OnlineUrl { get; init; }
    public string? ConfirmationMessage { get; init; }
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    public string Name { get; init; } = string.Empty;
    public string TicketType { get; init; } = string.Empty;
    public int Places { get; init; }
    public string Status { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public int AdmittedCount { get; init; }
    public bool EventCancelled { get; init; }
    public bool CanCancel { get; init; }
    /// <summary>
    /// Nullable, so a ticket with no waitlist place can carry no position.
    /// </summary>
    public int? WaitlistPosition { get; init; }
}

// ── the door ──

public class DoorGateDto
{
    public string Title { get; init; } = string.Empty;
    public string OrganisationName { get; init; } = string.Empty;
    /// <summary>
    /// Carries only the title, organiser name and cancelled flag, with no counts or guest data,
    /// unlike DoorEventDto.
    /// </summary>
    public bool Cancelled { get; init; }
}

public class DoorCodeSentDto
{
    /// <summary>The masked address the code went to.</summary>
    public string SentTo { get; init; } = string.Empty;
}

public class VerifyDoorCodeRequest
{
    public string Code { get; init; } = string.Empty;
}

public class DoorEventDto
{
    public string Title { get; init; } = string.Empty;
    public string OrganisationName { get; init; } = string.Empty;
    public DateTimeOffset StartsAt { get; init; }
    public string? VenueName { get; init; }
    public bool Cancelled { get; init; }
    /// <summary>
    /// Uses the same counts shape as the organiser's event rows.
    /// </summary>
    public AssessEventCountsDto Counts { get; init; } = new();
}

public class DoorScanRequest
{
    public string Code { get; init; } = string.Empty;
}

public class DoorGuestDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string TicketType { get; init; } = string.Empty;
    public int Places { get; init; }
    public int AdmittedCount { get; init; }
    /// <summary>
    /// Kept apart from Verdict, which also covers door outcomes such as AlreadyIn and
    /// EventCancelled.
    /// </summary>
    public string Status { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public DateTimeOffset? CheckedInAt { get; init; }
    /// <summary>Ready, AlreadyIn, Waitlisted, Cancelled or EventCancelled.</summary>
    public string Verdict { get; init; } = string.Empty;
    public string? AdmittedBy { get; init; }
}

public class DoorWalkInRequest
{
    public string? Name { get; init; }
    public string? Phone { get; init; }
    /// <summary>
    /// An int, so an omitted value arrives as 0.
    /// </summary>
    public int Guests { get; init; }
    public string? By { get; init; }
}
