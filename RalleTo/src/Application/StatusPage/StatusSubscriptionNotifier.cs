/*
 * Looks up an incident and its most recently posted update, then emails that update to each
 * subscribed user whose account is still active. All reads are no-tracking, and the method returns
 * without sending anything if the incident, its updates or the subscriptions are missing.
 * Subscriber ids are loaded first and then resolved against current user records, so the users'
 * names and emails come from the user table. Messages go out one at a time in a single loop.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using EvvoRix.Email;

namespace RalleTo.Application.StatusPage;

/// <summary>
/// Emails every enrolled subscriber a branded heads-up when an incident posts an
/// update. Implements the Application-layer port; the email provider is
/// constructor-injected.
/// </summary>
public class StatusSubscriptionNotifier : IStatusSubscriptionNotifier
{
    /// <summary>Permanent public URL of the status page.</summary>
    private const string StatusPageUrl = "https://renvovex.example/status";

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;

    public StatusSubscriptionNotifier(IApplicationDbContext db, IEmailSender email)
    {
        _db = db;
        _email = email;
    }

    public async Task NotifyIncidentUpdateAsync(Guid incidentId, CancellationToken cancellationToken = default)
    {
        // An unknown incident id returns quietly rather than throwing, so the caller cannot tell
        // this apart from a completed send.
        var incident = await _db.StatusIncidents.AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == incidentId, cancellationToken);
        if (incident is null) return;

        // Takes the update with the latest PostedAt; if two share that timestamp, this query does
        // not decide which one wins.
        var update = await _db.StatusIncidentUpdates.AsNoTracking()
            .Where(u => u.StatusIncidentId == incidentId)
            .OrderByDescending(u => u.PostedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (update is null) return;

        var subscriberIds = await _db.StatusSubscriptions.AsNoTracking()
            .Select(s => s.SchoolUserId)
            .ToListAsync(cancellationToken);
        // Returning here also skips the Contains query below, which would otherwise run with an
        // empty id list.
        if (subscriberIds.Count == 0) return;

        // Re-resolve current user status: deactivated users are skipped.
        var activeUsers = await _db.SchoolUsers.AsNoTracking()
            .Where(u => subscriberIds.Contains(u.Id) && u.IsActive)
            .Select(u => new { u.Email, u.Name })
            .ToListAsync(cancellationToken);

        // The enum member name serves as the label in both the subject and the body, so they
        // always match.
        var statusLabel = update.Status.ToString();
        var subject = $"Renvovex status: {incident.Title} ({statusLabel})";

        // A SendAsync that throws ends the loop: users already handled stay emailed and the rest
        // are not.
        foreach (var u in activeUsers)
        {
            var html = SchoolEmails.StatusIncidentUpdateHtml(
                u.Name, incident.Title, statusLabel, update.Body, StatusPageUrl);
            await _email.SendAsync(u.Email, u.Name, subject, html, cancellationToken);
        }
    }
}
