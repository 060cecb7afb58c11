using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess
{
    // Per-country listing-price range and withdrawal minimum. Stored in the
    // smallest currency unit (pesewas / kobo / cents / cents) so the rules
    // compare as plain integers — no decimal rounding.
    public static class AssessCurrency
    {
        // The currency used as the fallback for an unlisted country.
        public const string Default = "GHS";

        /// <summary>
        /// Minor units at 100 per major unit: GHS 1.00 to GHS 5,000.00 per listing, and GHS 20.00
        /// as the least that can be withdrawn.
        /// </summary>
        private static readonly Rules Ghs = new("GHS", MinPriceMinor: 100, MaxPriceMinor: 500_000, MinWithdrawalMinor: 2_000);
        private static readonly Rules Ngn = new("NGN", MinPriceMinor: 15_000, MaxPriceMinor: 70_000_000, MinWithdrawalMinor: 300_000);
        private static readonly Rules Kes = new("KES", MinPriceMinor: 2_000, MaxPriceMinor: 6_000_000, MinWithdrawalMinor: 30_000);
        private static readonly Rules Zar = new("ZAR", MinPriceMinor: 500, MaxPriceMinor: 800_000, MinWithdrawalMinor: 5_000);

        /// <summary>
        /// Keys match regardless of case, and every lookup passes the input through
        /// AssessPhone.NormaliseCountry first.
        /// </summary>
        private static readonly Dictionary<string, Rules> ByCountry = new(StringComparer.OrdinalIgnoreCase)
        {
            ["GH"] = Ghs,
            ["NG"] = Ngn,
            ["KE"] = Kes,
            ["ZA"] = Zar,
        };

        // Whether the country has its own currency rules.
        public static bool CanCharge(string? country) =>
            ByCountry.ContainsKey(AssessPhone.NormaliseCountry(country));

        // Unknown countries fall back to the Ghanaian rules so a missing or
        // unrecognized country never falls through to an unvalidated figure.
        public static Rules ForCountry(string? country) =>
            ByCountry.TryGetValue(AssessPhone.NormaliseCountry(country), out Rules rules) ? rules : Ghs;

        /// <summary>
        /// Matches the currency code without regard to case. A null or unlisted code yields the
        /// Ghanaian rules, so Format labels such an amount "GHS".
        /// </summary>
        public static Rules ForCode(string? code) =>
            ByCountry.Values.FirstOrDefault(r => string.Equals(r.Code, code, StringComparison.OrdinalIgnoreCase)) ?? Ghs;

        /// <summary>
        /// An unknown or null country yields "GHS", never null.
        /// </summary>
        public static string CodeFor(string? country) => ForCountry(country).Code;

        // The currency rules for an organization, following the country stored
        // for it in the database.
        public static async Task<Rules> ForOrganizationAsync(IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken) =>
            ForCountry(await db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == organizationId)
                .Select(o => o.Country)
                .FirstOrDefaultAsync(cancellationToken));

        // "GHS 460.00" — always two decimals, with thousands separators.
        public static string Format(long minor, string? code) =>
            $"{ForCode(code).Code} {(minor / 100m).ToString("N2", System.Globalization.CultureInfo.InvariantCulture)}";

        // "between GHS 1 and GHS 5,000" — one country's range, for reviewer copy.
        public static string PriceRange(Rules r) =>
            $"between {r.Code} {r.MinPriceMinor / 100m:#,0.##} and {r.Code} {r.MaxPriceMinor / 100m:#,0}";

        /// <summary>
        /// All three amounts are in minor units. Each row above keeps MinPriceMinor below
        /// MaxPriceMinor. PriceRange prints the maximum with no decimals, so 500_050 would show as
        /// 5,001.
        /// </summary>
        public sealed record Rules(string Code, long MinPriceMinor, long MaxPriceMinor, long MinWithdrawalMinor);
    }
}
