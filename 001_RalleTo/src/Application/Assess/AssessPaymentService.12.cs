using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Infrastructure.Data;
using RalleTo.Infrastructure.Services;
using Calsario.Hubtel;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// Returns at most 300 rows, each with its organization's name and currency code filled in.
    /// </summary>
    public async Task<IReadOnlyList<AssessWithdrawalDto>> ListWithdrawalsAsync(
        string? status, CancellationToken cancellationToken)
    {
        var query = _db.AssessWithdrawals.AsNoTracking().AsQueryable();
        // A null, empty or unrecognised status matches no enum value, so the filter is skipped and
        // every status is listed.
        if (Enum.TryParse<AssessWithdrawalStatus>(status, true, out var parsed))
            query = query.Where(w => w.Status == parsed);

        // Status is ordered first, so the 300-row cap keeps the lowest statuses and trims the
        // newest rows of the last status that fits.
        var withdrawals = await query
            .OrderBy(w => w.Status).ThenByDescending(w => w.CreatedAt)
            .Take(300)
            .Select(ToWithdrawal)
            .ToListAsync(cancellationToken);

        var ids = withdrawals.Select(r => r.OrganizationId).Distinct().ToList();
        var orgings = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => ids.Contains(o.Id))
            .Select(o => new { o.Id, o.Name, o.Country })
            .ToListAsync(cancellationToken);
        // Organization IDs are distinct here, so ToDictionary cannot throw on a duplicate key.
        var names = orgings.ToDictionary(o => o.Id, o => o.Name);
        var currencies = orgings.ToDictionary(o => o.Id, o => AssessCurrency.CodeFor(o.Country));

        // A withdrawal whose organization no longer exists still appears, with "(unknown)" as its
        // name and USD as its currency.
        return withdrawals.Select(r => r with
        {
            OrganizationName = names.GetValueOrDefault(r.OrganizationId, "(unknown)"),
            OrganizationCurrency = currencies.GetValueOrDefault(r.OrganizationId, "USD"),
        }).ToList();
    }
}
