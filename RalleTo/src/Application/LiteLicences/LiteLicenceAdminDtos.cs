namespace RalleTo.Application.LiteLicences;

// Read shapes for the admin (and superadmin) sales admin page. A licence key is a
// credential sold like any other product, so this is where sellers look a sale up and
// tell a customer why a key isn't working, or revoke one.

/// <summary>
/// One lite copy sale as the admin/sales page shows it.
/// </summary>
/// <remarks>
/// The key itself is never included here — only its masked form, because this record is
/// designed to be logged and shown on screens, and the sold key is a credential.
/// </remarks>
public record LiteLicenceAdminDto(
    Guid Id,
    string Reference,
    string BuyerName,
    string? Email,
    string? SchoolName,
    string? Phone,
    long AmountMinor,
    string Currency,
    string Status,
    /// <summary>Masked form, e.g. "PKL1-Q7M4-XKDP-Z3HV-XKVQ".</summary>
    string MaskedKey,
    DateTimeOffset CreatedAt,
    DateTimeOffset? PaidAt,
    DateTimeOffset? ExpiresAt,
    bool KeyEmailed,
    /// <summary>How many machines this key is currently running on.</summary>
    int ActiveActivations,
    /// <summary>"cash" for an in-person handoff, "mobile_money", or null for a website order.</summary>
    string? Source,
    /// <summary>The admin who recorded a cash sale; null for a website order.</summary>
    string? IssuedBy,
    string? Note);

/// <summary>
/// One registered install of a licence and whether it is still within its lease.
/// </summary>
public record LiteActivationAdminDto(
    Guid Id,
    Guid InstallationId,
    string? AppVersion,
    DateTimeOffset ActivatedAt,
    DateTimeOffset LastCheckInAt,
    /// <summary>
    /// True while the lease is live, the key isn't expired, and the licence is active.
    /// </summary>
    bool IsActive);

/// <summary>
/// A licence together with its per-machine activations.
/// </summary>
public record LiteLicenceDetailDto(
    LiteLicenceAdminDto Licence,
    IReadOnlyList<LiteActivationAdminDto> Activations);

// ---------------------------------------------------------------------------
// Commands
// ---------------------------------------------------------------------------

public record RevokeLiteLicenceRequest(string? Reason);
