/*
 * Manages an organisation's invoices from draft to payment or voiding, and serves them to clients
 * through signed links. Create and update first check the request (Build, after ResolveTaxesAsync
 * has fixed the taxes), then write the totals and rows onto the invoice (Apply). Sending, manual
 * payments and reminders all move one invoice through Draft, Sent, PartiallyPaid, Paid or Void.
 * Once an invoice has been sent, Settle alone turns amounts paid into a status. Every
 * client-facing path (web view, PDF, email, text) builds its link with BuildInvoiceUrl, and
 * ResolveToken reads it back, both using the lazily derived Key. The class also computes list
 * summaries for one organisation and for the whole platform, and stores saved tax rates.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

/// <summary>
/// The service holds no state between calls except the derived signing key. Every method opens its
/// own queries on the shared database context.
/// </summary>
public class AssessInvoiceService : IAssessInvoiceService
{
    // An invoice longer than this is what a spreadsheet is for.
    public const int MaxLines = 50;
    // 10,000 of anything is already far beyond a real invoice, and it keeps
    // quantity * price well short of overflowing.
    public const int MaxQuantityHundredths = 1_000_000;
    /// <summary>
    /// The most saved tax rates one organisation may keep. SaveTaxRateAsync checks this only when
    /// it adds a rate, not when it edits one.
    /// </summary>
    public const int MaxTaxRates = 10;

    /// <summary>
    /// A loose shape check only. The address needs exactly one @, no whitespace, and a dot
    /// somewhere after the @. Build applies it to the trimmed address, so an empty or missing
    /// address fails too.
    /// </summary>
    private static readonly Regex EmailPattern = new("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Every query and change in this class goes through this one context. Methods that stage
    /// several changes commit them with a single SaveChangesAsync.
    /// </summary>
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Optional. When no sender is registered, EmailInvoiceAsync returns without doing anything,
    /// and sending or reminding still updates the invoice.
    /// </summary>
    private readonly IEmailSender? _email;
    /// <summary>
    /// Optional. When it is null, TextReminderAsync skips every text message.
    /// </summary>
    private readonly IAssessSmsCreditsService? _sms;
    /// <summary>
    /// Read once at construction with any trailing slash removed, so BuildInvoiceUrl can append
    /// "/invoice/" without producing a double slash.
    /// </summary>
    private readonly string _baseUrl;
    // Opaque links are keyed off our own JWT signing key, so no new configuration
    // is needed for a fresh install.
    private readonly string _secret;
    /// <summary>
    /// Filled on first use by Key, not in the constructor. A missing or short secret therefore
    /// fails only when a link is made or read, not when the service is created.
    /// </summary>
    private byte[]? _key;

    /// <summary>
    /// The email sender and the SMS credits service have defaults, so the service can be built
    /// without them. Later code checks each one for null before using it.
    /// </summary>
    public AssessInvoiceService(IApplicationDbContext db, Microsoft.Extensions.Configuration.IConfiguration config, IEmailSender? email = null, IAssessSmsCreditsService? sms = null)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/');
        var secret = config["Assess:TicketSecret"];
        // A non-empty Assess:TicketSecret wins. Otherwise the signing key is used as it stands,
        // and it may itself be null or blank until Key checks it.
        _secret = !string.IsNullOrEmpty(secret) ? secret : config["JwtSettings:SigningKey"]!;
    }

    /// <summary>
    /// The check runs once and caches the derived bytes. A blank secret, that one literal value, or
    /// any secret under 16 characters throws InvalidOperationException on every link built or
    /// resolved.
    /// </summary>
    private byte[] Key => _key ??= string.IsNullOrWhiteSpace(_secret) || _secret == "###" || _secret.Length < 16
        ? throw new InvalidOperationException("Set Assess:TicketSecret (or JwtSettings:SigningKey) to a secret of at least 16 characters to sign invoice links.")
        : AssessInvoiceToken.DeriveKey(_secret);

    /// <summary>
    /// The link is the base URL, then "/invoice/", then a token that carries the invoice id and is
    /// signed with Key. ResolveToken is the inverse.
    /// </summary>
    public string BuildInvoiceUrl(Guid invoiceId)
        => _baseUrl + "/invoice/" + AssessInvoiceToken.Make(invoiceId, Key);

    /// <summary>
    /// Returns null for a token that AssessInvoiceToken.Read rejects. FindByTokenAsync treats null
    /// as "not valid".
    /// </summary>
    public Guid? ResolveToken(string token) => AssessInvoiceToken.Read(token, Key);

    /// <summary>
    /// The client-facing view of an invoice, reached only through a signed link. An invalid token,
    /// an unknown id and a draft all give the same 404 message, so the response does not show which
    /// of them it was.
    /// </summary>
    public async Task<SitOutcome<PublicInvoiceDto>> ByTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        var hit = await FindByTokenAsync(token, cancellationToken);
        if (hit is null)
        {
            return SitOutcome<PublicInvoiceDto>.Fail(404, "This invoice link is not valid.");
        }

        var (invoice, org, ent) = hit.Value;
        // The part-payment range comes from total minus paid, floored at zero, and is not zeroed
        // for a void invoice. AllowPartial only offers it when the invoice itself permits part
        // payments.
        var (canSplit, minimum, maximum) = PartialRange(Math.Max(0, invoice.TotalMinor - invoice.PaidMinor), AssessCurrency.ForCode(invoice.Currency));

        // Online payment needs a plan that allows it and an organisation that has
        // accepted the payment terms.
        var canPayOnline = ent.Payments && org.PaymentTermsAcceptedAt is not null;
        // A void invoice shows a zero balance. Anything else shows total minus paid, never below
        // zero. The fee and pay total below are worked out from this figure.
        var balance = invoice.Status == AssessInvoiceStatus.Void ? 0 : Math.Max(0, invoice.TotalMinor - invoice.PaidMinor);
        // The fee shown is the one the payment of the whole balance would carry.
        var (payTotal, fee, _) = AssessMoney.Split(balance, false);

        // The logo and brand colour are only exposed when the plan's entitlements allow them.
        // Lines and taxes follow their saved SortOrder.
        var dto = new PublicInvoiceDto
        {
            OrganisationName = org.Name,
            LogoUrl = ent.Logo ? org.LogoUrl : null,
            BrandColor = ent.CustomColour ? org.BrandColor : null,
            OrganisationSlug = org.Slug,
            ContactEmail = org.ContactEmail,
            ContactPhone = org.ContactPhone,
            Reference = Reference(invoice.Number),
            Status = invoice.Status.ToString(),
            Overdue = IsOverdue(invoice.Status, invoice.DueDate, Today()),
            Name = invoice.Name,
            Email = invoice.Email,
            Address = invoice.Address,
            IssueDate = invoice.IssueDate,
            DueDate = invoice.DueDate,
            Lines = invoice.Lines.OrderBy(l => l.SortOrder).Select(l => new InvoiceLineDto
            {
                Description = l.Description,
                QuantityHundredths = l.QuantityHundredths,
                UnitPriceMinor = l.UnitPriceMinor,
                LineTotalMinor = l.LineTotalMinor,
            }).ToList(),
            SubtotalMinor = invoice.SubtotalMinor,
            DiscountMinor = invoice.DiscountMinor,
            TaxMinor = invoice.TaxMinor,
            TotalMinor = invoice.TotalMinor,
            PaidMinor = invoice.PaidMinor,
            BalanceMinor = balance,
            Currency = invoice.Currency,
            Note = invoice.Note,
            Terms = invoice.Terms,
            Taxes = TaxDtos(invoice),
            CanPay = canPayOnline
                && invoice.Status is not AssessInvoiceStatus.Paid and not AssessInvoiceStatus.Void
                && invoice.TotalMinor - invoice.PaidMinor > 0,
            FeeMinor = fee,
            PayTotalMinor = payTotal,
            AllowPartial = invoice.AllowPartialPayments && canSplit,
            MinPartialMinor = minimum,
            MaxPartialMinor = maximum,
        };
        // CanPay needs online payment to be enabled, a status other than Paid or Void, and a
        // positive balance. Drafts never reach this point, because FindByTokenAsync filters them
        // out.
        return SitOutcome<PublicInvoiceDto>.Success(dto);
    }

    /// <summary>
    /// The same token rules as ByTokenAsync apply, so a client can download a PDF only of an
    /// invoice that has been sent.
    /// </summary>
    public async Task<SitOutcome<(byte[] Bytes, string FileName)>> PdfByTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        var hit = await FindByTokenAsync(token, cancellationToken);
        if (hit is null)
        {
            return SitOutcome<(byte[], string)>.Fail(404, "This invoice link is not valid.");
        }
        var (invoice, org, ent) = hit.Value;
        return SitOutcome<(byte[], string)>.Success(MakePdf(invoice, org, ent));
    }

    /// <summary>
    /// The staff-side PDF is scoped to the caller's organisation. The organisation is only queried
    /// once the invoice has been found, and either one missing gives the same failure.
    /// </summary>
    public async Task<Result<(byte[] Bytes, string FileName)>> PdfAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: true, cancellationToken);
        var org = invoice is null
            ? null
            : await _db.AssessOrganizations.AsNoTracking().Include(o => o.AssessPlan).FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (invoice is null || org is null)
        {
            return Result<(byte[], string)>.Failure("We could not find that invoice.");
        }
        var ent = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        return Result<(byte[], string)>.Success(MakePdf(invoice, org, ent));
    }

    /// <summary>
    /// Shared by the two token endpoints. It resolves the signature, loads the invoice with its
    /// lines, taxes, organisation and plan, and hides drafts. A null result means "treat as not
    /// found".
    /// </summary>
    private async Task<(AssessInvoice Invoice, AssessOrganization Org, AssessEntitlements Ent)?> FindByTokenAsync(string token, CancellationToken cancellationToken)
    {
        var id = ResolveToken(token);
        if (id is null)
        {
            return null;
        }
        // No organisation filter: the signed link is the capability, and its carrier
        // is the person the invoice was sent to.
        var invoice = await _db.AssessInvoices.AsNoTracking()
            .Include(i => i.Lines).Include(i => i.Taxes).Include(i => i.Organization).ThenInclude(o => o.AssessPlan)
            .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        // A draft is refused even when the signed id is correct, so a link built before sending
        // shows nothing until the invoice is sent.
        if (invoice is null || invoice.Status == AssessInvoiceStatus.Draft)
        {
            return null;
        }
        var ent = await AssessEntitlements.ForOrgAsync(_db, invoice.Organization, cancellationToken);
        return (invoice, invoice.Organization, ent);
    }

    /// <summary>
    /// Turns an invoice into the PDF model and returns the rendered bytes together with a file name
    /// such as INV-0042.pdf. Every amount is formatted in the invoice's own currency, not the
    /// organisation's current one.
    /// </summary>
    private (byte[] Bytes, string FileName) MakePdf(AssessInvoice i, AssessOrganization org, AssessEntitlements ent)
    {
        string Money(long minor) => AssessCurrency.Format(minor, i.Currency);
        var balance = Math.Max(0, i.TotalMinor - i.PaidMinor);
        // Only Sent and PartiallyPaid count as open. Only open invoices show a balance and a pay
        // link.
        var open = i.Status is AssessInvoiceStatus.Sent or AssessInvoiceStatus.PartiallyPaid;

        var model = new AssessInvoiceModel
        {
            OrganisationName = org.Name,
            PrimaryColor = ent.CustomColour ? org.BrandColor : null,
            ContactLine = string.Join("  |  ", new[] { org.ContactPhone, org.ContactEmail }.Where(x => !string.IsNullOrWhiteSpace(x))),
            Reference = Reference(i.Number),
            StatusLabel = i.Status switch
            {
                AssessInvoiceStatus.Draft => "Draft",
                AssessInvoiceStatus.Sent => "Sent",
                AssessInvoiceStatus.PartiallyPaid => "Part paid",
                AssessInvoiceStatus.Paid => "Paid",
                _ => "Void",
            },
            BillToName = i.Name,
            BillToEmail = i.Email,
            BillToPhone = i.Phone,
            BillToAddress = i.Address,
            IssueDate = i.IssueDate.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
            DueDate = i.DueDate.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
            Lines = i.Lines.OrderBy(l => l.SortOrder).Select(l => new AssessInvoiceLineModel
            {
                Description = l.Description,
                Quantity = (l.QuantityHundredths / 100m).ToString("0.##", CultureInfo.InvariantCulture),
                UnitPrice = Money(l.UnitPriceMinor),
                LineTotal = Money(l.LineTotalMinor),
            }).ToList(),
            Subtotal = Money(i.SubtotalMinor),
            Discount = i.DiscountMinor > 0 ? Money(i.DiscountMinor) : null,
            Taxes = i.Taxes.OrderBy(t => t.SortOrder).Select(t => new AssessInvoiceTaxModel
            {
                Label = $"{t.Name} ({RateText(t.RateBasisPoints)})",
                Amount = Money(t.AmountMinor),
            }).ToList(),
            Total = Money(i.TotalMinor),
            Paid = i.PaidMinor > 0 ? Money(i.PaidMinor) : null,
            Balance = open ? Money(balance) : null,
            Note = i.Note,
            Terms = i.Terms,
            PayUrl = open && ent.Payments && org.PaymentTermsAcceptedAt is not null
                ? BuildInvoiceUrl(i.Id)
                : null,
        };
        return (AssessInvoicePdfBuilder.Build(model), Reference(i.Number) + ".pdf");
    }

    /// <summary>
    /// The organisation's invoice list plus a dashboard summary. The status and search filters
    /// narrow the rows, but the summary figures are always taken from the unfiltered base query.
    /// </summary>
    public async Task<InvoiceListDto> ListAsync(
        Guid organizationId,
        string? status,
        string? query,
        int take,
        CancellationToken cancellationToken = default)
    {
        var today = Today();
        var monthStart = MonthStart();
        // Open means Sent or PartiallyPaid. Both the overdue filter and the summary use this set.
        var open = new[] { AssessInvoiceStatus.Sent, AssessInvoiceStatus.PartiallyPaid };

        var baseQuery = _db.AssessInvoices.AsNoTracking().Where(i => i.OrganizationId == organizationId);

        var q = baseQuery;
        // "overdue" is a derived filter: an open invoice whose due date is before today (UTC). Any
        // other value is parsed as a status name, ignoring case. A value that is not a status adds
        // no filter at all.
        if (status is "overdue")
        {
            q = q.Where(i => open.Contains(i.Status) && i.DueDate < today);
        }
        else if (status is not null && System.Enum.TryParse<AssessInvoiceStatus>(status, true, out var s))
        {
            q = q.Where(i => i.Status == s);
        }
        if (!string.IsNullOrWhiteSpace(query))
        {
            // The search term is matched case-insensitively as a substring of the client's name or
            // email.
            var text = query.Trim().ToLower();
            // The number match strips a leading '#' and then any leading run of the characters I,
            // N, V, O and '-', in any order. So "#INV-0012" and "inv12" both become 12. A result
            // that is not a positive integer gives no number match.
            var asNumber = query.Trim().TrimStart('#').TrimStart('I', 'i', 'N', 'n', 'V', 'v', 'O', 'o', '-') is var digits
                               && int.TryParse(digits, out var n) && n > 0
                           ? n
                           : (int?)null;
            q = q.Where(i => i.Name.ToLower().Contains(text)
                             || i.Email.ToLower().Contains(text)
                             || (asNumber != null && i.Number == asNumber));
        }

        // At most 'take' rows, newest first. Only the columns the row DTO needs are selected.
        var rows = await q.OrderByDescending(i => i.CreatedAt).Take(take)
            .Select(i => new { i.Id, i.Number, i.Status, i.Name, i.Email, i.IssueDate, i.DueDate, i.Currency, i.TotalMinor, i.PaidMinor })
            .ToListAsync(cancellationToken);

        // The summary covers every open invoice, not only the ones listed.
        var openRows = await baseQuery.Where(i => open.Contains(i.Status))
            .Select(i => new { i.TotalMinor, i.PaidMinor, i.DueDate })
            .ToListAsync(cancellationToken);
        // This sums the full PaidMinor of invoices whose PaidAt falls in this UTC calendar month.
        // Settle sets PaidAt only when an invoice is fully paid, so part payments on still-open
        // invoices are not counted.
        var paidThisMonth = await baseQuery.Where(i => i.PaidAt >= monthStart)
            .SumAsync(i => (long?)i.PaidMinor, cancellationToken) ?? 0;

        var org = await _db.AssessOrganizations.AsNoTracking().Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        // A missing organisation leaves the entitlements null. The list then reports invoices as
        // disabled, with no monthly cap and no payments.
        var ent = org is null ? null : await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        // The summary currency comes from the organisation's country, falling back to "GH" when
        // the organisation is missing. Each row keeps its own currency.
        var currency = AssessCurrency.CodeFor(org?.Country ?? "GH");
        var drafts = await baseQuery.CountAsync(i => i.Status == AssessInvoiceStatus.Draft, cancellationToken);
        var createdThisMonth = await baseQuery.CountAsync(i => i.CreatedAt >= monthStart, cancellationToken);

        return new InvoiceListDto
        {
            Enabled = ent?.Invoices ?? false,
            MaxPerMonth = ent?.MaxInvoicesPerMonth,
            Currency = currency,
            CanTakePayments = ent is not null && ent.Payments && org!.PaymentTermsAcceptedAt is not null,
            Items = rows.Select(i => new InvoiceRowDto
            {
                Id = i.Id,
                Number = i.Number,
                Reference = Reference(i.Number),
                Status = i.Status.ToString(),
                Overdue = IsOverdue(i.Status, i.DueDate, today),
                Name = i.Name,
                Email = i.Email,
                IssueDate = i.IssueDate,
                DueDate = i.DueDate,
                Currency = i.Currency,
                TotalMinor = i.TotalMinor,
                PaidMinor = i.PaidMinor,
                BalanceMinor = Math.Max(0, i.TotalMinor - i.PaidMinor),
            }).ToList(),
            Summary = new InvoiceSummaryDto
            {
                DraftCount = drafts,
                CreatedThisMonth = createdThisMonth,
                Currency = currency,
                OutstandingMinor = openRows.Sum(r => Math.Max(0, r.TotalMinor - r.PaidMinor)),
                OverdueCount = openRows.Count(r => r.DueDate < today),
                OverdueMinor = openRows.Where(r => r.DueDate < today).Sum(r => Math.Max(0, r.TotalMinor - r.PaidMinor)),
                PaidThisMonthMinor = paidThisMonth,
            },
        };
    }

    /// <summary>
    /// Loaded without tracking and scoped to the organisation, so another organisation's invoice id
    /// gives the same failure as one that does not exist.
    /// </summary>
    public async Task<Result<InvoiceDto>> GetAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: true, cancellationToken);
        return invoice is null ? Result<InvoiceDto>.Failure("We could not find that invoice.") : Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// The checks run in order: organisation, plan includes invoices, taxes, request content,
    /// booking ownership, monthly cap. Only then is a number allocated. Any failure returns before
    /// anything is written.
    /// </summary>
    public async Task<Result<InvoiceDto>> CreateAsync(Guid organizationId, SaveInvoiceRequest request, string by, Guid? userId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.AsNoTracking().Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null)
        {
            return Result<InvoiceDto>.Failure("We could not find your organisation.");
        }
        var ent = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        if (!ent.Invoices)
        {
            return Result<InvoiceDto>.Failure(ent.Say("Your plan does not include invoices.", "Invoices are"));
        }

        // The currency is fixed from the organisation's country when the invoice is created. Later
        // edits reuse the currency stored on the invoice.
        var currency = AssessCurrency.ForCountry(org.Country);

        var taxes = await ResolveTaxesAsync(organizationId, request.TaxRateIds, null, cancellationToken);
        if (taxes.Error is not null)
        {
            return Result<InvoiceDto>.Failure(taxes.Error);
        }
        var built = Build(request, currency, taxes.Picks);
        if (built.Error is not null)
        {
            return Result<InvoiceDto>.Failure(built.Error);
        }

        // A booking id is only accepted when that booking belongs to this organisation.
        if (request.BookingId is { } bookingId
            && !await _db.AssessBookings.AsNoTracking().AnyAsync(b => b.Id == bookingId && b.OrganizationId == organizationId, cancellationToken))
        {
            return Result<InvoiceDto>.Failure("We could not find that booking.");
        }

        // The cap counts every invoice created since the first of the current UTC month, drafts
        // included. With a cap of 10, the 11th create in a month is refused.
        if (ent.MaxInvoicesPerMonth is { } cap && await _db.AssessInvoices.CountAsync(i => i.OrganizationId == organizationId && i.CreatedAt >= MonthStart(), cancellationToken) >= cap)
        {
            return Result<InvoiceDto>.Failure($"Your plan allows {cap} invoices a month.");
        }

        // The number is retried if two writers race for the same one.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            // The counter row and the highest existing number are both read, and the next number
            // is one above the larger. For example, counter 12 and highest invoice 15 give 16.
            var counter = await _db.AssessInvoiceNumberCounters.FirstOrDefaultAsync(c => c.OrganizationId == organizationId, cancellationToken);
            var highest = await _db.AssessInvoices.Where(i => i.OrganizationId == organizationId).MaxAsync(i => (int?)i.Number, cancellationToken) ?? 0;
            var number = Math.Max(counter?.LastNumber ?? 0, highest) + 1;
            if (counter is null)
            {
                // The counter row is created on the organisation's first invoice and updated in
                // place after that. It is saved in the same SaveChangesAsync as the invoice.
                _db.AssessInvoiceNumberCounters.Add(new AssessInvoiceNumberCounter { OrganizationId = organizationId, LastNumber = number });
            }
            else
            {
                counter.LastNumber = number;
            }

            // Every new invoice starts as a Draft. It gets no link and cannot be paid until
            // SendAsync runs.
            var invoice = new AssessInvoice
            {
                OrganizationId = organizationId,
                Number = number,
                Status = AssessInvoiceStatus.Draft,
                Currency = currency.Code,
                BookingId = request.BookingId,
                CreatedByName = Clip(by, 200)!,
            };
            // Apply may only run after Build has succeeded. It relies on Build having rejected a
            // missing name or email.
            Apply(invoice, request, built);
            _db.AssessInvoices.Add(invoice);
            // The audit entry is staged on the same context, so it is saved only if the invoice is
            // saved.
            AssessAudit.Record(_db, "invoice.created", $"{by} made invoice {Reference(number)} for {invoice.Name}.", organizationId, null, by, "Info", null, null, new { number, totalMinor = invoice.TotalMinor }, userId, "invoice", invoice.Id);

            try
            {
                await _db.SaveChangesAsync(cancellationToken);
                return Result<InvoiceDto>.Success(ToDto(invoice));
            }
            catch (DbUpdateException) when (attempt < 4)
            {
                // Clearing the tracker discards the counter, invoice, lines, taxes and audit entry
                // staged in the failed attempt, so the next attempt starts from a fresh read. On
                // the fifth attempt the filter is false and the DbUpdateException propagates to
                // the caller.
                _db.ChangeTracker.Clear();
            }
        }
        return Result<InvoiceDto>.Failure("We could not number that invoice. Please try again.");
    }

    /// <summary>
    /// The invoice is loaded with tracking so that its status and totals can be changed in place.
    /// EditBlockAsync decides whether editing is allowed at all.
    /// </summary>
    public async Task<Result<InvoiceDto>> UpdateAsync(Guid organizationId, Guid id, SaveInvoiceRequest request, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: false, cancellationToken);
        if (invoice is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that invoice.");
        }
        var blocked = await EditBlockAsync(invoice, cancellationToken);
        if (blocked is not null)
        {
            return Result<InvoiceDto>.Failure(blocked);
        }

        // The existing invoice is passed in, so taxes it already carries keep their stored name
        // and rate, even if the saved tax has since been edited or switched off.
        var taxes = await ResolveTaxesAsync(organizationId, request.TaxRateIds, invoice, cancellationToken);
        if (taxes.Error is not null)
        {
            return Result<InvoiceDto>.Failure(taxes.Error);
        }
        // Totals are recalculated against the currency stored on the invoice, not the
        // organisation's current country.
        var built = Build(request, AssessCurrency.ForCode(invoice.Currency), taxes.Picks);
        if (built.Error is not null)
        {
            return Result<InvoiceDto>.Failure(built.Error);
        }

        // Lines and taxes are replaced wholesale rather than matched one by one. Apply then adds
        // the new set, and a single save commits both the removal and the additions.
        _db.AssessInvoiceLines.RemoveRange(invoice.Lines.ToList());
        _db.AssessInvoiceTaxes.RemoveRange(invoice.Taxes.ToList());
        Apply(invoice, request, built);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// Only drafts can be removed. A sent invoice has to go through VoidAsync, which keeps the
    /// record.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var invoice = await _db.AssessInvoices.FirstOrDefaultAsync(i => i.Id == id && i.OrganizationId == organizationId, cancellationToken);
        if (invoice is null)
        {
            return Result.Failure("We could not find that invoice.");
        }
        if (invoice.Status != AssessInvoiceStatus.Draft)
        {
            return Result.Failure("Only a draft can be deleted. Void an invoice that has been sent.");
        }
        _db.AssessInvoices.Remove(invoice);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Covers both the first send and a re-send. A re-send leaves the status alone and only emails
    /// the client again. Void and Paid invoices are refused, as is a zero total or an invoice with
    /// no lines.
    /// </summary>
    public async Task<Result<InvoiceDto>> SendAsync(Guid organizationId, Guid id, string by, Guid? userId, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: false, cancellationToken);
        if (invoice is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that invoice.");
        }
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return Result<InvoiceDto>.Failure("This invoice has been voided.");
        }
        if (invoice.Status == AssessInvoiceStatus.Paid)
        {
            return Result<InvoiceDto>.Failure("This invoice is already paid.");
        }
        if (invoice.TotalMinor <= 0 || invoice.Lines.Count == 0)
        {
            return Result<InvoiceDto>.Failure("Add at least one line with a price before sending.");
        }

        var org = await _db.AssessOrganizations.AsNoTracking().Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null)
        {
            return Result<InvoiceDto>.Failure("We could not find your organisation.");
        }
        var ent = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        var first = invoice.Status == AssessInvoiceStatus.Draft;
        // The plan is checked only on the first send. An invoice that is already out can still be
        // re-sent after a plan change.
        if (first && !ent.Invoices)
        {
            return Result<InvoiceDto>.Failure(ent.Say("Your plan does not include invoices.", "Invoices are"));
        }
        // SentAt records the first send and is never moved by a re-send. DueReminderStep uses it
        // to skip reminders whose day had already passed when the invoice went out.
        invoice.SentAt ??= DateTimeOffset.UtcNow;
        if (first)
        {
            invoice.Status = AssessInvoiceStatus.Sent;
        }
        AssessAudit.Record(_db, "invoice.sent", $"{by} {(first ? "sent" : "re-sent")} invoice {Reference(invoice.Number)} to {invoice.Email}.", organizationId, null, by, "Info", null, null, null, userId, "invoice", invoice.Id);
        // The status is saved before the email is attempted. EmailInvoiceAsync swallows any send
        // failure, so a mail error never undoes the send.
        await _db.SaveChangesAsync(cancellationToken);
        await EmailInvoiceAsync(invoice, org, ent.Payments, first ? "You have a new invoice" : "Your invoice", cancellationToken);
        return Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// Only an invoice with nothing paid and no recorded manual payments can be voided.
    /// </summary>
    public async Task<Result<InvoiceDto>> VoidAsync(Guid organizationId, Guid id, string? reason, string by, Guid? userId, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: false, cancellationToken);
        if (invoice is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that invoice.");
        }
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return Result<InvoiceDto>.Failure("This invoice is already void.");
        }
        if (invoice.Status == AssessInvoiceStatus.Paid || invoice.PaidMinor > 0 || invoice.ManualPayments.Count > 0)
        {
            return Result<InvoiceDto>.Failure("An invoice that has been paid, even in part, cannot be voided. Refund the payment instead.");
        }

        // Pending online payments are marked Expired in the same save, so none of them can later
        // complete against a void invoice.
        var pending = await _db.AssessPayments.Where(p => p.InvoiceId == invoice.Id && p.Status == AssessPaymentStatus.Pending).ToListAsync(cancellationToken);
        foreach (var p in pending)
        {
            p.Status = AssessPaymentStatus.Expired;
        }

        invoice.Status = AssessInvoiceStatus.Void;
        invoice.VoidedAt = DateTimeOffset.UtcNow;
        // The reason is optional. It is trimmed and cut to 300 characters, and null stays null.
        invoice.VoidReason = Clip(reason?.Trim(), 300);
        AssessAudit.Record(_db, "invoice.voided", $"{by} voided invoice {Reference(invoice.Number)}.", organizationId, null, by, "Info", null, null, null, userId, "invoice", invoice.Id);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// Records money received outside the online flow. The amount is added to PaidMinor, and Settle
    /// then derives the new status. Drafts, void invoices and fully paid invoices are refused.
    /// </summary>
    public async Task<Result<InvoiceDto>> RecordPaymentAsync(Guid organizationId, Guid id, RecordInvoicePaymentRequest request, string by, Guid? userId, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: false, cancellationToken);
        if (invoice is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that invoice.");
        }
        if (invoice.Status == AssessInvoiceStatus.Draft)
        {
            return Result<InvoiceDto>.Failure("Send the invoice before recording a payment on it.");
        }
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return Result<InvoiceDto>.Failure("A voided invoice cannot take a payment.");
        }
        if (invoice.Status == AssessInvoiceStatus.Paid)
        {
            return Result<InvoiceDto>.Failure("This invoice is already paid.");
        }
        // Enum.TryParse also accepts numeric strings such as "7". IsDefined then rejects any
        // number that is not a named method.
        if (!System.Enum.TryParse<AssessInvoiceManualMethod>(request.Method, true, out var method) || !System.Enum.IsDefined(method))
        {
            return Result<InvoiceDto>.Failure("Choose how the money was received.");
        }

        // The amount must be at least 1 and no more than total minus paid. For example, a total of
        // 1000 with 300 paid accepts anything from 1 to 700.
        var balance = invoice.TotalMinor - invoice.PaidMinor;
        if (request.AmountMinor <= 0)
        {
            return Result<InvoiceDto>.Failure("Enter the amount received.");
        }
        if (request.AmountMinor > balance)
        {
            return Result<InvoiceDto>.Failure("That is more than the " + AssessCurrency.Format(balance, invoice.Currency) + " still owed.");
        }
        if ((request.Reference?.Trim().Length ?? 0) > 100)
        {
            return Result<InvoiceDto>.Failure("The reference is too long.");
        }

        var now = DateTimeOffset.UtcNow;
        // A missing receipt date, or one in the future, is replaced by the current time.
        var received = request.ReceivedAt is { } at && at <= now ? at : now;

        // Whatever was outstanding is no longer payable, so it is closed off
        // rather than left to complete and dispute what was just recorded.
        var pending = await _db.AssessPayments.Where(p => p.InvoiceId == invoice.Id && p.Status == AssessPaymentStatus.Pending).ToListAsync(cancellationToken);
        foreach (var p in pending)
        {
            p.Status = AssessPaymentStatus.Expired;
        }

        _db.AssessInvoicePayments.Add(new AssessInvoicePayment
        {
            InvoiceId = invoice.Id,
            AmountMinor = request.AmountMinor,
            Method = method,
            ReceivedAt = received,
            Reference = string.IsNullOrWhiteSpace(request.Reference) ? null : request.Reference.Trim(),
            RecordedByName = Clip(by, 200) ?? string.Empty,
        });
        invoice.PaidMinor += request.AmountMinor;
        // Settle runs after PaidMinor has been incremented. Reaching the total therefore sets Paid
        // and stamps PaidAt with now.
        Settle(invoice, now);

        AssessAudit.Record(_db, "invoice.payment-recorded", $"{by} recorded {AssessCurrency.Format(request.AmountMinor, invoice.Currency)} ({method}) against invoice {Reference(invoice.Number)}.", organizationId, null, by, "Info", null, null, new { amountMinor = request.AmountMinor, method = method.ToString() }, userId, "invoice", invoice.Id);
        await _db.SaveChangesAsync(cancellationToken);

        // The invoice is reloaded without tracking after the save, so the returned DTO is built
        // from what was stored, including the new payment row.
        invoice = (await LoadAsync(organizationId, id, asNoTracking: true, cancellationToken))!;
        return Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// Works on Paid invoices too, but not on void ones. Only manual payment rows belonging to this
    /// invoice can be removed.
    /// </summary>
    public async Task<Result<InvoiceDto>> RemovePaymentAsync(Guid organizationId, Guid id, Guid paymentId, string by, Guid? userId, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadAsync(organizationId, id, asNoTracking: false, cancellationToken);
        if (invoice is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that invoice.");
        }
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return Result<InvoiceDto>.Failure("A voided invoice cannot be changed.");
        }
        var payment = invoice.ManualPayments.FirstOrDefault(p => p.Id == paymentId);
        if (payment is null)
        {
            return Result<InvoiceDto>.Failure("We could not find that payment.");
        }

        // PaidMinor is reduced but never goes below zero. For example, a total of 1000 paid as 600
        // and 400, with the 400 removed, leaves 600. Settle then moves the invoice back to
        // PartiallyPaid and clears PaidAt.
        invoice.PaidMinor = Math.Max(0, invoice.PaidMinor - payment.AmountMinor);
        _db.AssessInvoicePayments.Remove(payment);
        Settle(invoice, DateTimeOffset.UtcNow);
        AssessAudit.Record(_db, "invoice.payment-removed", $"{by} removed a recorded payment of {AssessCurrency.Format(payment.AmountMinor, invoice.Currency)} from invoice {Reference(invoice.Number)}.", organizationId, null, by, "Info", null, null, new { amountMinor = payment.AmountMinor, method = payment.Method.ToString() }, userId, "invoice", invoice.Id);
        await _db.SaveChangesAsync(cancellationToken);

        invoice = (await LoadAsync(organizationId, id, asNoTracking: true, cancellationToken))!;
        return Result<InvoiceDto>.Success(ToDto(invoice));
    }

    /// <summary>
    /// Derives the status from what the invoice is owed and what has been paid against it. The one
    /// place that status is set once something has been sent, so manual payments and handed-off ones
    /// can never disagree about whether an invoice is paid.
    /// </summary>
    private static void Settle(AssessInvoice invoice, DateTimeOffset now)
    {
        // Void is terminal, so no change in amounts can revive a voided invoice.
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return;
        }
        if (invoice.PaidMinor >= invoice.TotalMinor)
        {
            invoice.Status = AssessInvoiceStatus.Paid;
            // PaidAt keeps the moment the invoice was first fully paid, even if Settle runs again
            // while it stays paid.
            invoice.PaidAt ??= now;
        }
        else
        {
            invoice.Status = invoice.PaidMinor > 0 ? AssessInvoiceStatus.PartiallyPaid : AssessInvoiceStatus.Sent;
            // Falling below the total clears PaidAt. The monthly paid-this-month sum in ListAsync
            // then stops counting this invoice.
            invoice.PaidAt = null;
        }
        invoice.UpdatedAt = now;
    }

    // The offsets, in days relative to the due date: three days before it, on it,
    // three days after it, then weekly.
    public static readonly int[] ReminderOffsets = [-3, 0, 3, 10, 17];

    /// <summary>
    /// The index of the reminder an open invoice is now due, or null if none is.
    /// </summary>
    public static int? DueReminderStep(AssessInvoice invoice, DateOnly today)
    {
        // The invoice must have been sent, have reminders switched on, be Sent or PartiallyPaid,
        // and still owe something.
        if (invoice.SentAt is null || !invoice.RemindersEnabled)
        {
            return null;
        }
        if (invoice.Status != AssessInvoiceStatus.Sent && invoice.Status != AssessInvoiceStatus.PartiallyPaid)
        {
            return null;
        }
        if (invoice.TotalMinor - invoice.PaidMinor <= 0)
        {
            return null;
        }

        // SentAt is reduced to its UTC date, so it can be compared day by day with the reminder
        // dates.
        var sent = DateOnly.FromDateTime(invoice.SentAt.Value.UtcDateTime);
        int? due = null;
        // The loop starts at ReminderCount, so steps already sent are never looked at again. It
        // keeps the last step whose day has been reached. For example, with a due date of the
        // 10th, sent on the 8th, count 0 and today the 20th: step 0 (the 7th) is skipped, and
        // steps 1, 2 and 3 (the 10th, 13th and 20th) are reached, so 3 is returned. The missed
        // reminders are not sent one by one.
        for (var s = invoice.ReminderCount; s < ReminderOffsets.Length; s++)
        {
            var day = invoice.DueDate.AddDays(ReminderOffsets[s]);
            if (day <= sent)
            {
                // Sent on or after this day, so this reminder is not owed: the
                // client has only just heard from the organisation.
                continue;
            }
            // Steps are in date order, so the first day still in the future ends the search.
            if (today < day)
            {
                break;
            }
            due = s;
        }
        return due;
    }

    /// <summary>
    /// Sends the reminders that open invoices are due, by email and, where the
    /// invoice asks for it, by text. Each reminder in the sequence goes out once.
    /// </summary>
    public async Task<int> SendDueRemindersAsync(CancellationToken cancellationToken = default)
    {
        // The invoices are loaded with tracking, because ReminderCount is written back on each
        // one. The query narrows the candidates, and DueReminderStep makes the final decision for
        // each invoice.
        var today = Today();
        var invoices = await _db.AssessInvoices
            .Include(i => i.Organization).ThenInclude(o => o.AssessPlan)
            .Where(i => i.RemindersEnabled
                && i.SentAt != null
                && (i.Status == AssessInvoiceStatus.Sent || i.Status == AssessInvoiceStatus.PartiallyPaid))
            .ToListAsync(cancellationToken);

        // Entitlements are worked out once per organisation and cached for the rest of this run,
        // keyed by organisation id.
        var entitled = new Dictionary<Guid, bool>();
        var sent = 0;
        foreach (var invoice in invoices)
        {
            var step = DueReminderStep(invoice, today);
            if (step is null)
            {
                continue;
            }
            if (!entitled.TryGetValue(invoice.Organization.Id, out var canPay))
            {
                var ent = await AssessEntitlements.ForOrgAsync(_db, invoice.Organization, cancellationToken);
                canPay = ent.Payments && invoice.Organization.PaymentTermsAcceptedAt is not null;
                entitled[invoice.Organization.Id] = canPay;
            }

            // Marked before sending, so a reminder is never sent twice.
            invoice.ReminderCount = step.Value + 1;
            // Each invoice is saved on its own before its messages go out. A failure after this
            // point cannot make a later run repeat this step.
            await _db.SaveChangesAsync(cancellationToken);

            var offset = ReminderOffsets[step.Value];
            // The wording follows the sign of the offset: before the due date, on it, or after it.
            await EmailInvoiceAsync(invoice, invoice.Organization, canPay,
                offset < 0 ? "Your invoice is due soon" : offset == 0 ? "Your invoice is due today" : "Your invoice is overdue", cancellationToken);
            await TextReminderAsync(invoice, invoice.Organization, offset, cancellationToken);
            // The count includes every invoice whose step was due, even when the email or text was
            // skipped or failed.
            sent++;
        }
        return sent;
    }

    // The text is a nudge to look, on the same link as the email. Opt-in per
    // invoice, so a workspace enabling texting does not start texting every client.
    private async Task TextReminderAsync(AssessInvoice invoice, AssessOrganization org, int offset, CancellationToken cancellationToken)
    {
        // A text goes out only when the SMS service is registered, the invoice opted in, and there
        // is a phone number.
        if (_sms is null || !invoice.SmsRemindersEnabled || string.IsNullOrWhiteSpace(invoice.Phone))
        {
            return;
        }

        var when = offset < 0 ? "is due soon" : offset == 0 ? "is due today" : "is overdue";
        var owed = AssessCurrency.Format(Math.Max(0, invoice.TotalMinor - invoice.PaidMinor), invoice.Currency);
        // A name over 30 characters is cut to its first 29, trimmed, and given a trailing "~", so
        // the prefix stays within 30 characters.
        var name = org.Name.Length > 30 ? org.Name[..29].TrimEnd() + "~" : org.Name;
        var body = $"{name}: invoice {Reference(invoice.Number)} ({owed}) {when}. {BuildInvoiceUrl(invoice.Id)}";

        try
        {
            // Any exception from the SMS service is swallowed. A failed text does not stop the
            // run, and the step already counts as sent.
            await _sms.TrySendAsync(org.Id, invoice.Phone, body, "invoice-reminder", null, invoice.Id, cancellationToken);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Validates the request and works out every amount without touching the database. The first
    /// problem found is returned as Error, with all other fields empty or zero. Callers must check
    /// Error before calling Apply.
    /// </summary>
    private static Built Build(SaveInvoiceRequest r, AssessCurrency.Rules currency, IReadOnlyList<TaxPick> picks)
    {
        Built Fail(string error) => new(error, [], 0, 0, 0, [], 0);

        // The name is measured after trimming. A missing name trims to empty and fails here.
        if ((r.Name?.Trim() ?? string.Empty).Length is var nameLength && (nameLength > 200 || nameLength == 0))
        {
            return Fail("Enter the client's name.");
        }
        var email = r.Email?.Trim() ?? string.Empty;
        if (email.Length > 256 || !EmailPattern.IsMatch(email))
        {
            return Fail("Enter a valid email address for the client.");
        }
        if ((r.Phone?.Trim().Length ?? 0) > 30)
        {
            return Fail("That phone number is too long.");
        }
        if ((r.Address?.Trim().Length ?? 0) > 500)
        {
            return Fail("The address is too long.");
        }
        if ((r.Note?.Trim().Length ?? 0) > 2_000)
        {
            return Fail("The note is too long.");
        }
        if ((r.Terms?.Trim().Length ?? 0) > 2_000)
        {
            return Fail("The payment terms are too long.");
        }
        // A default (unset) date fails, and so does a due date earlier than the issue date. The
        // same day for both is allowed.
        if (r.IssueDate == default || r.DueDate == default)
        {
            return Fail("Choose the issue date and the due date.");
        }
        if (r.DueDate < r.IssueDate)
        {
            return Fail("The due date cannot be before the issue date.");
        }

        var lines = r.Lines ?? [];
        if (lines.Count == 0)
        {
            return Fail("Add at least one line.");
        }
        if (lines.Count > MaxLines)
        {
            return Fail($"An invoice can have at most {MaxLines} lines.");
        }
        var built = new List<(string Description, int Quantity, long Unit, long Total)>();
        foreach (var line in lines)
        {
            var description = line.Description?.Trim() ?? string.Empty;
            if (description.Length > 300 || description.Length == 0)
            {
                return Fail("Every line needs a description of up to 300 characters.");
            }
            // Quantity is in hundredths, so 1 means 0.01 and 1,000,000 means 10,000.
            if (line.QuantityHundredths is < 1 or > MaxQuantityHundredths)
            {
                return Fail("A quantity must be more than 0 and no more than 10,000.");
            }
            // A zero unit price is allowed for a single line, but the discounted subtotal must
            // still be positive overall.
            if (line.UnitPriceMinor < 0 || line.UnitPriceMinor > currency.MaxPriceMinor)
            {
                return Fail("A price must be between 0 and " + AssessCurrency.Format(currency.MaxPriceMinor, currency.Code) + ".");
            }
            built.Add((description, line.QuantityHundredths, line.UnitPriceMinor, LineTotal(line.QuantityHundredths, line.UnitPriceMinor)));
        }

        var subtotal = built.Sum(l => l.Total);
        // A discount equal to the subtotal passes this check but is then refused by the
        // positive-taxable test below.
        if (r.DiscountMinor < 0 || r.DiscountMinor > subtotal)
        {
            return Fail("The discount cannot be more than the total of the lines.");
        }
        // For example, a subtotal of 10,000 with a discount of 1,000 leaves 9,000 taxable. At 1500
        // basis points the tax is 1,350, and the total is 10,350.
        var taxable = subtotal - r.DiscountMinor;
        if (taxable <= 0)
        {
            return Fail("The invoice total must be more than nothing.");
        }

        // Each is worked out on the discounted subtotal, so stacked taxes do not
        // compound.
        var taxes = picks
            .Select(p => (Id: p.Id, Name: p.Name, Rate: p.RateBasisPoints, Amount: TaxAmount(taxable, p.RateBasisPoints)))
            .ToList();
        var tax = taxes.Sum(t => t.Amount);
        var total = taxable + tax;
        // The cap applies to the total including tax. A subtotal under the cap can still fail once
        // tax is added.
        if (total > currency.MaxPriceMinor)
        {
            return Fail("An invoice can be for at most " + AssessCurrency.Format(currency.MaxPriceMinor, currency.Code) + ".");
        }

        return new Built(null, built, subtotal, r.DiscountMinor, tax, taxes, total);
    }

    // Minor units, rounded to the nearest minor unit. Quantity is in hundredths,
    // so 2.5 of something at 400 is 1000.
    public static long LineTotal(int quantityHundredths, long unitPriceMinor) => (quantityHundredths * unitPriceMinor + 50) / 100;
    // Basis points, so 14.5% is 1450. Rounded to the nearest minor unit.
    public static long TaxAmount(long amountMinor, int rateBasisPoints) => (amountMinor * rateBasisPoints + 5_000) / 10_000;

    // Basis points as a percentage, such as 14.5%.
    public static string RateText(int rateBasisPoints) => (rateBasisPoints / 100m).ToString("0.##", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Whether a balance can be split into a part payment online, the least such a part
    /// may be, and the most it may be while leaving at least the currency's minimum behind.
    /// </summary>
    public static (bool CanSplit, long MinimumMinor, long MaximumMinor) PartialRange(long balanceMinor, AssessCurrency.Rules currency)
    {
        // The smallest part is a tenth of the balance rounded up, or the currency minimum if that
        // is larger. The largest part leaves at least the currency minimum unpaid. For example,
        // with a currency minimum of 100: a balance of 1,000 gives 100 to 900, so splitting is
        // allowed. A balance of 150 gives a minimum of 100 but a maximum of 50, so it is not.
        var minimum = Math.Max((balanceMinor + 9) / 10, currency.MinPriceMinor);
        var maximum = balanceMinor - currency.MinPriceMinor;
        return (maximum >= minimum, minimum, Math.Max(0, maximum));
    }

    /// <summary>
    /// Maps the stored tax rows in their saved order. Both ByTokenAsync and ToDto use it.
    /// </summary>
    private static List<InvoiceTaxDto> TaxDtos(AssessInvoice i)
        => i.Taxes.OrderBy(t => t.SortOrder).Select(t => new InvoiceTaxDto
        {
            TaxRateId = t.TaxRateId,
            Name = t.Name,
            RateBasisPoints = t.RateBasisPoints,
            AmountMinor = t.AmountMinor,
        }).ToList();

    /// <summary>Resolves the submitted taxes, copying them so the invoice keeps the name and rate it was made with.</summary>
    private async Task<(List<TaxPick> Picks, string? Error)> ResolveTaxesAsync(Guid organizationId, IReadOnlyList<Guid> ids, AssessInvoice? existing, CancellationToken cancellationToken)
    {
        // A null list counts as empty. Duplicate ids collapse to one before the limit of five is
        // checked.
        var wanted = (ids ?? []).Distinct().ToList();
        if (wanted.Count > 5)
        {
            return (new List<TaxPick>(), "An invoice can carry at most 5 taxes.");
        }
        if (wanted.Count == 0)
        {
            return (new List<TaxPick>(), null);
        }

        // One query fetches every requested rate that belongs to this organisation. Ids from other
        // organisations simply do not match.
        var available = await _db.AssessTaxRates.AsNoTracking()
            .Where(t => t.OrganizationId == organizationId && wanted.Contains(t.Id))
            .ToListAsync(cancellationToken);

        var picks = new List<TaxPick>();
        foreach (var id in wanted)
        {
            // One that was already on the invoice keeps the name and rate it was
            // made with, however the saved tax has since been edited.
            var already = existing?.Taxes.FirstOrDefault(t => t.TaxRateId == id);
            if (already is not null)
            {
                picks.Add(new TaxPick(id, already.Name, already.RateBasisPoints));
                continue;
            }

            // A new tax must exist for this organisation and still be active. One bad id fails the
            // whole request, and no partial list is returned.
            var rate = available.FirstOrDefault(t => t.Id == id && t.IsActive);
            if (rate is null)
            {
                return (new List<TaxPick>(), "One of the taxes you chose is no longer available. Refresh and choose again.");
            }
            // The name and rate are copied into the pick, so later edits to the saved tax do not
            // change this invoice.
            picks.Add(new TaxPick(rate.Id, rate.Name, rate.RateBasisPoints));
        }
        return (picks, null);
    }

    /// <summary>
    /// Id is nullable to match the stored invoice tax's TaxRateId.
    /// </summary>
    private sealed record TaxPick(Guid? Id, string Name, int RateBasisPoints);

    /// <summary>
    /// The result of Build. Lines hold description, quantity in hundredths, unit price and line
    /// total. Taxes hold the rate id, name, basis points and amount.
    /// </summary>
    private sealed record Built(string? Error, List<(string D, int Q, long P, long T)> Lines, long Subtotal, long Discount, long Tax, List<(Guid? Id, string Name, int Rate, long Amount)> Taxes, long Total);

    /// <summary>
    /// Copies the validated request onto the invoice and stages new line and tax rows on the
    /// context. It never saves. The caller decides when to commit and, on update, removes the old
    /// rows first.
    /// </summary>
    private void Apply(AssessInvoice invoice, SaveInvoiceRequest r, Built built)
    {
        // Trim without a null check is safe only because Build has already rejected a missing name
        // or email.
        invoice.Name = r.Name.Trim();
        invoice.Email = r.Email.Trim();
        // The phone is trimmed and cut to 30 characters. An empty result is stored as null.
        invoice.Phone = Clip(r.Phone?.Trim(), 30) is { Length: > 0 } phone ? phone : null;
        invoice.Address = string.IsNullOrWhiteSpace(r.Address) ? null : r.Address.Trim();
        invoice.IssueDate = r.IssueDate;
        invoice.DueDate = r.DueDate;
        invoice.Note = string.IsNullOrWhiteSpace(r.Note) ? null : r.Note.Trim();
        invoice.Terms = string.IsNullOrWhiteSpace(r.Terms) ? null : r.Terms.Trim();
        invoice.RemindersEnabled = r.RemindersEnabled;
        invoice.AllowPartialPayments = r.AllowPartialPayments;
        invoice.SmsRemindersEnabled = r.SmsRemindersEnabled;
        invoice.SubtotalMinor = built.Subtotal;
        invoice.DiscountMinor = built.Discount;
        invoice.TaxMinor = built.Tax;
        invoice.TotalMinor = built.Total;

        // Taxes and lines take SortOrder from their order in the request, starting at 0. Every
        // read sorts by this value.
        var order = 0;
        foreach (var t in built.Taxes)
        {
            _db.AssessInvoiceTaxes.Add(new AssessInvoiceTax
            {
                InvoiceId = invoice.Id,
                TaxRateId = t.Id,
                Name = t.Name,
                RateBasisPoints = t.Rate,
                AmountMinor = t.Amount,
                SortOrder = order++,
            });
        }

        var position = 0;
        foreach (var (description, quantity, unit, total) in built.Lines)
        {
            _db.AssessInvoiceLines.Add(new AssessInvoiceLine
            {
                InvoiceId = invoice.Id,
                Description = description,
                QuantityHundredths = quantity,
                UnitPriceMinor = unit,
                LineTotalMinor = total,
                SortOrder = position++,
            });
        }
    }

    /// <summary>
    /// Returns a message explaining why the invoice cannot be edited, or null when it can. Drafts
    /// and unpaid Sent invoices pass.
    /// </summary>
    private async Task<string?> EditBlockAsync(AssessInvoice invoice, CancellationToken cancellationToken)
    {
        if (invoice.Status == AssessInvoiceStatus.Void)
        {
            return "A voided invoice cannot be changed.";
        }
        if (invoice.Status == AssessInvoiceStatus.Paid)
        {
            return "A paid invoice cannot be changed.";
        }
        // Any recorded manual payment blocks editing, even when PaidMinor is zero.
        if (invoice.PaidMinor > 0 || invoice.ManualPayments.Count > 0)
        {
            return "An invoice with a payment on it cannot be changed.";
        }
        var now = DateTimeOffset.UtcNow;
        // Only pending payments that have not yet expired block editing. A stale pending row left
        // after its expiry does not.
        if (await _db.AssessPayments.AnyAsync(p => p.InvoiceId == invoice.Id && p.Status == AssessPaymentStatus.Pending && p.ExpiresAt > now, cancellationToken))
        {
            return "The client has started paying this invoice. Wait a few minutes, or void it and make a new one.";
        }
        return null;
    }

    /// <summary>
    /// Always scoped by organisation, and always includes lines, taxes and manual payments, because
    /// EditBlockAsync, VoidAsync and ToDto read those collections. Tracking is turned on only for
    /// callers that change the invoice.
    /// </summary>
    private async Task<AssessInvoice?> LoadAsync(Guid organizationId, Guid id, bool asNoTracking, CancellationToken cancellationToken)
    {
        IQueryable<AssessInvoice> q = _db.AssessInvoices.Include(i => i.Lines).Include(i => i.Taxes).Include(i => i.ManualPayments).Where(i => i.Id == id && i.OrganizationId == organizationId);
        if (asNoTracking)
        {
            q = q.AsNoTracking();
        }
        return await q.FirstOrDefaultAsync(cancellationToken);
    }

    private InvoiceDto ToDto(AssessInvoice i)
    {
        var today = Today();
        return new InvoiceDto
        {
            Id = i.Id,
            Number = i.Number,
            Reference = Reference(i.Number),
            Status = i.Status.ToString(),
            Overdue = IsOverdue(i.Status, i.DueDate, today),
            Name = i.Name,
            Email = i.Email,
            Phone = i.Phone,
            Address = i.Address,
            IssueDate = i.IssueDate,
            DueDate = i.DueDate,
            Currency = i.Currency,
            SubtotalMinor = i.SubtotalMinor,
            DiscountMinor = i.DiscountMinor,
            TaxMinor = i.TaxMinor,
            Taxes = TaxDtos(i),
            TotalMinor = i.TotalMinor,
            PaidMinor = i.PaidMinor,
            BalanceMinor = Math.Max(0, i.TotalMinor - i.PaidMinor),
            Note = i.Note,
            Terms = i.Terms,
            BookingId = i.BookingId,
            SentAt = i.SentAt,
            AllowPartialPayments = i.AllowPartialPayments,
            SmsRemindersEnabled = i.SmsRemindersEnabled,
            RemindersEnabled = i.RemindersEnabled,
            ReminderCount = i.ReminderCount,
            PaidAt = i.PaidAt,
            VoidedAt = i.VoidedAt,
            VoidReason = i.VoidReason,
            CreatedByName = i.CreatedByName,
            CreatedAt = i.CreatedAt,
            Link = i.Status == AssessInvoiceStatus.Draft || i.Status == AssessInvoiceStatus.Void ? null : BuildInvoiceUrl(i.Id),
            CanEdit = i.Status is AssessInvoiceStatus.Draft or AssessInvoiceStatus.Sent && i.PaidMinor == 0 && i.ManualPayments.Count == 0,
            Lines = i.Lines.OrderBy(l => l.SortOrder).Select(l => new InvoiceLineDto
            {
                Description = l.Description,
                QuantityHundredths = l.QuantityHundredths,
                UnitPriceMinor = l.UnitPriceMinor,
                LineTotalMinor = l.LineTotalMinor,
            }).ToList(),
            ManualPayments = i.ManualPayments.OrderBy(p => p.ReceivedAt).Select(p => new InvoiceManualPaymentDto
            {
                Id = p.Id,
                AmountMinor = p.AmountMinor,
                Method = p.Method.ToString(),
                Reference = p.Reference,
                ReceivedAt = p.ReceivedAt,
                RecordedByName = p.RecordedByName,
            }).ToList(),
        };
    }

    /// <summary>
    /// A failure to build or send the email never reaches the caller. Without a configured sender,
    /// nothing is attempted.
    /// </summary>
    private async Task EmailInvoiceAsync(AssessInvoice invoice, AssessOrganization org, bool canPayOnline, string headline, CancellationToken cancellationToken)
    {
        if (_email is null)
        {
            return;
        }
        // A part payment is shown against what is still owed: "paid so far" on its
        // own leaves the client to subtract it from a figure it has never seen.
        var balanceNote = invoice.PaidMinor > 0
            ? AssessCurrency.Format(Math.Max(0, invoice.TotalMinor - invoice.PaidMinor), invoice.Currency)
            : null;
        // Phone and email are joined with " or ". When both are blank, the template receives null.
        var orgContact = string.Join(" or ", new[] { org.ContactPhone, org.ContactEmail }.Where(x => !string.IsNullOrWhiteSpace(x)));
        var html = AssessEmails.InvoiceHtml(
            org.Name,
            invoice.Name,
            headline,
            Reference(invoice.Number),
            AssessCurrency.Format(invoice.TotalMinor, invoice.Currency),
            balanceNote,
            invoice.DueDate.ToString("d MMMM yyyy", CultureInfo.InvariantCulture),
            invoice.Note,
            BuildInvoiceUrl(invoice.Id),
            canPayOnline ? "View and pay invoice" : "View invoice",
            orgContact.Length == 0 ? null : orgContact);
        // Exceptions from the sender are swallowed, so sending and reminders carry on whatever the
        // mail service does.
        try
        {
            await _email.SendAsync(invoice.Email, invoice.Name, $"Invoice {Reference(invoice.Number)} from {org.Name}", html, cancellationToken);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Pads to four digits, so 7 becomes "INV-0007". Larger numbers are kept whole: 12345 becomes
    /// "INV-12345".
    /// </summary>
    public static string Reference(int number) => "INV-" + number.ToString("D4", CultureInfo.InvariantCulture);

    /// <summary>
    /// Only open invoices can be overdue. The due date must be strictly before today, so the due
    /// day itself is not overdue.
    /// </summary>
    private static bool IsOverdue(AssessInvoiceStatus status, DateOnly due, DateOnly today)
        => (status == AssessInvoiceStatus.Sent || status == AssessInvoiceStatus.PartiallyPaid) && due < today;
    /// <summary>
    /// Today is the UTC calendar date, not the organisation's local date.
    /// </summary>
    private static DateOnly Today() => DateOnly.FromDateTime(DateTime.UtcNow);
    /// <summary>
    /// Midnight UTC on the first day of the current UTC month. Both the monthly cap and the monthly
    /// summaries use it.
    /// </summary>
    private static DateTimeOffset MonthStart() { var now = DateTimeOffset.UtcNow; return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero); }
    /// <summary>
    /// Truncates to at most max characters and passes null through.
    /// </summary>
    private static string? Clip(string? value, int max) => value is null ? null : value.Length <= max ? value : value[..max];

    /// <summary>This organisation's taxes, in their saved order.</summary>
    public async Task<IReadOnlyList<TaxRateDto>> TaxRatesAsync(Guid organizationId, CancellationToken cancellationToken = default)
        => await _db.AssessTaxRates.AsNoTracking().Where(t => t.OrganizationId == organizationId)
            .OrderBy(t => t.SortOrder).ThenBy(t => t.Name)
            .Select(t => new TaxRateDto { Id = t.Id, Name = t.Name, RateBasisPoints = t.RateBasisPoints, IsActive = t.IsActive })
            .ToListAsync(cancellationToken);

    /// <summary>
    /// With an id, this edits that tax; without one, it adds a new tax. Because invoices copy a
    /// tax's name and rate, changing a rate here affects only invoices saved after the change.
    /// </summary>
    public async Task<Result<TaxRateDto>> SaveTaxRateAsync(Guid organizationId, Guid? id, SaveTaxRateRequest request, CancellationToken cancellationToken = default)
    {
        var name = request.Name?.Trim() ?? string.Empty;
        if (name.Length is > 40 or 0)
        {
            return Result<TaxRateDto>.Failure("Name the tax in up to 40 characters, such as VAT.");
        }
        // The rate is in basis points, from 1 (0.01%) to 10,000 (100%).
        if (request.RateBasisPoints < 1 || request.RateBasisPoints > 10_000)
        {
            return Result<TaxRateDto>.Failure("A tax rate must be more than 0% and no more than 100%.");
        }

        // All of the organisation's taxes are loaded once. The same list serves the duplicate-name
        // check, the lookup of the one being edited, the count limit and the next sort order.
        var existing = await _db.AssessTaxRates.Where(t => t.OrganizationId == organizationId).ToListAsync(cancellationToken);
        // Names are compared ignoring case. The tax being edited is excluded, so keeping its own
        // name is allowed. With no id, every saved tax is checked.
        if (existing.Any(t => t.Id != id && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            return Result<TaxRateDto>.Failure("You already have a tax with that name.");
        }

        AssessTaxRate rate;
        if (id.HasValue)
        {
            var hit = existing.FirstOrDefault(t => t.Id == id.Value);
            if (hit is null)
            {
                return Result<TaxRateDto>.Failure("We could not find that tax.");
            }
            rate = hit;
        }
        else
        {
            if (existing.Count >= MaxTaxRates)
            {
                return Result<TaxRateDto>.Failure($"You can save at most {MaxTaxRates} taxes.");
            }
            // A new tax goes to the end of the list, one past the highest SortOrder, or at 0 when
            // it is the first.
            rate = new AssessTaxRate { OrganizationId = organizationId, SortOrder = existing.Count == 0 ? 0 : existing.Max(t => t.SortOrder) + 1 };
            _db.AssessTaxRates.Add(rate);
        }

        rate.Name = name;
        rate.RateBasisPoints = request.RateBasisPoints;
        rate.IsActive = request.IsActive;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<TaxRateDto>.Success(new TaxRateDto { Id = rate.Id, Name = rate.Name, RateBasisPoints = rate.RateBasisPoints, IsActive = rate.IsActive });
    }

    /// <summary>
    /// Deletion is allowed whether or not invoices use the tax.
    /// </summary>
    public async Task<Result> DeleteTaxRateAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var rate = await _db.AssessTaxRates.FirstOrDefaultAsync(t => t.Id == id && t.OrganizationId == organizationId, cancellationToken);
        if (rate is null)
        {
            return Result.Failure("We could not find that tax.");
        }
        // Past invoices keep the name and rate they were saved with.
        _db.AssessTaxRates.Remove(rate);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// The platform-wide list, across every organisation. It is paged, and it totals open balances
    /// per currency because organisations bill in different currencies.
    /// </summary>
    public async Task<PlatformInvoicePageDto> PlatformListAsync(string? status, string? query, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        var today = Today();
        var open = new[] { AssessInvoiceStatus.Sent, AssessInvoiceStatus.PartiallyPaid };

        var baseQuery = _db.AssessInvoices.AsNoTracking();

        var q = baseQuery;
        // Status names are tried first. "overdue" only applies when it does not parse as a status,
        // and an unknown value adds no filter.
        if (status is not null && System.Enum.TryParse<AssessInvoiceStatus>(status, true, out var s))
        {
            q = q.Where(i => i.Status == s);
        }
        else if (status is "overdue")
        {
            q = q.Where(i => open.Contains(i.Status) && i.DueDate < today);
        }
        if (!string.IsNullOrWhiteSpace(query))
        {
            var text = query.Trim().ToLower();
            var digits = query.Trim().TrimStart('#').TrimStart('I', 'i', 'N', 'n', 'V', 'v', 'O', 'o', '-');
            int? asNumber = int.TryParse(digits, out var n) && n > 0 ? n : null;
            // Uses the same name, email and number matching as ListAsync, and also matches the
            // organisation's name.
            q = q.Where(i => i.Name.ToLower().Contains(text)
                             || i.Email.ToLower().Contains(text)
                             || i.Organization.Name.ToLower().Contains(text)
                             || (asNumber.HasValue && i.Number == asNumber));
        }

        var total = await q.CountAsync(cancellationToken);
        // Pages start at 1, and anything lower is treated as 1. For example, page 3 with a page
        // size of 20 skips 40 rows.
        var skip = (Math.Max(1, page) - 1) * pageSize;
        var rows = await q
            .OrderByDescending(i => i.CreatedAt)
            .Skip(skip).Take(pageSize)
            .Select(i => new { i.Id, i.OrganizationId, OrganisationName = i.Organization.Name, i.Number, i.Status, i.Name, i.Email, i.DueDate, i.Currency, i.TotalMinor, i.PaidMinor, i.CreatedAt })
            .ToListAsync(cancellationToken);

        // Outstanding balances by currency cover everything that matches, not just
        // the page shown.
        var openRows = await q.Where(i => open.Contains(i.Status) && i.TotalMinor > i.PaidMinor)
            .Select(i => new { i.Currency, i.TotalMinor, i.PaidMinor, i.DueDate })
            .ToListAsync(cancellationToken);
        var totals = openRows
            .GroupBy(r => r.Currency)
            .OrderBy(g => g.Key)
            .Select(g => new PlatformInvoiceTotalDto
            {
                Currency = g.Key,
                OutstandingMinor = g.Sum(r => Math.Max(0, r.TotalMinor - r.PaidMinor)),
                OverdueMinor = g.Where(r => r.DueDate < today).Sum(r => Math.Max(0, r.TotalMinor - r.PaidMinor)),
                OpenCount = g.Count(),
                OverdueCount = g.Count(r => r.DueDate < today),
            })
            .ToList();

        return new PlatformInvoicePageDto
        {
            Page = Math.Max(1, page),
            PageSize = pageSize,
            Total = total,
            Totals = totals,
            Items = rows.Select(i => new PlatformInvoiceRowDto
            {
                Id = i.Id,
                OrganizationId = i.OrganizationId,
                OrganisationName = i.OrganisationName,
                Reference = Reference(i.Number),
                Status = i.Status.ToString(),
                Overdue = IsOverdue(i.Status, i.DueDate, today),
                Name = i.Name,
                Email = i.Email,
                DueDate = i.DueDate,
                Currency = i.Currency,
                TotalMinor = i.TotalMinor,
                PaidMinor = i.PaidMinor,
                BalanceMinor = Math.Max(0, i.TotalMinor - i.PaidMinor),
                CreatedAt = i.CreatedAt,
            }).ToList(),
        };
    }
}
