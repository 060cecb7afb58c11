/*
 * Two-step password reset: RequestAsync takes an email, and ResetAsync then takes a token and the
 * new password.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

public interface IAssessPasswordResetService
{
    Task RequestAsync(
        string email,
        CancellationToken cancellationToken = default);

    Task<Result> ResetAsync(
        string token,
        string newPassword,
        CancellationToken cancellationToken = default);
}
