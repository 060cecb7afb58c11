/*
 * Contract for school linking: status, start, code check and handoff, each taking the school id
 * and the acting school user id.
 */
using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;
using System.Text.Json;

namespace RalleTo.Application.Assess;

public interface IAssessSchoolLinkService
{
    Task<AssessSchoolLinkStatusDto> GetStatusAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
    Task<Result<AssessSchoolLinkStartedDto>> StartAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The code arrives as a plain string and the outcome is a bare Result, so a rejected code
    /// reports only a failure.
    /// </summary>
    Task<Result> VerifyAsync(Guid schoolId, Guid actingSchoolUserId, string code,
        CancellationToken cancellationToken = default);
    Task<Result<AssessHandoffDto>> CreateHandoffAsync(Guid schoolId, Guid actingSchoolUserId,
        CancellationToken cancellationToken = default);
}
