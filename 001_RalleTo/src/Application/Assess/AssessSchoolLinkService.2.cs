using RalleTo.Application;
using RalleTo.Application.Contracts;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities.Assess;
using RalleTo.Domain.Enums.Assess;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>
/// Available and Linked report the state; the other fields are null until there is something to
/// show.
/// </summary>
public sealed record AssessSchoolLinkStatusDto(
    bool Available,
    bool Linked,
    Guid? OrganizationId,
    string? Name,
    string? Slug,
    string? VerificationStatus,
    string? VerificationResourceId);

/// <summary>
/// A link in progress: the code to confirm and when it stops being valid.
/// </summary>
public sealed record AssessSchoolLinkStartedDto(
    Guid OrganizationId,
    string Name,
    string Slug,
    string ResourceId,
    string Code,
    DateTime ExpiresAt);

/// <summary>
/// A short-lived token that carries the user across, and its expiry.
/// </summary>
public sealed record AssessHandoffDto(string Token, DateTime ExpiresAt);

/// <summary>
/// Links a school to an assessment organization. Every call names the acting school user.
/// </summary>
public interface IAssessSchoolLinkService
{
    /// <summary>
    /// Reads the link state without changing anything.
    /// </summary>
    Task<AssessSchoolLinkStatusDto> GetStatusAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Issues a code for VerifyAsync to check.
    /// </summary>
    Task<Result<AssessSchoolLinkStartedDto>> StartAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Completes the link when the code from StartAsync matches.
    /// </summary>
    Task<Result> VerifyAsync(Guid schoolId, Guid actingSchoolUserId, string code,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Issues a handoff token for a school that is linked.
    /// </summary>
    Task<Result<AssessHandoffDto>> CreateHandoffAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
}
