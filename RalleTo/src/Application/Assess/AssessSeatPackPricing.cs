using System.Text.Json;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// The prices a seat pack sells for: its GHS price first, then the prices stored for other
/// currencies. The seat pack counterpart of <see cref="AssessPlanPricing"/>.
/// </summary>
public static class AssessSeatPackPricing
{
    public static IReadOnlyList<AssessSeatPackPrice> All(AssessSeatPack pack)
    {
        var all = new List<AssessSeatPackPrice> { Priced(AssessPlanPricing.Base, pack.PriceMajor, pack.Seats) };
        foreach (var p in ReadStored(pack.ExtraPricesJson))
        {
            // A stored row with no positive price sells nothing.
            if (p.PriceMajor <= 0) continue;
            all.Add(Priced(p.Currency, p.PriceMajor, pack.Seats));
        }
        return all;
    }

    /// <summary>Replaces the pack's prices in other currencies; GHS rows and unpriced rows are dropped.</summary>
    public static void WriteExtras(AssessSeatPack pack, IEnumerable<AssessSeatPackPrice> extras)
    {
        var stored = extras
            .Where(p => !string.Equals(p.Currency, AssessPlanPricing.Base, StringComparison.OrdinalIgnoreCase) && p.PriceMajor > 0)
            .Select(p => new Stored { Currency = p.Currency.ToUpperInvariant(), PriceMajor = p.PriceMajor })
            .ToList();
        pack.ExtraPricesJson = stored.Count == 0 ? null : JsonSerializer.Serialize(stored, Json);
    }

    /// <summary>What is wrong with the other-currency prices, or null when they are fine.</summary>
    public static string? Validate(IEnumerable<AssessSeatPackPrice> extras)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in extras)
        {
            var code = (p.Currency ?? string.Empty).ToUpperInvariant();
            if (code == AssessPlanPricing.Base) return "The GHS price is the pack's main price. Set it there.";
            if (!AssessPlanPricing.Supported.Contains(code)) return $"{code} is not a currency packs can be priced in.";
            if (!seen.Add(code)) return $"{code} is listed twice.";
            if (p.PriceMajor <= 0) return $"The {code} price must be above zero.";
        }
        return null;
    }

    private static AssessSeatPackPrice Priced(string currency, decimal priceMajor, int seats)
        => new(currency, priceMajor, seats > 0 ? Math.Round(priceMajor / seats, 2, MidpointRounding.AwayFromZero) : 0m);

    private static List<Stored> ReadStored(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            return JsonSerializer.Deserialize<List<Stored>>(json, Json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
    };

    private sealed class Stored
    {
        public string Currency { get; set; } = string.Empty;
        public decimal PriceMajor { get; set; }
    }
}
