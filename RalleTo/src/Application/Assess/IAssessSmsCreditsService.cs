using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.Assess;

/// <summary>
/// An organization's SMS credits: balance, purchase and metered sending.
/// </summary>
public interface IAssessSmsCreditsService
{
    /// <summary>An organization's balance, the price of its usage, and what it
    /// has been charged.</summary>
    Task<AssessSmsStatusDto> StatusAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>Buy messages: builds an invoice the org pays through the
    /// ordinary invoice rail.</summary>
    Task<Result<AssessInvoiceDto>> BuyAsync(Guid organizationId, int multiplier,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Send one message if the organization can afford it. Returns whether the
    /// message was sent.
    /// </summary>
    Task<bool> TrySendAsync(Guid organizationId, string phone, string message,
        string reason, Guid? bookingId, CancellationToken cancellationToken = default);

    /// <summary>Invoice-scoped send.</summary>
    Task<bool> TrySendAsync(Guid organizationId, string phone, string message,
        string reason, Guid? bookingId, Guid? invoiceId, CancellationToken cancellationToken = default);
}
