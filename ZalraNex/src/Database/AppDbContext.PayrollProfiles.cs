/*
 * Maps staff payroll profiles for EF Core, setting column length limits, jsonb columns for
 * allowances and deductions, string storage for the payout channel, two indexes and the required
 * link to staff.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using AssessmentEntity = RalleTo.Domain.Entities.StudentAssessment;

namespace ZalraNex.Database;

/// <summary>
/// Implements the Application-layer IApplicationDbContext contract.
/// Also serves as the EF key ring store for ASP.NET Core data protection.
/// </summary>
public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{

    // ── Staff ─────────────────────────────────────────────────────────────────

    private static void ConfigureStaffPayrollProfiles(ModelBuilder builder)
    {
        builder.Entity<StaffPayrollProfile>(profile =>
        {
            profile.Property(p => p.SsnitNumber).HasMaxLength(50);
            profile.Property(p => p.TinNumber).HasMaxLength(50);
            // jsonb is a PostgreSQL column type, so this mapping relies on the Npgsql provider.
            profile.Property(p => p.AllowancesJson).HasColumnType("jsonb");
            profile.Property(p => p.DeductionsJson).HasColumnType("jsonb");

            // Stores the enum member's name rather than its number, so renaming a member breaks
            // existing rows.
            profile.Property(p => p.PayoutChannel)
                .HasConversion<string>()
                .HasMaxLength(20);

            profile.Property(p => p.MomoNetwork).HasMaxLength(30);
            profile.Property(p => p.MomoNumber).HasMaxLength(20);
            profile.Property(p => p.BankCode).HasMaxLength(20);
            profile.Property(p => p.BankAccountNumber).HasMaxLength(50);
            profile.Property(p => p.ResolvedAccountName).HasMaxLength(200);

            // The unique index allows at most one profile per staff member, so a second insert
            // with the same StaffId fails.
            profile.HasIndex(p => p.StaffId).IsUnique();
            profile.HasIndex(p => p.SchoolId);

            // WithMany() without a navigation leaves Staff with no collection back to its
            // profiles, and deleting a staff row also deletes its profile.
            profile.HasOne(p => p.Staff)
                .WithMany()
                .HasForeignKey(p => p.StaffId)
                .OnDelete(DeleteBehavior.Cascade);
        });
    }
}
