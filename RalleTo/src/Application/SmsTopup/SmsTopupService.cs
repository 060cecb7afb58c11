/*
 * Prices SMS credit top-ups for schools and starts their payment. A base amount and quantity are
 * read from app information, falling back to configuration, and scaled by a fixed set of tier
 * multipliers. InitiatePurchaseAsync validates the tier and school, records a pending
 * SmsTopupPurchase under a fresh unique reference, then asks the resolved payment gateway for a
 * payment URL whose callback returns to the school's admin desk with that reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RalleTo.Application.SmsTopup;

public class SmsTopupService : ISmsTopupService
{
    /// <summary>
    /// The only allowed tiers; GetPricingAsync lists one tier per entry and InitiatePurchaseAsync
    /// rejects any other multiplier.
    /// </summary>
    private static readonly int[] Multipliers = { 1, 2 };

    private readonly IApplicationDbContext _db;
    private readonly IPlatformPaymentGatewayResolver _paymentResolver;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
    private readonly IAppInformationService _appInfo;

    public SmsTopupService(
        IApplicationDbContext db,
        IPlatformPaymentGatewayResolver paymentResolver,
        Microsoft.Extensions.Configuration.IConfiguration config,
        IAppInformationService appInfo)
    {
        _db = db;
        _paymentResolver = paymentResolver;
        _config = config;
        _appInfo = appInfo;
    }

    public async Task<SmsTopupPricingDto> GetPricingAsync(CancellationToken cancellationToken = default)
    {
        // Each value is taken from app information first; if that yields null, the configuration
        // string is parsed, and an unparsable or absent value becomes 0.
        async Task<(decimal amount, int qty)> ReadBaseAsync()
        {
            var amountStr = await _appInfo.GetDecimalAsync("SMSAmount", cancellationToken)
                ?? (decimal.TryParse(_config["App:SMSAmount"], out var amount) ? amount : 0m);
            var qtyStr = await _appInfo.GetIntAsync("SMSQuantity", cancellationToken)
                ?? (int.TryParse(_config["App:SMSQuantity"], out var qty) ? qty : 0);
            return (amountStr, qtyStr);
        }

        var (amountMajor, baseQuantity) = await ReadBaseAsync();
        var baseAmount = amountMajor;

        // Tiers scale both quantity and price linearly: a base of 500 messages at 10.00 gives 500
        // for 10.00 and 1000 for 20.00. Zero base values are passed through here as zero tiers.
        return new SmsTopupPricingDto
        {
            Tiers = Multipliers.Select(m => new SmsTopupTierDto
            {
                Multiplier = m,
                Quantity = baseQuantity * m,
                Amount = baseAmount * m
            }).ToList()
        };
    }

    public async Task<Result<InitiateSmsTopupDto>> InitiatePurchaseAsync(Guid schoolId, int multiplier, CancellationToken cancellationToken = default)
    {
        if (!Multipliers.Contains(multiplier))
            return Result<InitiateSmsTopupDto>.Failure("Invalid SMS top-up tier.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result<InitiateSmsTopupDto>.Failure("School not found.");

        async Task<(decimal amount, int qty)> ReadBaseAsync()
        {
            // DB overrides win; appsettings are the fallback for fresh environments.
            var amountStr = await _appInfo.GetDecimalAsync("SMSAmount", cancellationToken)
                ?? (decimal.TryParse(_config["App:SMSAmount"], out var amount) ? amount : 0m);
            var qtyStr = await _appInfo.GetIntAsync("SMSQuantity", cancellationToken)
                ?? (int.TryParse(_config["App:SMSQuantity"], out var qty) ? qty : 0);
            return (amountStr, qtyStr);
        }

        var (amountMajor, baseQuantity) = await ReadBaseAsync();

        // Purchases are refused while either base value is 0 or negative, which covers the unset
        // fallback.
        if (baseQuantity <= 0 || amountMajor <= 0)
            return Result<InitiateSmsTopupDto>.Failure("SMS top-up pricing isn't set up yet. Contact Renvovex to buy credit.");

        var quantity = baseQuantity * multiplier;
        // The major-unit price is multiplied before conversion, so the tier total is converted
        // once by Money.ToMinor.
        var amountMinor = Money.ToMinor(amountMajor * multiplier);

        // Picks the earliest-created active school admin's email for the gateway, then the
        // school's own email, then a fixed billing address.
        var requesterEmail = await _db.SchoolUsers
            .Where(u => u.SchoolId == schoolId && u.Role == SchoolUserRole.SchoolAdmin && u.IsActive)
            .OrderBy(u => u.CreatedAt)
            .Select(u => u.Email)
            .FirstOrDefaultAsync(cancellationToken)
            ?? school.Email ?? "billing@billing-desk.example";

        var reference = await GenerateUniqueReferenceAsync(cancellationToken);

        var purchase = new SmsTopupPurchase
        {
            SchoolId = schoolId,
            Quantity = quantity,
            AmountMinor = amountMinor,
            ReferenceNo = reference
        };
        // The purchase is saved before the gateway is called, so a row with this reference exists
        // even when initialization fails and the failure result is returned.
        _db.SmsTopupPurchases.Add(purchase);
        await _db.SaveChangesAsync(cancellationToken);
        var metadata = new Dictionary<string, string>
        {
            ["paymentType"] = "sms-topup",
            ["schoolId"] = schoolId.ToString()
        };

        var gateway = await _paymentResolver.GetAsync(cancellationToken);
        var paymentRequest = new PaymentInitializeRequest
        {
            Email = requesterEmail,
            Reference = reference,
            AmountMinor = amountMinor,
            Metadata = metadata,
            CallbackUrl = await BuildCallbackUrlAsync(school, reference, cancellationToken)
        };
        var result = await gateway.InitializeTransactionAsync(paymentRequest, cancellationToken);

        // A success without a usable payment URL is treated as a failure, using the gateway's
        // message.
        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
            return Result<InitiateSmsTopupDto>.Failure(result.Message);

        // The gateway's reference is preferred when it returns one; otherwise the locally
        // generated reference is reported.
        return Result<InitiateSmsTopupDto>.Success(new InitiateSmsTopupDto
        {
            PaymentUrl = result.PaymentUrl,
            Reference = result.Reference ?? reference
        });
    }

    private async Task<string> GenerateUniqueReferenceAsync(CancellationToken cancellationToken)
    {
        // Draws 12-character codes until one matches no existing purchase reference.
        while (true)
        {
            var reference = SecureCodeGenerator.GenerateAlphanumericCode(12);
            var exists = await _db.SmsTopupPurchases.AnyAsync(p => p.ReferenceNo == reference, cancellationToken);
            if (!exists) return reference;
        }
    }

    private async Task<string> BuildCallbackUrlAsync(School school, string reference, CancellationToken cancellationToken = default)
    {
        // The callback points at the notifications tab of the school settings route, carrying the
        // reference as smsTopupRef.
        var origin = await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _config, _appInfo, cancellationToken);
        // The admin desk reads SMS top-up params off the Settings route's notifications tab.
        return $"{origin}/app/school-settings?tab=notifications&smsTopupRef={reference}";
    }
}
