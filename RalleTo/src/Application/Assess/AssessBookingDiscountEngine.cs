using System.Text.RegularExpressions;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// A cart line the engine prices: an offer's id (null when the line has no offer behind it)
/// and its price in pesewas.
public readonly record struct DiscountLine(Guid? OfferId, long PriceMinor);

/// The booking-discount money rule, pure: given a discount and the cart's lines, what does it
/// take off? Percent of the eligible lines' subtotal (optionally capped), or a fixed amount,
/// never more than that subtotal; the result is spread over the eligible lines in proportion
/// to their prices. No repo, no wall clock — callers decide applicability around this.
public static class AssessBookingDiscountEngine
{
    // ---- code normalisation ---------------------------------------------------------------

    /// The shortest valid code.
    public const int MinCodeLength = 4;

    /// The longest valid code.
    public const int MaxCodeLength = 24;

    /// <summary>
    /// Strips every whitespace character, not just the ends, so "sum mer 25" becomes "SUMMER25";
    /// null or blank input gives null rather than an empty code.
    /// </summary>
    public static string? NormaliseCode(string? code)
        => string.IsNullOrWhiteSpace(code) ? null : new string(code.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>
    /// Expects already-normalised input: lowercase or embedded spaces never match, so run
    /// NormaliseCode first.
    /// </summary>
    static readonly Regex CodePattern = new("^[A-Z0-9][A-Z0-9-]{3,23}$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// A code against the accepted shape: 4–24 characters, A–Z 0–9 hyphen, starting
    /// alphanumeric.
    public static bool IsValidCode(string? code)
        => code is not null && CodePattern.IsMatch(code);

    /// Case-, whitespace- and dot-insensitive email key for "has this person already used this
    /// code" — gmail treats the dots and anything after a + as the same inbox, so such
    /// variants map to one key.
    public static string? ClientKey(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return null;
        var value = email.Trim().ToLowerInvariant();
        var at = value.LastIndexOf('@');
        // No usable @ (missing, leading or trailing) falls back to the lowercased address as the
        // key.
        if (at <= 0 || at == value.Length - 1) return value;
        var local = value[..at];
        var domain = value[(at + 1)..];
        var plus = local.IndexOf('+');
        // A leading + (plus at index 0) is kept, since cutting there would leave an empty local
        // part.
        if (plus > 0) local = local[..plus];                  // drop the +tag
        // Dot removal and the domain merge apply only to these two domains; elsewhere dots stay
        // significant.
        if (domain is "gmail.com" or "googlemail.com") { local = local.Replace(".", ""); domain = "gmail.com"; }
        return local + "@" + domain;
    }

    // ---- scope ----------------------------------------------------------------------------

    /// Is this line covered? Whole-cart covers every line; per-line covers the lines whose
    /// offer is in the discount's set.
    public static bool Covers(AssessBookingDiscount discount, Guid? offerId)
        => discount.Scope == AssessBookingDiscountScope.AllServices
           || (offerId is { } id && discount.Offers.Any(o => o.OfferId == id));

    // ---- money ----------------------------------------------------------------------------

    /// Total discount for this discount against these lines, and with that the per-line split
    /// (aligned to `lines`; entries outside the covered set are 0).
    public static long Amount(AssessBookingDiscount discount, IReadOnlyList<DiscountLine> lines, out long[] perLine)
    {
        perLine = new long[lines.Count];
        var cartTotal = lines.Sum(l => l.PriceMinor);
        // The minimum spend is checked against the whole cart, not just the covered lines.
        if (cartTotal <= 0 || cartTotal < discount.MinSubtotalMinor) return 0L;

        var eligible = new List<int>();
        for (var i = 0; i < lines.Count; i++)
            if (lines[i].PriceMinor > 0 && Covers(discount, lines[i].OfferId)) eligible.Add(i);
        var subtotal = eligible.Sum(i => lines[i].PriceMinor);       // always ≤ cartTotal
        if (subtotal <= 0) return 0L;

        var amount = discount.Kind == AssessBookingDiscountKind.Percent
            ? (subtotal * Math.Clamp(discount.Value, 0L, 100L) + 50) / 100   // round half up
            : Math.Max(0L, discount.Value);
        // A cap of zero or below means uncapped; fixed discounts ignore the cap.
        if (discount.Kind == AssessBookingDiscountKind.Percent && discount.MaxDiscountMinor is { } cap and > 0)
            amount = Math.Min(amount, cap);
        amount = Math.Min(amount, subtotal);
        if (amount <= 0) return 0L;

        // Split `amount` over the eligible lines: proportional floor first, then the +1
        // remainder to the largest-remainder lines, index order breaking ties.
        // (A single line's share is exactly `amount`.)
        var floors = new long[eligible.Count];
        var remainders = new long[eligible.Count];
        var floorSum = 0L;
        for (var k = 0; k < eligible.Count; k++)
        {
            // Amount times price can overflow long for very large carts; products are assumed to
            // stay within range.
            var numerator = amount * lines[eligible[k]].PriceMinor;
            floors[k] = numerator / subtotal;                                // ≤ PriceMinor
            remainders[k] = numerator % subtotal;
            floorSum += floors[k];
        }
        // Each floor loses less than one unit, so the spare is below the number of eligible lines,
        // and the loop below hands it all out.
        var spare = amount - floorSum;                                       // 0 ≤ spare ≤ eligible.Count − 1
        foreach (var k in Enumerable.Range(0, eligible.Count).OrderByDescending(k => remainders[k]).ThenBy(k => k))
        {
            if (spare <= 0) break;
            // A zero remainder would mean every share is exact and spare is already zero, so this
            // skip never strands any amount.
            if (remainders[k] == 0) continue;                                // line already exact
            floors[k]++; spare--;
        }
        for (var k = 0; k < eligible.Count; k++) perLine[eligible[k]] = floors[k];
        return amount;
    }

    // ---- display --------------------------------------------------------------------------

    /// "15% off" / "GHS 30.00 off", plus the cap and the spend threshold when there is one.
    public static string Describe(AssessBookingDiscount discount, string currency = "GHS")
    {
        var text = discount.Kind == AssessBookingDiscountKind.Percent
            ? $"{discount.Value}% off"
            : $"{currency} {discount.Value / 100m:N2} off";
        if (discount.Kind == AssessBookingDiscountKind.Percent && discount.MaxDiscountMinor is { } cap and > 0)
            text += $" (up to {currency} {cap / 100m:N2})";
        if (discount.MinSubtotalMinor > 0)
            text += $" when you book {currency} {discount.MinSubtotalMinor / 100m:N2} or more";
        return text;
    }
}
