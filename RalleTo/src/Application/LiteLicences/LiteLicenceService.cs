using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RalleTo.Application.LiteLicences;

/// <inheritdoc />
/// <remarks>
/// Buying: validate the buyer (and that Lite is on sale), create a pending order, initialise a
/// hosted checkout on whichever processor Renvovex's platform configuration selects, hand back the URL. Issuing: on
/// a confirmed payment (or when the buyer returns to the thank-you page and we verify directly) a
/// unique key is minted, the order becomes Active for one year, and the key is emailed. A
/// re-verify after the order's already paid just returns its status. Both paths hold the order's
/// concurrency token, so a webhook racing the return page mints one key, not two.
/// </remarks>
public class LiteLicenceService(
    IApplicationDbContext db,
    IPlatformPaymentGatewayResolver paymentResolver,
    IAppInformationService appInfo,
    IEmailSender email,
    TimeProvider clock,
    Microsoft.Extensions.Logging.ILogger<LiteLicenceService> logger) : ILiteLicenceService
{
    /// <summary>Payment metadata marker for Renvovex Lite purchases (also the webhook router's key).</summary>
    public const string PaymentType = "renvovex-lite";

    /// <summary>Platform settings key for the listed yearly price (GHS). Empty = not on sale yet.</summary>
    public const string AnnualPriceKey = "ZenbeZoAnnualPrice";

    /// <summary>Platform settings key for the trial length, in days, handed out at purchase.</summary>
    public const string TrialDaysKey = "ZenbeZoTrialDays";

    /// <summary>Default trial length, in days, when setup hasn't set one.</summary>
    public const int DefaultTrialDays = 30;

    /// <summary>Renvovex Lite is priced and paid in Ghanaian cedis.</summary>
    public const string Currency = "GHS";

    public async Task<LiteLicencePricingDto> GetPricingAsync(CancellationToken cancellationToken = default)
    {
        var price = await appInfo.GetDecimalAsync(AnnualPriceKey, cancellationToken);
        var trialDays = await appInfo.GetIntAsync(TrialDaysKey, cancellationToken);
        // Treats a missing, zero or negative price as "not on sale" (null). A missing or
        // non-positive trial length falls back to 30 days.
        return new LiteLicencePricingDto(
            price is > 0 ? price : null,
            Currency,
            trialDays is > 0 ? trialDays.Value : DefaultTrialDays);
    }

    public async Task<Result<InitiateLiteLicenceDto>> InitiatePurchaseAsync(
        InitiateLiteLicenceRequest request, CancellationToken cancellationToken = default)
    {
        var email = request.Email?.Trim() ?? "";
        var name = request.BuyerName?.Trim() ?? "";
        var school = request.SchoolName?.Trim() ?? "";
        var phone = string.IsNullOrWhiteSpace(request.Phone) ? null : request.Phone.Trim();

        var errors = new List<string>();
        if (!IsValidEmail(email)) errors.Add("Enter a valid email address. Your licence key is sent there.");
        if (name.Length is < 2 or > 200) errors.Add("Enter your name.");
        if (school.Length is < 2 or > 200) errors.Add("Enter your school's name.");
        if (phone is not null && phone.Length > 32) errors.Add("That phone number is too long.");
        if (errors.Count > 0) return Result<InitiateLiteLicenceDto>.Failure(errors.ToArray());

        var pricing = await GetPricingAsync(cancellationToken);
        if (pricing.AnnualPrice is not { } price)
            return Result<InitiateLiteLicenceDto>.Failure("Renvovex Lite isn't available to buy yet. Please contact Renvovex.");

        // Stored in minor units so the payment check compares integers rather than decimals.
        var amountMinor = Money.ToMinor(price);
        var reference = await LiteLicenceKeyGenerator.NewReferenceAsync(db, "PXL", cancellationToken);

        db.LiteLicences.Add(new LiteLicence
        {
            Reference = reference,
            Email = email,
            BuyerName = name,
            SchoolName = school,
            Phone = phone,
            AmountMinor = amountMinor,
            Currency = Currency,
        });
        // The order is saved before checkout opens, so a webhook or return visit can always find
        // the reference.
        await db.SaveChangesAsync(cancellationToken);

        // Return the buyer to the marketing site's thank-you page — never this API host. A missing
        // landing page falls back to the provider's own confirmation screen rather than a dead link.
        var landing = (await appInfo.GetStringAsync("LandingPageDomain", cancellationToken))?.TrimEnd('/');

        var payments = await paymentResolver.GetAsync(cancellationToken);
        var init = await payments.InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = email,
            Reference = reference,
            AmountMinor = amountMinor,
            Currency = Currency,
            Metadata = new Dictionary<string, string> { ["paymentType"] = PaymentType },
            CallbackUrl = string.IsNullOrWhiteSpace(landing)
                ? null
                : landing + "/renvovex-lite/thanks?ref=" + reference,
        }, cancellationToken);

        // A success without a URL still fails, since the buyer would have nowhere to go. The
        // pending order stays unpaid.
        if (!init.Success || string.IsNullOrWhiteSpace(init.PaymentUrl))
            return Result<InitiateLiteLicenceDto>.Failure(init.Message);

        // Prefers the reference the processor echoes back. Otherwise uses the locally generated
        // one.
        return Result<InitiateLiteLicenceDto>.Success(new InitiateLiteLicenceDto(init.PaymentUrl, init.Reference ?? reference));
    }

    public async Task<Result<LiteLicenceOrderStatusDto>> VerifyAndIssueAsync(string reference, CancellationToken cancellationToken = default)
    {
        // This is a read-only look. ConfirmPaidAsync loads its own tracked copy to make the
        // change.
        var licence = await db.LiteLicences.AsNoTracking().FirstOrDefaultAsync(l => l.Reference == reference, cancellationToken);
        if (licence is null) return Result<LiteLicenceOrderStatusDto>.Failure("We couldn't find that order.");

        if (licence.Status == LiteLicenceStatus.Pending)
        {
            var payments = await paymentResolver.GetAsync(cancellationToken);
            var verify = await payments.VerifyTransactionAsync(reference, cancellationToken);
            // Only a verified payment that reports an amount can issue a key. Otherwise the order
            // is returned with its current (still pending) status.
            if (verify.Success && verify.AmountMinor is { } paidMinor)
            {
                var issued = await ConfirmPaidAsync(reference, paidMinor, verify.Currency, cancellationToken);
                if (!issued.Succeeded) return Result<LiteLicenceOrderStatusDto>.Failure(issued.Errors);
            }
        }

        return await GetStatusAsync(reference, cancellationToken);
    }

    public async Task<Result> ConfirmPaidAsync(string reference, long paidMinor, string? paidCurrency, CancellationToken cancellationToken = default)
    {
        var licence = await db.LiteLicences.FirstOrDefaultAsync(l => l.Reference == reference, cancellationToken);
        if (licence is null) return Result.Failure("Licence order not found.");
        // Idempotent: repeated webhooks or return visits for an issued order succeed without
        // minting another key or email.
        if (licence.Status != LiteLicenceStatus.Pending) return Result.Success(); // already issued — make it a no-op

        // Paying more than the order amount is accepted. The currency is compared only when the
        // processor reports one, ignoring case.
        if (paidMinor < licence.AmountMinor
            || (!string.IsNullOrEmpty(paidCurrency) && !string.Equals(paidCurrency, licence.Currency, StringComparison.OrdinalIgnoreCase)))
        {
            logger.LogWarning("Lite licence {Reference} not issued: paid {Paid} {PaidCurrency}, expected {Expected} {Currency}.",
                reference, paidMinor, paidCurrency, licence.AmountMinor, licence.Currency);
            return Result.Failure("The payment doesn't match the order.");
        }

        var now = clock.GetUtcNow();
        // The key is unique against saved licences at this moment, and is only persisted by the
        // save below.
        licence.LicenceKey = await LiteLicenceKeyGenerator.NewKeyAsync(db, cancellationToken);
        licence.Status = LiteLicenceStatus.Active;
        licence.PaidAt = now;
        // A payment on 29 Feb expires on 28 Feb of the next year.
        licence.ExpiresAt = now.AddYears(1);
        licence.UpdatedAt = now;

        try
        {
            // A concurrency conflict means another path saved first. That path owns the key and
            // the email, so this one stops without sending.
            await db.SaveChangesAsync(cancellationToken);
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
        {
            // Raced a concurrent verify that already issued the key; treat as already paid.
            return Result.Success();
        }

        // Email goes out only after the key is saved, so a mailed key always matches the stored
        // order.
        await SendKeyEmailAsync(licence, cancellationToken);
        return Result.Success();
    }

    public async Task<Result<LiteLicenceOrderStatusDto>> GetStatusAsync(string reference, CancellationToken cancellationToken = default)
    {
        var licence = await db.LiteLicences.AsNoTracking().FirstOrDefaultAsync(l => l.Reference == reference, cancellationToken);
        if (licence is null) return Result<LiteLicenceOrderStatusDto>.Failure("We couldn't find that order.");

        return Result<LiteLicenceOrderStatusDto>.Success(new LiteLicenceOrderStatusDto(
            licence.Status.ToString(),
            licence.LicenceKey is null ? null : MaskEmail(licence.Email),
            licence.KeyEmailedAt is not null));
    }

    private async Task SendKeyEmailAsync(LiteLicence licence, CancellationToken cancellationToken)
    {
        try
        {
            await email.SendAsync(
                licence.Email,
                licence.BuyerName,
                "Your Renvovex Lite licence key",
                PlatformEmails.LiteLicenceKeyHtml(licence.BuyerName, licence.SchoolName, licence.LicenceKey!, licence.ExpiresAt!.Value),
                cancellationToken);
            // Set only after a successful send, so a null value marks orders whose email failed.
            licence.KeyEmailedAt = clock.GetUtcNow();
            await db.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // The key is already recorded on the order and shown on the thank-you page; an email
            // hiccup shouldn't fail the purchase.
            logger.LogError(ex, "Couldn't email the Renvovex Lite key for order {Reference}.", licence.Reference);
        }
    }

    internal static bool IsValidEmail(string email) =>
        email.Length is > 3 and <= 256
        && System.Net.Mail.MailAddress.TryCreate(email, out var address)
        && address.Address == email
        && email.Contains('.');

    /// <summary>Confirmation readback without exposing the full mailbox: "h****n@dom.org".</summary>
    internal static string MaskEmail(string email)
    {
        var at = email.IndexOf('@');
        // With "@" at index 0 or 1, or no "@" at all, the address is returned unmasked.
        if (at <= 1) return email;
        return email[0] + new string('*', Math.Min(at - 2, 6)) + email[(at - 1)..];
    }
}
