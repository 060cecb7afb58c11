using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// One billing currency for a plan.
/// </summary>
public record AssessPlanPrice(
    string Currency,
    decimal? Monthly,
    decimal? Annual,
    decimal? Overage
);

/// <summary>
/// The prices a plan charges in.
///
/// Read this instead of the three decimal columns, so there is one answer
/// to "what does a plan cost in a currency".
/// </summary>
public static class AssessPlanPricing
{
    /// <summary>The currency the plan's main price is in.</summary>
    public const string Base = "GHS";

    /// <summary>
    /// Every price the plan has, starting with GHS and then the rest in the
    /// stored order. A row only counts when it actually prices something.
    /// </summary>
    public static IReadOnlyList<AssessPlanPrice> All(AssessPlan plan)
    {
        // Order matters: Find takes the first match, so the GHS row wins over any stored row with
        // the same currency.
        var all = new List<AssessPlanPrice>();

        // GHS is the plan's own price, not part of the stored extras, so it
        // reads off the columns it always has.
        if ((plan.AmountMajor ?? 0) > 0 || (plan.AnnualAmountMajor ?? 0) > 0)
            all.Add(new AssessPlanPrice(Base, plan.AmountMajor, plan.AnnualAmountMajor, plan.OveragePerSeatMajor));

        // Stored rows are filtered again here because the column may hold rows written by other
        // means than WriteExtras.
        foreach (var p in ReadStored(plan.ExtraPricesJson))
        {
            // A row with neither amount above zero prices nothing.
            if ((p.Monthly ?? 0) <= 0 && (p.Annual ?? 0) <= 0) continue;
            all.Add(new AssessPlanPrice(p.Currency, p.Monthly, p.Annual, p.Overage));
        }

        return all;
    }

    /// <summary>The plan's price in one currency, or nothing when it prices none.</summary>
    public static AssessPlanPrice? Find(AssessPlan plan, string currency)
        => All(plan).FirstOrDefault(p => string.Equals(p.Currency, currency, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The currency one organization actually pays in: the one it wants,
    /// falling back to GHS when the plan does not price it, so a charge is
    /// never made up from an exchange rate.
    /// </summary>
    public static string BillingCurrency(AssessOrganization org, AssessPlan plan)
    {
        var want = WantedCurrency(org);
        // Falling back to GHS rather than the wanted currency is safe because All would list
        // nothing unless GHS or an extra actually prices the plan; a plan with no GHS amounts and
        // no matching extra still returns GHS, and Find then gives null.
        return Find(plan, want) is null ? Base : want;
    }

    /// <summary>
    /// The currency an organization wants before a plan may change it: its
    /// country's currency when that can be charged, otherwise USD.
    /// </summary>
    public static string WantedCurrency(AssessOrganization org)
        => !AssessCurrency.CanCharge(org.Country) ? "USD" : AssessCurrency.CodeFor(org.Country);

    /// <summary>
    /// The currency a plan may change an organization to: its country's
    /// currency when that can be charged, otherwise GHS.
    /// </summary>
    public static string OverrideCurrency(AssessOrganization org)
        => !AssessCurrency.CanCharge(org.Country) ? Base : AssessCurrency.CodeFor(org.Country);

    /// <summary>What one organization pays for a plan, and the currency it is in.</summary>
    public static (string Currency, decimal? Amount) PriceFor(AssessOrganization org, AssessPlan plan, bool annual)
    {
        var currency = BillingCurrency(org, plan);
        var p = Find(plan, currency);
        // The amount is null when the plan prices nothing in the chosen currency, or when that row
        // leaves the asked period empty.
        return (currency, annual ? p?.Annual : p?.Monthly);
    }

    /// <summary>
    /// Replaces the prices a plan charges in other than GHS. Send none and
    /// the plan is back to charging only in GHS.
    ///
    /// Sets the column the plan always had rather than returning a new
    /// plan, so the copy the admin edits is the row that is saved.
    /// </summary>
    public static void WriteExtras(AssessPlan plan, IEnumerable<AssessPlanPrice> extras)
    {
        // GHS rows and rows with no positive amount are dropped so All never lists GHS twice or
        // lists a row pricing nothing.
        var stored = extras
            .Where(p => !string.Equals(p.Currency, Base, StringComparison.OrdinalIgnoreCase)
                        && ((p.Monthly ?? 0) > 0 || (p.Annual ?? 0) > 0))
            .Select(p => new Stored
            {
                Currency = p.Currency.ToUpperInvariant(),
                Monthly = p.Monthly,
                Annual = p.Annual,
                Overage = p.Overage,
            })
            .ToList();

        // Storing null instead of an empty array keeps an unpriced plan's column the same as one
        // that never had extras.
        plan.ExtraPricesJson = stored.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(stored, Json);
    }

    /// <summary>
    /// Rejects a ladder the plan cannot be priced from, and returns what is
    /// wrong with it. Null when the ladder is fine.
    ///
    /// Each row must be a supported currency other than GHS, listed once,
    /// with a monthly amount above zero, an annual amount that is either
    /// empty or above zero and no more than twelve months, and no negative
    /// overage.
    /// </summary>
    public static string? Validate(IEnumerable<AssessPlanPrice> extras)
    {
        const int twelve = 12;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in extras)
        {
            // Upper-casing first means "ghs" is still caught as the main price and duplicates
            // match regardless of case.
            var code = (p.Currency ?? string.Empty).ToUpperInvariant();
            if (code == Base) return "The GHS price is the plan's main price. Set it there.";
            if (!Supported.Contains(code)) return $"{code} is not a currency plans can be priced in.";
            if (!seen.Add(code)) return $"{code} is listed twice.";
            if (p.Monthly is not > 0) return $"The {code} price needs a monthly amount above zero.";
            // Pattern is <= 0 lets a null annual through, so an empty annual price is allowed
            // here.
            if (p.Annual is <= 0) return $"The {code} annual price must be above zero, or left empty.";
            // With a monthly of 100, the annual may be anything up to 1200; an empty annual skips
            // this check because the comparison with null is false.
            if (p.Annual > p.Monthly * twelve) return $"The {code} annual price cannot be more than twelve times the monthly price.";
            if (p.Overage < 0) return $"The {code} overage price cannot be negative.";
        }

        return null;
    }

    private static List<Stored> ReadStored(string? json)
    {
        // A missing, blank or unreadable column reads as no extras, so a bad stored value leaves
        // only the GHS price instead of throwing.
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<List<Stored>>(json, Json) ?? [];
        }
        catch (System.Text.Json.JsonException)
        {
            return [];
        }
    }

    /// <summary>Every currency a plan may be priced in.</summary>
    public static readonly string[] Supported = ["GHS", "NGN", "KES", "ZAR", "USD"];

    /// <summary>
    /// Case-insensitive names let rows saved with other casing still read back.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
    };

    private sealed class Stored
    {
        public string Currency { get; set; } = string.Empty;
        public decimal? Monthly { get; set; }
        public decimal? Annual { get; set; }
        public decimal? Overage { get; set; }
    }
}
