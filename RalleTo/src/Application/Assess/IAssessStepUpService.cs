using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace RalleTo.Application.Assess;

/// <summary>Email proof before a money-moving change to a school payout
/// account: a stolen session cannot redirect payouts.</summary>
public interface IAssessStepUpService
{
    /// <summary>
    /// Sends the email code. The action, amount and payout details named here are the ones
    /// VerifyAsync must see again.
    /// </summary>
    Task<Result<AssessStepUpChallengeDto>> BeginAsync(
        Guid organizationId, Guid userId, AssessStepUpAction action, long amountMinor,
        SaveAssessPayoutAccountRequest? payout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Passes only when the code matches and the action, amount and payout are the ones given to
    /// BeginAsync.
    /// </summary>
    Task<Result> VerifyAsync(Guid organizationId, Guid userId, AssessStepUpAction action,
        long amountMinor, SaveAssessPayoutAccountRequest? payout, string code,
        CancellationToken cancellationToken = default);
}
