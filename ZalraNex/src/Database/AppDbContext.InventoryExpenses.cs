/*
 * Configures the EF Core model for the inventory, expense and payout-channel entities of the
 * shared AppDbContext. It sets column lengths, required fields, foreign keys with their delete
 * behaviours, indexes, one check constraint and seed rows. Each Configure method only registers
 * configuration on the ModelBuilder it receives. ConfigureHubtelBankChannels also calls both seed
 * methods, and each of them adds HasData rows to the same channel entity. Seed rows use fixed Ids
 * and a fixed CreatedAt, so the seeded model comes out the same on every build.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ExpensePaymentMethod = RalleTo.Domain.Enums.ExpensePaymentMethod;
using RalleTo.Application.Common;
using RalleTo.Domain;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZalraNex.Database;

public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    /// <summary>
    /// Physical stock tracking: school-scoped categories and items, item variants,
    /// stock adjustments, dispersal records and reservation orders.
    /// </summary>
    private static void ConfigureInventory(ModelBuilder builder)
    {
        builder.Entity<InventoryCategory>(category =>
        {
            // Name is a non-nullable column capped at 100 characters, while Description stays
            // nullable.
            category.Property(c => c.Name).HasMaxLength(100).IsRequired();
            category.Property(c => c.Description).HasMaxLength(500);
            // The foreign key to School has no navigation property on either side, and deleting a
            // school cascades to its categories.
            category.HasOne<School>()
                .WithMany()
                .HasForeignKey(c => c.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            // Names are unique only within a school, so two schools may each have a category
            // called "Uniforms" but one school cannot have it twice.
            category.HasIndex(c => new { c.SchoolId, c.Name }).IsUnique();
        });

        builder.Entity<InventoryItem>(item =>
        {
            item.Property(i => i.Name).HasMaxLength(150).IsRequired();
            item.Property(i => i.Description).HasMaxLength(500);
            item.Property(i => i.UnitOfMeasure).HasMaxLength(30).IsRequired();
            item.HasOne<School>()
                .WithMany()
                .HasForeignKey(i => i.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            // Restrict means a category that still has items cannot be deleted; the items must be
            // moved or removed first.
            item.HasOne(i => i.Category)
                .WithMany()
                .HasForeignKey(i => i.CategoryId)
                .OnDelete(DeleteBehavior.Restrict);
            // SchoolId leads this composite index, so it serves filters by school alone as well as
            // by school and category.
            item.HasIndex(i => new { i.SchoolId, i.CategoryId });
        });

        builder.Entity<InventoryItemVariant>(variant =>
        {
            variant.Property(v => v.Label).HasMaxLength(100).IsRequired();
            variant.Property(v => v.Sku).HasMaxLength(100);
            variant.Property(v => v.Size).HasMaxLength(50);
            variant.Property(v => v.Color).HasMaxLength(50);
            // Deleting an item cascades to its variants, and from them to their stock adjustments
            // and dispersal records, which also cascade on the variant.
            variant.HasOne(v => v.Item)
                .WithMany()
                .HasForeignKey(v => v.ItemId)
                .OnDelete(DeleteBehavior.Cascade);
            variant.HasIndex(v => v.ItemId);
            // The SKU index is not unique, so duplicate or missing SKUs are accepted.
            variant.HasIndex(v => v.Sku);
            variant.HasIndex(v => v.IsListedForSale);

            // The database enforces this on every write, so a save that would take a variant
            // holding 3 units down by 5 is rejected by the database. The column name is
            // double-quoted to match its exact identifier.
            variant.ToTable(t => t.HasCheckConstraint(
                "CK_InventoryItemVariants_QuantityNotNegative",
                "\"QuantityOnHand\" >= 0"
            ));
        });

        builder.Entity<InventoryStockAdjustment>(adjustment =>
        {
            adjustment.Property(a => a.Notes).HasMaxLength(500);
            adjustment.HasOne<School>()
                .WithMany()
                .HasForeignKey(a => a.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            adjustment.HasOne(a => a.Variant)
                .WithMany()
                .HasForeignKey(a => a.VariantId)
                .OnDelete(DeleteBehavior.Cascade);
            // SetNull keeps the adjustment history when the acting user is deleted, which requires
            // PerformedByUserId to be nullable.
            adjustment.HasOne(a => a.PerformedByUser)
                .WithMany()
                .HasForeignKey(a => a.PerformedByUserId)
                .OnDelete(DeleteBehavior.SetNull);
            adjustment.HasIndex(a => new { a.SchoolId, a.VariantId });
            adjustment.HasIndex(a => a.OccurredAt);
        });

        builder.Entity<InventoryDispersalRecord>(dispersal =>
        {
            dispersal.Property(d => d.Reference).HasMaxLength(200);
            dispersal.Property(d => d.Notes).HasMaxLength(500);
            dispersal.HasOne<School>()
                .WithMany()
                .HasForeignKey(d => d.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            dispersal.HasOne(d => d.Variant)
                .WithMany()
                .HasForeignKey(d => d.VariantId)
                .OnDelete(DeleteBehavior.Cascade);
            // Each of the three recipient links is optional and set to null when its target is
            // deleted, so the dispersal record itself survives.
            dispersal.HasOne(d => d.RecipientStudent)
                .WithMany()
                .HasForeignKey(d => d.RecipientStudentId)
                .OnDelete(DeleteBehavior.SetNull);
            dispersal.HasOne(d => d.RecipientStaff)
                .WithMany()
                .HasForeignKey(d => d.RecipientStaffId)
                .OnDelete(DeleteBehavior.SetNull);
            dispersal.HasOne(d => d.RecipientApplication)
                .WithMany()
                .HasForeignKey(d => d.RecipientApplicationId)
                .OnDelete(DeleteBehavior.SetNull);
            dispersal.HasOne(d => d.IssuedByUser)
                .WithMany()
                .HasForeignKey(d => d.IssuedByUserId)
                .OnDelete(DeleteBehavior.SetNull);
            dispersal.HasIndex(d => new { d.SchoolId, d.VariantId });
            dispersal.HasIndex(d => d.RecipientStudentId);
            dispersal.HasIndex(d => d.RecipientStaffId);
            dispersal.HasIndex(d => d.RecipientApplicationId);
            // BatchId is indexed but configured with no relationship, so records sharing a batch
            // are found by value alone.
            dispersal.HasIndex(d => d.BatchId);
            dispersal.HasIndex(d => d.IssuedAt);
        });

        builder.Entity<InventoryOrder>(order =>
        {
            order.Property(o => o.ReferenceNo).HasMaxLength(50).IsRequired();
            order.HasOne<School>()
                .WithMany()
                .HasForeignKey(o => o.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            // Unlike adjustments and dispersals, orders block deletion of their student, parent
            // and variant instead of cascading or clearing the link.
            order.HasOne(o => o.Student)
                .WithMany()
                .HasForeignKey(o => o.StudentId)
                .OnDelete(DeleteBehavior.Restrict);
            order.HasOne(o => o.Parent)
                .WithMany()
                .HasForeignKey(o => o.ParentId)
                .OnDelete(DeleteBehavior.Restrict);
            order.HasOne(o => o.Variant)
                .WithMany()
                .HasForeignKey(o => o.VariantId)
                .OnDelete(DeleteBehavior.Restrict);
            order.HasOne(o => o.FulfilledByUser)
                .WithMany()
                .HasForeignKey(o => o.FulfilledByUserId)
                .OnDelete(DeleteBehavior.SetNull);
            // Reference numbers are unique per school, so different schools may reuse the same
            // ReferenceNo.
            order.HasIndex(o => new { o.SchoolId, o.ReferenceNo }).IsUnique();
            order.HasIndex(o => new { o.SchoolId, o.Status });
            order.HasIndex(o => o.StudentId);
            order.HasIndex(o => o.ParentId);
            // Indexing ExpiresAt supports queries that search orders by expiry time.
            order.HasIndex(o => o.ExpiresAt);
        });
    }

    /// <summary>
    /// School-scoped expense tracking. ExpenseCategory and Expense are school-scoped
    /// tenant entities; expenses reference a category with Restrict delete behavior so
    /// a category cannot be removed while expenses are tagged to it.
    /// </summary>
    private static void ConfigureExpenses(ModelBuilder builder)
    {
        builder.Entity<ExpenseCategory>(category =>
        {
            category.Property(c => c.Name).HasMaxLength(100).IsRequired();
            category.Property(c => c.Description).HasMaxLength(500);
            category.HasOne<School>()
                .WithMany()
                .HasForeignKey(c => c.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            category.HasIndex(c => new { c.SchoolId, c.Name }).IsUnique();
        });

        builder.Entity<Expense>(expense =>
        {
            expense.Property(e => e.Description).HasMaxLength(200).IsRequired();
            expense.Property(e => e.Vendor).HasMaxLength(150);
            // RecordedByActor is required and may hold up to 256 characters.
            expense.Property(e => e.RecordedByActor).HasMaxLength(256).IsRequired();
            expense.Property(e => e.Notes).HasMaxLength(1000);
            // The enum is stored as its member name in a string column of up to 20 characters, so
            // renaming a member leaves existing rows with values that no longer map.
            expense.Property(e => e.PaymentMethod).HasConversion<string>().HasMaxLength(20);
            expense.HasOne<School>()
                .WithMany()
                .HasForeignKey(e => e.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            expense.HasOne(e => e.ExpenseCategory)
                .WithMany()
                .HasForeignKey(e => e.ExpenseCategoryId)
                .OnDelete(DeleteBehavior.Restrict);
            // This index serves per-school queries over a date range, with SchoolId as the leading
            // column.
            expense.HasIndex(e => new { e.SchoolId, e.ExpenseDate });
        });
    }

    /// <summary>
    /// Hubtel bank/mobile-money payout channels. Global reference data with no SchoolId,
    /// seeded with the bank and mobile-money channels.
    /// </summary>
    private static void ConfigureHubtelBankChannels(ModelBuilder builder)
    {
        builder.Entity<HubtelBankChannel>(channel =>
        {
            channel.Property(c => c.Name).HasMaxLength(100).IsRequired();
            channel.Property(c => c.BankCode).HasMaxLength(20).IsRequired();
            // Type is stored as the enum member name rather than its number.
            channel.Property(c => c.Type).HasConversion<string>().HasMaxLength(20);
            // BankCode is unique across the whole table, so no two seeded channels in either seed
            // method may share a code.
            channel.HasIndex(c => c.BankCode).IsUnique();
        });

        // Both calls add rows to the same entity, so their Ids and BankCodes must not collide with
        // each other.
        SeedHubtelBankChannels(builder);
        SeedHubtelMobileMoneyChannels(builder);
    }

    private static void SeedHubtelBankChannels(ModelBuilder builder)
    {
        // A constant timestamp keeps the seeded CreatedAt identical on every model build.
        var seededAt = new DateTimeOffset(2026, 9, 17, 0, 0, 0, TimeSpan.Zero);

        // Each bank's Id comes from its position in this array: index 0 gives ...000000000100 and
        // index 23 gives ...000000000123. Inserting or reordering entries shifts the Ids of every
        // later bank, while appending keeps earlier Ids stable. The two-digit slot leaves room for
        // indexes 0 to 99 only, because index 100 would produce a last group with too many digits
        // for Guid.Parse.
        var banks = new (string Name, string Code)[]
        {
            ("Standard Chartered Bank", "300302"),
            ("Absa Bank Ghana Limited", "300303"),
            ("GCB Bank Limited", "300304"),
            ("National Investment Bank", "300305"),
            ("ARB Apex Bank Limited", "300306"),
            ("Agricultural Development Bank", "300307"),
            ("Universal Merchant Bank", "300309"),
            ("Republic Bank Limited", "300310"),
            ("Zenith Bank Ghana Ltd", "300311"),
            ("Ecobank Ghana Ltd", "300312"),
            ("CAL Bank Limited", "300313"),
            ("First Atlantic Bank", "300316"),
            ("Prudential Bank Ltd", "300317"),
            ("Stanbic Bank", "300318"),
            ("First Bank of Nigeria", "300319"),
            ("Bank of Africa", "300320"),
            ("Guaranty Trust Bank", "300322"),
            ("Fidelity Bank Limited", "300323"),
            ("Sahel-Sahara Bank (BSIC)", "300324"),
            ("United Bank of Africa", "300325"),
            ("Access Bank Ltd", "300329"),
            ("Consolidated Bank Ghana", "300331"),
            ("First National Bank", "300334"),
            ("GHL Bank", "300362")
        }.Select((b, i) => new HubtelBankChannel
        {
            Id = Guid.Parse($"d0000000-0000-0000-0000-0000000001{i:D2}"),
            Name = b.Name,
            BankCode = b.Code,
            Type = HubtelBankChannelType.Bank,
            CreatedAt = seededAt
        }).ToArray();

        // HasData needs explicit key values, which the position-derived Ids provide.
        builder.Entity<HubtelBankChannel>().HasData(banks);
    }

    private static void SeedHubtelMobileMoneyChannels(ModelBuilder builder)
    {
        var seededAt = new DateTimeOffset(2026, 9, 17, 0, 0, 0, TimeSpan.Zero);

        builder.Entity<HubtelBankChannel>().HasData(new HubtelBankChannel[]
        {
            new()
            {
                // Mobile-money Ids use the 200 range, so they stay clear of the 100 to 199 range
                // taken by the banks.
                Id = Guid.Parse("d0000000-0000-0000-0000-000000000200"),
                Name = "MTN Mobile Money",
                BankCode = "mtn-gh",
                Type = HubtelBankChannelType.MobileMoney,
                CreatedAt = seededAt
            },
            new()
            {
                Id = Guid.Parse("d0000000-0000-0000-0000-000000000201"),
                Name = "Telecel Cash (Vodafone)",
                BankCode = "vodafone-gh",
                Type = HubtelBankChannelType.MobileMoney,
                CreatedAt = seededAt
            },
            new()
            {
                Id = Guid.Parse("d0000000-0000-0000-0000-000000000202"),
                Name = "AirtelTigo Money",
                BankCode = "tigo-gh",
                Type = HubtelBankChannelType.MobileMoney,
                CreatedAt = seededAt
            }
        });
    }
}
