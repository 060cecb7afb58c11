/*
 * Sign-in by emailed code in two steps: RequestAsync takes only an email, then VerifyAsync takes
 * that email with the code.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

public interface IAssessCodeLoginService
{
    Task RequestAsync(
        string email,
        CancellationToken cancellationToken = default);

    Task<AssessAccount> VerifyAsync(
        string email,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Switching this on or off also needs the current password.
    /// </summary>
    Task<Result> SetEnabledAsync(
        Guid userId,
        bool enabled,
        string currentPassword,
        CancellationToken cancellationToken = default);
}
