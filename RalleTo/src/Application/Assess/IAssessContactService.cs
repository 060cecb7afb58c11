namespace RalleTo.Application.Assess;

/// <summary>Sends an assessment's contact request as an e-mail.</summary>
public interface IAssessContactService
{
    /// <summary>
    /// The sitting is named by reference because the sender may not be signed in.
    /// </summary>
    Task<SitOutcome<bool>> SendAsync(
        SitRef sitting,
        SitContactRequest request,
        CancellationToken cancellationToken = default);
}
