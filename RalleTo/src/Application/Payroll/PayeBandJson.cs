/*
 * Converts PAYE bands between DTOs in major units and a JSON array of minor-unit records, sorted
 * by lower bound when written. Blank or malformed JSON reads back as an empty list.
 */
using System.Text.Json;
using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

internal static class PayeBandJson
{
    public static string Serialize(List<PayeBandDto> bands)
    {
        var stored = bands
            .OrderBy(b => b.FromMajor)
            .Select(b => new StoredBand(
                Money.ToMinor(b.FromMajor),
                Money.ToMinor(b.ToMajor),
                b.RatePercent))
            .ToList();
        return JsonSerializer.Serialize(stored);
    }

    public static List<PayeBandDto> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            var stored = JsonSerializer.Deserialize<List<StoredBand>>(json) ?? [];
            return stored.Select(b => new PayeBandDto
            {
                FromMajor = Money.ToMajor(b.FromMinor),
                ToMajor = Money.ToMajor(b.ToMinor),
                RatePercent = b.RatePercent
            }).ToList();
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// The property names match PayrollCalculator's PayeBand record, so JSON written here can be
    /// parsed there when PAYE is computed.
    /// </summary>
    private record StoredBand(long FromMinor, long? ToMinor, decimal RatePercent);
}
