/*
 * Declares password management for a parent account, including turning password login off; of the
 * two password calls, only the change call takes the current password.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Parents;

public interface IParentAccountService
{
    Task<Result> SetPasswordAsync(Guid parentId, string newPassword, CancellationToken cancellationToken = default);
    Task<Result> ChangePasswordAsync(Guid parentId, string currentPassword, string newPassword, CancellationToken cancellationToken = default);
    Task<Result> DisablePasswordLoginAsync(Guid parentId, CancellationToken cancellationToken = default);
}
