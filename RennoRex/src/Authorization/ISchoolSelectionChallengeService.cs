/*
 * Issuing returns a token string for an email and its candidate user ids. Consuming takes that
 * token back and may yield no challenge.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RennoRex.Authorization;

public interface ISchoolSelectionChallengeService
{
    Task<string> IssueAsync(string email, List<Guid> candidateUserIds, bool rememberMe, CancellationToken cancellationToken = default);

    Task<SchoolSelectionChallenge?> ConsumeAsync(string token, CancellationToken cancellationToken = default);
}
