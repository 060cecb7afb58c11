/*
 * Seeds two system grading templates and their nine-band score scales into the model through EF
 * Core HasData, so migrations insert them as fixed rows. Each table of tuples becomes
 * GradingScaleTemplate entities linked to its template by foreign key, and every row gets a Guid
 * and timestamp built from constants. Keeping these values constant keeps the seed data unchanged
 * between migrations.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace ZalraNex.Database;

public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    private static void SeedGradingTemplates(ModelBuilder builder)
    {
        // A fixed timestamp instead of the current time keeps the seed values identical each time
        // the model is built, so EF Core does not see changed seed data on every new migration.
        var templateCreatedAt = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

        // --- Fixed Guids for templates and scales ---
        var beceTemplateId = Guid.Parse("b0000000-0000-0000-0000-000000000001");
        var wassceTemplateId = Guid.Parse("a0000000-0000-0000-0000-000000000001");

        // BECE is the only template marked IsDefault; both are IsSystem.
        builder.Entity<GradingSystemTemplate>().HasData(
            new GradingSystemTemplate
            {
                Id = beceTemplateId,
                Name = "BECE Grading",
                Type = "BECE",
                Description = "Basic Education Certificate Examination grading (grades 1-9).",
                IsDefault = true,
                IsSystem = true,
                CreatedAt = templateCreatedAt,
            },
            new GradingSystemTemplate
            {
                Id = wassceTemplateId,
                Name = "WASSCE Grading",
                Type = "WASSCE",
                Description = "West African Senior School Certificate Examination grading (A1-F9).",
                IsDefault = false,
                IsSystem = true,
                CreatedAt = templateCreatedAt,
            }
        );

        // --- BECE scale (grades 1-9) ---
        var beceScales = new (string Grade, decimal Min, decimal Max, string Remark, string Interpretation, int Order)[]
        {
            ("1", 80, 100, "Highest", "Excellent", 1),
            ("2", 70, 79, "Higher", "Very Good", 2),
            ("3", 65, 69, "High", "Good", 3),
            ("4", 60, 64, "High Average", "Credit", 4),
            ("5", 55, 59, "Average", "Credit", 5),
            ("6", 50, 54, "Low Average", "Credit", 6),
            ("7", 45, 49, "Low", "Pass", 7),
            ("8", 40, 44, "Lower", "Pass", 8),
            ("9", 0, 39, "Lowest", "Fail", 9),
        };

        // --- WASSCE scale (A1-F9) ---
        var wassceScales = new (string Grade, decimal Min, decimal Max, string Remark, string Interpretation, int Order)[]
        {
            ("A1", 80, 100, "Excellent", "Distinction", 1),
            ("B2", 70, 79, "Very Good", "Higher Credit", 2),
            ("B3", 65, 69, "Good", "Higher Credit", 3),
            ("C4", 60, 64, "Credit", "Credit", 4),
            ("C5", 55, 59, "Credit", "Credit", 5),
            ("C6", 50, 54, "Credit", "Credit", 6),
            ("D7", 45, 49, "Pass", "Pass", 7),
            ("E8", 40, 44, "Pass", "Pass", 8),
            ("F9", 0, 39, "Fail", "Fail", 9),
        };

        // Both scales go into one list so a single HasData call seeds every band.
        var templateScales = new List<GradingScaleTemplate>();

        foreach (var (grade, min, max, remark, interpretation, order) in beceScales)
        {
            // The Id appends the two-digit order to a fixed prefix. For example, order 3 gives
            // b0000000-0000-0000-0000-000000000103, which stays apart from the template's
            // ...000000000001. An order of 100 or more would make the last group 13 digits and
            // Guid.Parse would throw.
            templateScales.Add(new GradingScaleTemplate
            {
                Id = Guid.Parse($"b0000000-0000-0000-0000-0000000001{order:D2}"),
                GradingSystemTemplateId = beceTemplateId,
                Grade = grade,
                MinScore = min,
                MaxScore = max,
                Remark = remark,
                Interpretation = interpretation,
                Order = order,
                CreatedAt = templateCreatedAt,
            });
        }

        foreach (var (grade, min, max, remark, interpretation, order) in wassceScales)
        {
            // The same scheme with the a-prefix gives F9, order 9, the Id
            // a0000000-0000-0000-0000-000000000109.
            templateScales.Add(new GradingScaleTemplate
            {
                Id = Guid.Parse($"a0000000-0000-0000-0000-0000000001{order:D2}"),
                GradingSystemTemplateId = wassceTemplateId,
                Grade = grade,
                MinScore = min,
                MaxScore = max,
                Remark = remark,
                Interpretation = interpretation,
                Order = order,
                CreatedAt = templateCreatedAt,
            });
        }

        // HasData needs the explicit Ids set above, since it does not generate keys for seeded
        // rows.
        builder.Entity<GradingScaleTemplate>().HasData(templateScales);
    }
}
