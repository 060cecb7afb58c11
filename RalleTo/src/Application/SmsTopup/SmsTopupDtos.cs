/*
 * Plain data records for SMS top-up pricing tiers and payment initiation; strings default to empty
 * and the tier list to empty, never null.
 */
namespace RalleTo.Application.SmsTopup;

public record SmsTopupTierDto
{
    public int Multiplier { get; init; }
    public int Quantity { get; init; }
    public decimal Amount { get; init; }
}

public record SmsTopupPricingDto
{
    public List<SmsTopupTierDto> Tiers { get; init; } = [];
}

public record InitiateSmsTopupDto
{
    public string PaymentUrl { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
}
