/*
 * Request and result records used when issuing a lite licence.
 */
namespace RalleTo.Application.LiteLicences;

public record IssueLiteLicenceRequest(
    string BuyerName,
    string SchoolName,
    string? Email,
    string? Phone,
    int? ValidDays,
    string? Note,
    bool SendEmail);

/// <summary>
/// Pairs the issued licence's admin view with its key string.
/// </summary>
public record IssuedLiteLicenceDto(LiteLicenceAdminDto Licence, string LicenceKey);
