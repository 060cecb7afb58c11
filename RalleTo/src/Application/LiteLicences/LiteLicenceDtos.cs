/*
 * Immutable records for the lite licence purchase flow: pricing and trial length, a buyer's
 * request, its payment link, and order status.
 */
namespace RalleTo.Application.LiteLicences;

public record LiteLicencePricingDto(decimal? AnnualPrice, string? Currency, int TrialDays);
public record InitiateLiteLicenceRequest(string Email, string? BuyerName, string? SchoolName, string? Phone);
public record InitiateLiteLicenceDto(string PaymentUrl, string? Reference);
public record LiteLicenceOrderStatusDto(string Status, string? MaskedEmail, bool KeyEmailed);
