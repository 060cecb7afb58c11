/*
 * Contract for a school's assessment scores: a roster query, a score save, and five status actions
 * that all take the same request record and an actor name and return an int inside a Result.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.AssessmentWeights;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assessments;

public interface IAssessmentService
{
    Task<Result<AssessmentRosterResult>> GetRosterAsync(
        Guid schoolId,
        AssessmentRosterQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// SaveScoresAsync takes no actor, unlike the status actions below.
    /// </summary>
    Task<Result<int>> SaveScoresAsync(
        Guid schoolId,
        SaveScoresRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Submit, Approve, Unapprove, Close and Return share one signature, so only the member called
    /// tells them apart.
    /// </summary>
    Task<Result<int>> SubmitAsync(
        Guid schoolId,
        AssessmentActionRequest request,
        string actor,
        CancellationToken cancellationToken = default);

    Task<Result<int>> ApproveAsync(
        Guid schoolId,
        AssessmentActionRequest request,
        string actor,
        CancellationToken cancellationToken = default);

    Task<Result<int>> UnapproveAsync(
        Guid schoolId,
        AssessmentActionRequest request,
        string actor,
        CancellationToken cancellationToken = default);

    Task<Result<int>> CloseAsync(
        Guid schoolId,
        AssessmentActionRequest request,
        string actor,
        CancellationToken cancellationToken = default);

    Task<Result<int>> ReturnAsync(
        Guid schoolId,
        AssessmentActionRequest request,
        string actor,
        CancellationToken cancellationToken = default);
}
