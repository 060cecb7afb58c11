using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// Emails a money alert to every active owner and administrator of an organisation. Nothing is sent when email is
    /// not configured or the organisation cannot be found, and a failure to send is logged rather than thrown.
    /// </summary>
    private async Task AlertManagersAsync(Guid organizationId, string headline, string detail, CancellationToken cancellationToken)
    {
        if (_email == null) return;

        try
        {
            var organisationName = await _db.AssessOrganizations
                .AsNoTracking()
                .Where(o => o.Id == organizationId)
                .Select(o => o.Name)
                .FirstOrDefaultAsync(cancellationToken);

            // A null name means no organisation has this id.
            if (organisationName == null) return;

            // Inactive users and other roles are left out. An empty list sends nothing and does
            // not fail.
            var managers = await _db.AssessOrgUsers
                .AsNoTracking()
                .Where(u => u.OrganizationId == organizationId
                    && u.IsActive
                    && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
                .Select(u => new { u.Email, u.Name })
                .ToListAsync(cancellationToken);

            var html = AssessEmails.MoneyAlertHtml(organisationName, headline, detail);

            // Sends go one at a time, and the first failed send skips the managers after it. The
            // same HTML is used for every recipient.
            foreach (var manager in managers)
                await _email.SendAsync(manager.Email, manager.Name, headline + ": " + organisationName, html, cancellationToken, null);
        }
        catch (Exception ex)
        {
            // This catches every exception, including cancellation, so callers never see a failure
            // from this alert.
            _logger?.LogWarning(ex, "Could not alert the managers of Assess organisation {OrganizationId}.", organizationId);
        }
    }
}
