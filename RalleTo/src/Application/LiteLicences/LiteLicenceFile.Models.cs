/*
 * Records describe a lite licence activation: the request with key, installation and fingerprint,
 * the licence data returned, and an outcome holding either that data or an error code and message.
 */
using System.ComponentModel.DataAnnotations;

namespace RalleTo.Application.LiteLicences;

public record LiteActivationRequest(
    string LicenceKey,
    Guid InstallationId,
    string FingerprintHash,
    string AppVersion);

public record LiteActivationDto(
    string Licence,
    string SchoolName,
    string CustomerName,
    DateTimeOffset ValidUntil);

public record LiteActivationOutcome(LiteActivationDto? Data, string? Code, string? Message)
{
    /// <summary>
    /// Success depends only on Data being set, so Fail always reports false.
    /// </summary>
    public bool Succeeded => Data is not null;
    public static LiteActivationOutcome Ok(LiteActivationDto data) => new(data, null, null);
    public static LiteActivationOutcome Fail(string code, string message) => new(null, code, message);
}
