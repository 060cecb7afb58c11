namespace RalleTo.Domain.Entities;

// One rates row per school with its own PAYE bands, so each school can differ
// from system defaults and from each other. The platform prefills these from
// StatutoryRateTable, but once saved the school owns the values (edits are
// allowed). A school with no row here falls back to the global StatutoryRateTable.
public class SchoolStatutoryRates : BaseEntity
{
    /// <summary>
    /// Percent values, for example 5.5 means 5.5%, not 0.055.
    /// </summary>
    public Guid SchoolId { get; set; }
    public decimal SsnitEmployeeTier1RatePercent { get; set; }
    public decimal Tier2EmployeeRatePercent { get; set; }
    public decimal SsnitEmployerRatePercent { get; set; }
    /// <summary>
    /// Defaults to an empty JSON array, so a new row parses as having no PAYE bands.
    /// </summary>
    public string PayeBandsJson { get; set; } = "[]";
}
