/*
 * Declares an SMS top-up pricing lookup and starting a school's purchase for an integer
 * multiplier, with the purchase result wrapped in a Result.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.SmsTopup;

public interface ISmsTopupService
{
    Task<SmsTopupPricingDto> GetPricingAsync(CancellationToken cancellationToken = default);
    Task<Result<InitiateSmsTopupDto>> InitiatePurchaseAsync(Guid schoolId, int multiplier, CancellationToken cancellationToken = default);
}
