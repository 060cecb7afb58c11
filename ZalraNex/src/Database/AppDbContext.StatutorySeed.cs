using System.Text.Json;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace ZalraNex.Database;

public partial class AppDbContext
    : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    private static void SeedStatutoryRateTable(ModelBuilder builder)
    {
        // Each band's lower bound equals the previous band's upper bound, and the last band's null
        // upper bound leaves it open-ended. The JSON keys are FromMinor, ToMinor and RatePercent,
        // the names PayrollCalculator and PayeBandJson read. For example, an amount of 55000 falls
        // in the 49000–60000 band at 5%.
        var ratesJson = JsonSerializer.Serialize(new object[]
        {
            new { FromMinor = 0L, ToMinor = (long?)49000L, RatePercent = 0m },
            new { FromMinor = 49000L, ToMinor = (long?)60000L, RatePercent = 5m },
            new { FromMinor = 60000L, ToMinor = (long?)73000L, RatePercent = 10m },
            new { FromMinor = 73000L, ToMinor = (long?)389667L, RatePercent = 17.5m },
            new { FromMinor = 389667L, ToMinor = (long?)1989667L, RatePercent = 25m },
            new { FromMinor = 1989667L, ToMinor = (long?)5041667L, RatePercent = 30m },
            new { FromMinor = 5041667L, ToMinor = (long?)null, RatePercent = 35m },
        });

        // HasData needs constant values, so the Id and CreatedAt are fixed literals; computed
        // values would make every migration re-detect the seed row as changed.
        builder.Entity<StatutoryRateTable>().HasData(new StatutoryRateTable
        {
            Id = Guid.Parse("e0000000-0000-0000-0000-000000000001"),
            SsnitEmployeeTier1RatePercent = 0.5m,
            Tier2EmployeeRatePercent = 5m,
            SsnitEmployerRatePercent = 13m,
            PayeBandsJson = ratesJson,
            EffectiveFrom = new DateOnly(2026, 1, 1),
            SourceNote = "Seeded 2026-09-17 from published Ghana payroll guides (SSNIT 18.5% total = 13% employer + 5.5% employee, Tier 2's 5% carved out of that 5.5%; 2026 monthly PAYE bands). Not yet confirmed against a live GRA/SSNIT circular or signed off by an accountant - verify before the first real run.",
            CreatedAt = new DateTimeOffset(2026, 9, 17, 0, 0, 0, TimeSpan.Zero),
        });
    }
}
