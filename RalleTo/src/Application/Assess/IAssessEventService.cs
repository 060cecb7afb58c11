/*
 * Declares event work in three groups: the organisation's own calls, keyed by organisation id and
 * mostly returning Result-wrapped DTOs; public calls keyed by organisation name with a slug or a
 * ticket token; and door calls keyed by the event's door token. Public and door calls return
 * SitOutcome rather than Result. At the door, DoorGateAsync, RequestDoorCodeAsync and
 * VerifyDoorCodeAsync lead to a pass, which DoorPassValid then checks together with the door
 * token.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>What an organisation does with its own events.</summary>
public interface IAssessEventService
{
    /// <summary>
    /// Returns the list DTO directly rather than in a Result.
    /// </summary>
    Task<AssessEventListDto> ListAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Like ListAsync, returns the event DTO without a Result wrapper.
    /// </summary>
    Task<AssessEventDto> GetAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the acting user id as well as the request; UpdateAsync takes the same request type but
    /// no user id.
    /// </summary>
    Task<Result<AssessEventDto>> CreateAsync(
        Guid organizationId,
        Guid userId,
        SaveAssessEventRequest request,
        CancellationToken cancellationToken = default);

    Task<Result<AssessEventDto>> UpdateAsync(
        Guid organizationId,
        Guid id,
        SaveAssessEventRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishing and unpublishing each return the updated event DTO.
    /// </summary>
    Task<Result<AssessEventDto>> PublishAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    Task<Result<AssessEventDto>> UnpublishAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancelling returns the event DTO, while DeleteAsync returns a bare Result with no data.
    /// </summary>
    Task<Result<AssessEventDto>> CancelAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    Task<Result> DeleteAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Like CreateAsync, takes the acting user id, here with the id of the event to copy.
    /// </summary>
    Task<Result<AssessEventDto>> DuplicateAsync(
        Guid organizationId,
        Guid userId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The registration rows of one event; the calls below that take a registrationId address a row
    /// together with its event id.
    /// </summary>
    Task<Result<AssessRegistrationsDto>> RegistrationsAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>Puts someone on the guest list by hand.</summary>
    Task<Result<AssessRegistrationRowDto>> AddRegistrationAsync(
        Guid organizationId,
        Guid id,
        AddAssessRegistrationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>A guest-list spreadsheet to fill in for this event.</summary>
    Task<Result<byte[]>> GuestTemplateAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>Reads a filled-in guest list — written only when <paramref name="commit"/> is set.</summary>
    Task<Result<AssessGuestImportDto>> ImportGuestsAsync(
        Guid organizationId,
        Guid id,
        Stream xlsx,
        bool commit,
        bool sendTickets,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a bare Result, unlike PromoteAsync and AdmitAsync, which return the changed row.
    /// </summary>
    Task<Result> CancelRegistrationAsync(
        Guid organizationId,
        Guid id,
        Guid registrationId,
        CancellationToken cancellationToken = default);

    Task<Result<AssessRegistrationRowDto>> PromoteAsync(
        Guid organizationId,
        Guid id,
        Guid registrationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Staff-side admission takes the signed-in user's id and name next to the AdmitRequest;
    /// DoorAdmitAsync takes only the door token instead.
    /// </summary>
    Task<Result<AssessRegistrationRowDto>> AdmitAsync(
        Guid organizationId,
        Guid id,
        Guid registrationId,
        AdmitRequest request,
        Guid userId,
        string userName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Counterpart to AdmitAsync, taking the same user id and name but no AdmitRequest.
    /// </summary>
    Task<Result<AssessRegistrationRowDto>> UndoAdmitAsync(
        Guid organizationId,
        Guid id,
        Guid registrationId,
        Guid userId,
        string userName,
        CancellationToken cancellationToken = default);

    /// <summary>Sends the ticket email again.</summary>
    Task<Result> ResendTicketAsync(
        Guid organizationId,
        Guid id,
        Guid registrationId,
        CancellationToken cancellationToken = default);

    /// <summary>Replaces the door code.</summary>
    Task<Result<string>> RotateDoorAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The organiser's own door pass, for a signed-in staffer.
    /// </summary>
    Task<Result<DoorPassDto>> StaffDoorPassAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    // ── public side (no auth) — organisation is the platform subdomain or a custom domain ──

    Task<SitOutcome<PublicEventDto>> PublicInfoAsync(
        string organisation,
        string slug,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by organisation name and slug like PublicInfoAsync, and needs no signed-in user.
    /// </summary>
    Task<SitOutcome<RegisteredDto>> RegisterAsync(
        string organisation,
        string slug,
        RegisterForEventRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous; builds the ticket address from the registration id alone.
    /// </summary>
    string BuildTicketUrl(Guid registrationId);

    /// <summary>Sends the ticket email once payment clears.</summary>
    Task SendPaidTicketEmailAsync(
        Guid registrationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads a ticket by its token.
    /// </summary>
    Task<SitOutcome<TicketDto>> TicketAsync(
        string token,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels by token and returns a TicketDto, not a bare flag.
    /// </summary>
    Task<SitOutcome<TicketDto>> CancelTicketAsync(
        string token,
        CancellationToken cancellationToken = default);

    // ── door (no auth — the event's door code in the path is the credential) ──

    /// <summary>What the door page shows before a pass.</summary>
    Task<SitOutcome<DoorGateDto>> DoorGateAsync(
        string doorToken,
        CancellationToken cancellationToken = default);

    /// <summary>E-mails the door code.</summary>
    Task<SitOutcome<DoorCodeSentDto>> RequestDoorCodeAsync(
        string doorToken,
        CancellationToken cancellationToken = default);

    /// <summary>Checks the door code and mints the door pass.</summary>
    Task<SitOutcome<DoorPassDto>> VerifyDoorCodeAsync(
        string doorToken,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>True while the door password is valid.</summary>
    bool DoorPassValid(
        string doorToken,
        string pass);

    /// <summary>
    /// The event details for the door page, keyed by the door token.
    /// </summary>
    Task<SitOutcome<DoorEventDto>> DoorInfoAsync(
        string doorToken,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up one guest from a code read at the door.
    /// </summary>
    Task<SitOutcome<DoorGuestDto>> DoorScanAsync(
        string doorToken,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Free-text guest search returning a list of guests.
    /// </summary>
    Task<SitOutcome<IReadOnlyList<DoorGuestDto>>> DoorSearchAsync(
        string doorToken,
        string query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Door-side admission carries no user id or name, only the door token.
    /// </summary>
    Task<SitOutcome<DoorGuestDto>> DoorAdmitAsync(
        string doorToken,
        Guid registrationId,
        AdmitRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The one doing the undo is given as a plain string, not a user id.
    /// </summary>
    Task<SitOutcome<DoorGuestDto>> DoorUndoAsync(
        string doorToken,
        Guid registrationId,
        string by,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Admits someone with no registration yet, from the walk-in request, and returns the guest.
    /// </summary>
    Task<SitOutcome<DoorGuestDto>> DoorWalkInAsync(
        string doorToken,
        DoorWalkInRequest request,
        CancellationToken cancellationToken = default);
}
