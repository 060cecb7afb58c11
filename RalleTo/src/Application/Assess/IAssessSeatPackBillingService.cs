using RalleTo.Application;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.Assess;

/// <summary>
/// What the organization owes for its plan and what a seat pack would cost it.
/// </summary>
public interface IAssessSeatPackBillingService
{
    /// <summary>Plan, prices and pack state for the billing page.</summary>
    Task<AssessSeatPackBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default);

    /// <summary>Buy seats: create the invoice for a pack.</summary>
    Task<Result<AssessInvoiceDto>> BuyAsync(Guid organizationId, Guid packId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Currency and amount of a pack for one organization.
    /// </summary>
    (string Currency, decimal Amount) PriceFor(AssessOrganization org, AssessSeatPack pack);
}
