/*
 * A set of SSNIT, tier 2 and employer rate percentages plus PAYE bands, with the date it takes
 * effect and an optional source note.
 */
namespace RalleTo.Domain.Entities;

public class StatutoryRateTable : BaseEntity
{
    public decimal SsnitEmployeeTier1RatePercent { get; set; }
    public decimal Tier2EmployeeRatePercent { get; set; }
    public decimal SsnitEmployerRatePercent { get; set; }

    // JSON-serialized PAYE bands, kept as a raw string.
    public string PayeBandsJson { get; set; } = "[]";

    public DateOnly EffectiveFrom { get; set; }
    public string? SourceNote { get; set; }
}
