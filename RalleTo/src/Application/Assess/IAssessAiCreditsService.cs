using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// AI drafting credits: the included allowance plus bought pack credits,
/// reserved before an AI call and refunded when the call fails on our side.
/// </summary>
public interface IAssessAiCreditsService
{
    /// <summary>
    /// Read-only view of the credits; nothing is reserved here.
    /// </summary>
    Task<AssessAiStatusDto> StatusAsync(Guid organizationId, CancellationToken cancellationToken = default);
    /// <summary>Reserve 1 credit before an AI call.</summary>
    Task<Result<Guid>> ReserveAsync(Guid organizationId, Guid? userId, string feature, CancellationToken cancellationToken = default);
    /// <summary>Give a credit back when the AI call failed, so nobody is billed for our mistake.</summary>
    Task RefundAsync(Guid usageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Credit adjustment for the organisation; returns the resulting total.
    /// </summary>
    Task<Result<int>> AddCreditsAsync(Guid organizationId, int credits, CancellationToken cancellationToken = default);
}
