/*
 * Creates billing invoices for schools, school onboarding requests and assessment organizations
 * through a Paystack or Hubtel invoice provider, and stores each one through the shared database
 * context. Every public Create method follows the same path: it converts the major-unit amount
 * into the unit the provider expects, picks the provider through ResolveProvider, asks it to
 * create the remote invoice, then builds and saves an Invoice from the result. For school invoices
 * paid through Paystack, EnsurePaystackCustomerAsync first registers the school as a Paystack
 * customer if it has no customer id or code, and that data is saved before the invoice is created.
 * When Paystack returns no payment URL, the invoice uses a shop link built from the request code.
 * Only the subscription, commission and manual school invoices send an "invoice_issued" push to
 * the school's devices, after the invoice is saved.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using RalleTo.Application.Common;
using RalleTo.Application.Schools;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;
using EvvoRix.Push;

namespace RalleTo.Application.Invoices;

/// <summary>
/// Holds no state of its own beyond injected dependencies, and the Create methods do not share data
/// between calls. Each Create call makes one remote provider call and saves one or more times on
/// the same context. Invoice, school and onboarding changes therefore flush together at whichever
/// save comes next.
/// </summary>
public class InvoiceService : IInvoiceService
{
    private readonly IApplicationDbContext _db;
    private readonly IHttpClientFactory _http;
    private readonly IAppInformationService _appInfo;
    /// <summary>
    /// Used to resolve the provider implementations and the optional PaystackSettings at call time
    /// rather than in the constructor, so a provider that is never used is never built.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;

    public InvoiceService(
        IApplicationDbContext db,
        IHttpClientFactory http,
        IAppInformationService appInfo,
        IServiceProvider services,
        IPushDeviceService pushDevices,
        IPushSender pushSender)
    {
        _db = db;
        _http = http;
        _appInfo = appInfo;
        _services = services;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
    }

    /// <summary>
    /// Sends an "invoice_issued" push to active device tokens of the invoice's school, filtered by
    /// the "subscription.manage" string. It returns without doing anything for invoices with no
    /// SchoolId, which covers the onboarding and assess invoices. The payload carries Amount
    /// exactly as stored (minor units for Paystack, whole major units otherwise) and DueAt in the
    /// round-trip "O" format.
    /// </summary>
    private async Task PushInvoiceIssuedAsync(Invoice invoice, CancellationToken cancellationToken)
    {
        if (!invoice.SchoolId.HasValue) return;
        var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(
            invoice.SchoolId.Value, "subscription.manage", cancellationToken);
        // No send call is made when the school has no active tokens.
        if (tokens.Count == 0) return;
        var invalid = await _pushSender.SendAsync(
            tokens,
            "invoice_issued",
            new Dictionary<string, string>
            {
                ["invoiceId"] = invoice.Id.ToString(),
                ["invoiceType"] = invoice.Type.ToString(),
                ["amount"] = invoice.Amount.ToString(),
                ["provider"] = invoice.Provider,
                ["paymentUrl"] = invoice.PaymentUrl,
                ["dueAt"] = invoice.DueAt.ToString("O")
            },
            cancellationToken);
        // Tokens the sender reports as invalid are deactivated, so later pushes no longer target
        // them.
        await _pushDevices.DeactivateTokensAsync(invalid, cancellationToken);
    }

    /// <summary>
    /// Creates a school subscription invoice whose due date derives from the school's subscription
    /// end, or from the trial length when no end is set.
    /// </summary>
    public async Task<Invoice> CreateSubscriptionInvoiceAsync(
        School school,
        int trialDays,
        string provider,
        decimal amountMajor,
        string planLabel,
        CancellationToken cancellationToken = default)
    {
        // Paystack takes the amount in minor units, so 150.555 becomes 15055.5 and rounds away
        // from zero to 15056. Any other provider name gets whole major units, so 150.5 becomes
        // 151. An unknown name still reaches ResolveProvider and throws there.
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        // Due three days after the subscription end. With no end set and trialDays of 14, the
        // invoice falls due 17 days from now in UTC.
        var dueAt = (school.SubscriptionEndsAt ?? DateTimeOffset.UtcNow.AddDays(trialDays)).AddDays(3);
        // The Paystack customer is created only when the id or the code is blank. It is saved
        // before the invoice call, so if the provider call below fails, the school keeps its
        // customer data and the next attempt skips this step.
        if (provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) &&
            (string.IsNullOrWhiteSpace(school.PaystackCustomerId) || string.IsNullOrWhiteSpace(school.PaystackCustomerCode)))
        {
            var customer = await EnsurePaystackCustomerAsync(school, cancellationToken);
            school.PaystackCustomerId = customer.CustomerId;
            school.PaystackCustomerCode = customer.CustomerCode;
            await _db.SaveChangesAsync(cancellationToken);
        }

        // This throws NotSupportedException for names other than Paystack or Hubtel, which happens
        // after any Paystack customer step above.
        var infoProvider = ResolveProvider(provider);
        // Paystack invoices are keyed by the school's customer code and other providers by the
        // school id. A null email is sent as an empty string. The plan label is appended in
        // parentheses only when it is not blank.
        var info = await infoProvider.CreateInvoiceAsync(
            provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) ? school.PaystackCustomerCode : school.Id.ToString(),
            school.Email ?? string.Empty,
            school.Phone,
            school.Name,
            amount,
            $"Renvovex subscription for {school.Name}{(string.IsNullOrWhiteSpace(planLabel) ? string.Empty : $" ({planLabel})")}",
            dueAt,
            cancellationToken);

        // When Paystack returns no payment URL but does return a request code, a shop link is
        // built from that code. In every other case the provider's URL is stored as given, even if
        // it is empty.
        var invoice = new Invoice
        {
            SchoolId = school.Id,
            Type = InvoiceType.Subscription,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString()
        };
        // The push runs only after the save, so a failure while pushing surfaces to the caller
        // even though the invoice is already stored.
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        await PushInvoiceIssuedAsync(invoice, cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Invoices an onboarding request that has no school yet. No Paystack customer is created, the
    /// provider is keyed by the onboarding id, the caller supplies the due date, and no push is
    /// sent. The request email falls back to AdminEmail when it is null.
    /// </summary>
    public async Task<Invoice> CreateOnboardingInvoiceAsync(
        SchoolOnboardingRequest onboarding,
        string provider,
        decimal amountMajor,
        string planLabel,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default)
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            onboarding.Id.ToString(),
            onboarding.Email ?? onboarding.AdminEmail,
            onboarding.AdminPhone,
            onboarding.Name,
            amount,
            $"Renvovex subscription for {onboarding.Name}{(string.IsNullOrWhiteSpace(planLabel) ? string.Empty : $" ({planLabel})")}",
            dueAt,
            cancellationToken);

        var invoice = new Invoice
        {
            SchoolId = null,
            OnboardingRequestId = onboarding.Id,
            Type = InvoiceType.Onboarding,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString()
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);

        // Copies the stored invoice details back onto the onboarding request and saves a second
        // time. The request keeps the reference, URLs, amount in provider units and due date
        // without having to look up the invoice.
        onboarding.InvoiceProvider = provider;
        onboarding.InvoiceReference = invoice.Reference;
        onboarding.InvoiceRequestCode = invoice.RequestCode;
        onboarding.InvoicePaymentUrl = invoice.PaymentUrl;
        onboarding.InvoicePdfUrl = invoice.PdfUrl;
        onboarding.InvoiceAmountMinor = amount;
        onboarding.InvoiceDueAt = dueAt;
        await _db.SaveChangesAsync(cancellationToken);

        return invoice;
    }

    /// <summary>
    /// Invoices an assessment organization's plan for a billing cycle. It passes the currency to
    /// the provider, which defaults to "GHS". The cycle is lower-cased for the description but
    /// stored on the invoice as given.
    /// </summary>
    public async Task<Invoice> CreateAssessInvoiceAsync(
        AssessOrganization organization,
        Guid assessPlanId,
        string planName,
        string cycle,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS")
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            organization.Id.ToString(),
            customerEmail,
            customerPhone,
            customerName,
            amount,
            $"Renvovex Assess {planName} ({cycle.ToLowerInvariant()}) for {organization.Name}",
            dueAt,
            cancellationToken,
            currency);

        // The currency is stored upper-cased, so "ghs" is saved as "GHS". SchoolId is null, so no
        // push is sent for this type.
        var invoice = new Invoice
        {
            SchoolId = null,
            Type = InvoiceType.AssessSubscription,
            Amount = amount,
            Currency = currency.ToUpperInvariant(),
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString(),
            AssessOrganizationId = organization.Id,
            AssessPlanId = assessPlanId,
            AssessCycle = cycle
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Invoices a pack of AI credits for an assessment organization. Unlike the plan and seat-pack
    /// methods, it passes no currency to the provider and sets none on the invoice. The credit
    /// count and pack id are recorded so the purchase can be matched when it is paid.
    /// </summary>
    public async Task<Invoice> CreateAssessAiInvoiceAsync(
        AssessOrganization organization,
        Guid aiPackId,
        string packName,
        int credits,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default)
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            organization.Id.ToString(),
            customerEmail,
            customerPhone,
            customerName,
            amount,
            $"Renvovex Assess AI credits ({credits}) {packName} for {organization.Name}",
            dueAt,
            cancellationToken);

        // The pack id and credit count go onto the invoice alongside the organization id, and no
        // push is sent because SchoolId is null.
        var invoice = new Invoice
        {
            SchoolId = null,
            Type = InvoiceType.AssessAiTopUp,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString(),
            AssessOrganizationId = organization.Id,
            AssessAiPackId = aiPackId,
            AssessAiCredits = credits
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Invoices a seat pack for an assessment organization. Along with the organization and pack
    /// ids, it records the seat count and validity in months on the invoice. The currency is
    /// handled the same way as in CreateAssessInvoiceAsync.
    /// </summary>
    public async Task<Invoice> CreateAssessSeatPackInvoiceAsync(
        AssessOrganization organization,
        Guid seatPackId,
        string packName,
        int seats,
        int validityMonths,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS")
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            organization.Id.ToString(),
            customerEmail,
            customerPhone,
            customerName,
            amount,
            $"Renvovex Assess seat pack {packName} ({seats} candidate seats) for {organization.Name}",
            dueAt,
            cancellationToken,
            currency);

        var invoice = new Invoice
        {
            SchoolId = null,
            Type = InvoiceType.AssessSeatPack,
            Amount = amount,
            Currency = currency.ToUpperInvariant(),
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString(),
            AssessOrganizationId = organization.Id,
            AssessSeatPackId = seatPackId,
            AssessSeatPackSeats = seats,
            AssessSeatPackMonths = validityMonths
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Invoices SMS credits for an assessment organization. Only the credit count is recorded;
    /// there is no pack id. No currency is passed to the provider or stored on the invoice.
    /// </summary>
    public async Task<Invoice> CreateAssessSmsInvoiceAsync(
        AssessOrganization organization,
        int credits,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default)
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            organization.Id.ToString(),
            customerEmail,
            customerPhone,
            customerName,
            amount,
            $"Renvovex Assess SMS credits ({credits}) for {organization.Name}",
            dueAt,
            cancellationToken);

        var invoice = new Invoice
        {
            SchoolId = null,
            Type = InvoiceType.AssessSmsTopUp,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString(),
            AssessOrganizationId = organization.Id,
            AssessSmsCredits = credits
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Bills a school the platform commission for a period and follows the same Paystack customer
    /// step as the subscription invoice. The caller supplies the due date instead of having it
    /// derived.
    /// </summary>
    public async Task<Invoice> CreateCommissionInvoiceAsync(
        School school,
        string provider,
        decimal amountMajor,
        DateOnly periodStart,
        DateOnly periodEnd,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default)
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        if (provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) &&
            (string.IsNullOrWhiteSpace(school.PaystackCustomerId) || string.IsNullOrWhiteSpace(school.PaystackCustomerCode)))
        {
            var customer = await EnsurePaystackCustomerAsync(school, cancellationToken);
            school.PaystackCustomerId = customer.CustomerId;
            school.PaystackCustomerCode = customer.CustomerCode;
            await _db.SaveChangesAsync(cancellationToken);
        }

        // The description formats the start date without a year and the end date with one, using
        // month names from the current culture.
        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) ? school.PaystackCustomerCode : school.Id.ToString(),
            school.Email ?? string.Empty,
            school.Phone,
            school.Name,
            amount,
            $"Platform commission on Hubtel-collected payments, {periodStart:d MMM} - {periodEnd:d MMM yyyy}",
            dueAt,
            cancellationToken);

        var invoice = new Invoice
        {
            SchoolId = school.Id,
            Type = InvoiceType.HubtelCommission,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString()
        };
        // Sends the push after saving, as the subscription invoice does.
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        await PushInvoiceIssuedAsync(invoice, cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Bills a school an arbitrary amount, and the caller's description is passed to the provider
    /// as written. The customer step, the URL fallback and the push after the save all match the
    /// commission invoice.
    /// </summary>
    public async Task<Invoice> CreateManualInvoiceAsync(
        School school,
        string provider,
        decimal amountMajor,
        string description,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default)
    {
        var amount = provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(amountMajor * 100m, MidpointRounding.AwayFromZero)
            : (long)Math.Round(amountMajor, MidpointRounding.AwayFromZero);

        if (provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) &&
            (string.IsNullOrWhiteSpace(school.PaystackCustomerId) || string.IsNullOrWhiteSpace(school.PaystackCustomerCode)))
        {
            var customer = await EnsurePaystackCustomerAsync(school, cancellationToken);
            school.PaystackCustomerId = customer.CustomerId;
            school.PaystackCustomerCode = customer.CustomerCode;
            await _db.SaveChangesAsync(cancellationToken);
        }

        var info = await ResolveProvider(provider).CreateInvoiceAsync(
            provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) ? school.PaystackCustomerCode : school.Id.ToString(),
            school.Email ?? string.Empty,
            school.Phone,
            school.Name,
            amount,
            description,
            dueAt,
            cancellationToken);

        var invoice = new Invoice
        {
            SchoolId = school.Id,
            Type = InvoiceType.Manual,
            Amount = amount,
            Reference = info.Reference,
            PaymentUrl = string.IsNullOrWhiteSpace(info.PaymentUrl)
                && provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(info.RequestCode)
                ? BuildPaystackShopUrl(info.RequestCode)
                : info.PaymentUrl,
            RequestCode = info.RequestCode,
            DueAt = dueAt,
            Provider = provider,
            ProviderPayload = info.ProviderPayload?.ToJsonString()
        };
        _db.Invoices.Add(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        await PushInvoiceIssuedAsync(invoice, cancellationToken);
        return invoice;
    }

    /// <summary>
    /// Builds a Paystack payment link from a request code. It uses the configured
    /// InvoicePaymentLinkUrl when PaystackSettings is registered and set, and the built-in base
    /// otherwise. A trailing slash is trimmed from the base, so a base ending in "/" joined with
    /// code ABC gives base/ABC with a single separator.
    /// </summary>
    private string BuildPaystackShopUrl(string requestCode)
    {
        var settings = (PaystackSettings?)_services.GetService(typeof(PaystackSettings));
        return $"{(settings?.InvoicePaymentLinkUrl ?? "https://paystack.shop/pay").TrimEnd('/')}/{requestCode}";
    }

    /// <summary>
    /// Matches provider names without regard to case, so "paystack" and "PAYSTACK" both select the
    /// Paystack implementation. GetRequiredService throws if the chosen implementation is not
    /// registered in the container.
    /// </summary>
    private IInvoiceProvider ResolveProvider(string provider)
    {
        if (provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase))
        {
            return _services.GetRequiredService<PaystackInvoiceProvider>();
        }
        if (provider.Equals("Hubtel", StringComparison.OrdinalIgnoreCase))
        {
            return _services.GetRequiredService<HubtelInvoiceProvider>();
        }
        throw new NotSupportedException($"Unknown invoice provider: {provider}");
    }

    /// <summary>
    /// Registers the school as a customer by posting its email, name (as first_name) and phone to
    /// "/customer" on the client named "Paystack". It throws on a non-success status, and throws
    /// InvalidOperationException if the response lacks data.id or data.customer_code. It saves
    /// nothing itself; callers copy both values onto the school and save.
    /// </summary>
    private async Task<(string CustomerId, string CustomerCode)> EnsurePaystackCustomerAsync(School school, CancellationToken ct)
    {
        var http = _http.CreateClient("Paystack");
        using var response = await http.PostAsJsonAsync("/customer", new { email = school.Email, first_name = school.Name, phone = school.Phone }, ct);
        response.EnsureSuccessStatusCode();
        // The body is read as a loose JsonNode, so a missing "data" object leads to the missing-id
        // exception below rather than a deserialization error.
        var node = await response.Content.ReadFromJsonAsync<JsonNode>(ct);
        var data = node?["data"];
        var id = data?["id"]?.ToString() ?? throw new InvalidOperationException("Missing Paystack customer id");
        var code = data?["customer_code"]?.ToString() ?? throw new InvalidOperationException("Missing Paystack customer_code");
        return (id, code);
    }
}
