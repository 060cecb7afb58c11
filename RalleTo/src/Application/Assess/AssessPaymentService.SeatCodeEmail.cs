/*
 * Emails a payer their seat code for a sitting, with a link built from the organization's and
 * sitting's slugs. When the sitting has not opened yet, the email also states the opening time in
 * GMT. It does nothing without an email sender or a matching organization, and it swallows any
 * failure, including cancellation.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix;
using EvvoRix.Email;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    private async Task SendSeatCodeEmailAsync(AssessPayment payment, AssessSitting sitting, string code, CancellationToken cancellationToken)
    {
        if (_email == null)
            return;
        try
        {
            var org = await _db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == payment.OrganizationId)
                .Select(o => new { o.Name, o.Slug })
                .FirstOrDefaultAsync(cancellationToken);
            if (org == null)
                return;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            string gmtDate = null;
            // The opening time is shown only when the effective status is not "Open" and OpensAt
            // is still in the future, so a sitting that is already open or past gets no date.
            if (AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, now) != "Open" && sitting.OpensAt is DateTimeOffset opensAt && opensAt > now)
                gmtDate = string.Concat(opensAt.UtcDateTime.ToString("dddd d MMMM yyyy, h:mm tt", CultureInfo.InvariantCulture), " GMT");
            // gmtDate stays null when no opening time applies.
            string html = AssessEmails.SeatCodeHtml(org.Name, sitting.Title, payment.Name, code, $"{_baseUrl}/{org.Slug}/{sitting.Slug}", gmtDate);
            await _email.SendAsync(payment.Email, payment.Name, string.Concat("Your code for ", sitting.Title), html, cancellationToken);
        }
        catch
        {
        }
    }
}
