/*
 * Builds the EF Core model for payroll, statutory remittance, wallet and payout entities as one
 * part of the partial AppDbContext. ConfigurePayroll receives the ModelBuilder and, for each
 * entity, sets column sizes, decimal precision, jsonb columns, enum-to-string conversions, indexes
 * and foreign keys with their delete behaviour. The delete rules work together. Deleting a staff
 * member cascades to that person's payslip lines, and deleting those lines clears the links that
 * loan repayments, Hubtel transactions and transfer lines hold to them. A payroll run that a
 * statutory payment record names cannot be deleted. All entity configuration comes first, and the
 * rate-table seeding call comes last.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZalraNex.Database;

public partial class AppDbContext : DbContext, IDataProtectionKeyContext, IApplicationDbContext
{
    // ─── Payroll ──────────────────────────────────────────────────────────
    private static void ConfigurePayroll(ModelBuilder builder)
    {
        builder.Entity<StatutoryRateTable>(rates =>
        {
            // Precision (6, 3) allows six digits with three after the point, so rates up to
            // 999.999 fit and a rate of 5.5 is stored as 5.500; a fourth decimal place would not
            // be kept.
            rates.Property(r => r.SsnitEmployeeTier1RatePercent).HasPrecision(6, 3);
            rates.Property(r => r.Tier2EmployeeRatePercent).HasPrecision(6, 3);
            rates.Property(r => r.SsnitEmployerRatePercent).HasPrecision(6, 3);
            // jsonb is a PostgreSQL column type, and IsRequired makes the column NOT NULL, so a
            // table with no PAYE bands must still store some JSON value rather than null.
            rates.Property(r => r.PayeBandsJson).HasColumnType("jsonb").IsRequired();
            rates.Property(r => r.SourceNote).HasMaxLength(500);
            // The unique index lets at most one national rate table start on any given
            // EffectiveFrom value; saving a second row with the same value fails when SaveChanges
            // runs.
            rates.HasIndex(r => r.EffectiveFrom).IsUnique();
        });

        // These rate columns use the same precision and jsonb rules as StatutoryRateTable, so a
        // value that fits one table fits the other with all its decimal places.
        builder.Entity<SchoolStatutoryRates>(rates =>
        {
            rates.Property(r => r.SsnitEmployeeTier1RatePercent).HasPrecision(6, 3);
            rates.Property(r => r.Tier2EmployeeRatePercent).HasPrecision(6, 3);
            rates.Property(r => r.SsnitEmployerRatePercent).HasPrecision(6, 3);
            rates.Property(r => r.PayeBandsJson).HasColumnType("jsonb").IsRequired();
            // Unique on SchoolId alone, so each school holds at most one rate row here.
            rates.HasIndex(r => r.SchoolId).IsUnique();
        });

        builder.Entity<PayrollRun>(run =>
        {
            // The enum is stored as its member name rather than its number, capped at 20
            // characters. Renaming a member leaves existing rows with text that no longer maps,
            // while reordering members changes nothing stored. The same holds for every
            // HasConversion<string> column in this method.
            run.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            // Actor columns here and below share the 256-character limit; CreatedBy is NOT NULL
            // while ApprovedBy may be null.
            run.Property(r => r.CreatedBy).HasMaxLength(256).IsRequired();
            run.Property(r => r.ApprovedBy).HasMaxLength(256);
            // One run per (school, year, month).
            run.HasIndex(r => new { r.SchoolId, r.Year, r.Month }).IsUnique();
        });

        builder.Entity<PayslipLine>(line =>
        {
            // The name and employee number are NOT NULL on every line because they are stored on
            // the line itself, not read through the Staff relation.
            line.Property(l => l.StaffNameSnapshot).HasMaxLength(200).IsRequired();
            line.Property(l => l.EmployeeNumberSnapshot).HasMaxLength(50).IsRequired();
            line.Property(l => l.AllowancesJson).HasColumnType("jsonb").IsRequired();
            line.Property(l => l.DeductionsJson).HasColumnType("jsonb").IsRequired();
            line.Property(l => l.PaymentMethod).HasConversion<string>().HasMaxLength(20);
            line.Property(l => l.PayoutChannelSnapshot).HasConversion<string>().HasMaxLength(20);
            line.Property(l => l.MomoNetworkSnapshot).HasMaxLength(30);
            line.Property(l => l.MomoNumberSnapshot).HasMaxLength(20);
            line.Property(l => l.BankCodeSnapshot).HasMaxLength(20);
            line.Property(l => l.BankAccountNumberSnapshot).HasMaxLength(50);
            line.Property(l => l.ResolvedAccountNameSnapshot).HasMaxLength(200);
            // Channel + account + name snapshot into the payslip independently of the live staff
            // record, the same way the display-only fields above do.
            line.Property(l => l.DisbursementStatus).HasConversion<string>().HasMaxLength(20);
            // Length 36 matches the ClientReference column on HubtelTransaction, so a reference
            // that fits one column fits the other.
            line.Property(l => l.DisbursementClientReference).HasMaxLength(36);
            line.Property(l => l.HubtelTransactionId).HasMaxLength(100);
            line.Property(l => l.DisbursementFailureReason).HasMaxLength(500);
            // One line per (run, staff).
            line.HasIndex(l => new { l.PayrollRunId, l.StaffId }).IsUnique();
            // Unlike ClientReference on HubtelTransaction, this index is not unique; it speeds
            // lookups of a line by its disbursement reference but does not stop two lines sharing
            // one.
            line.HasIndex(l => l.DisbursementClientReference);
            // Cascade: deleting a payroll run deletes all its lines, and that in turn clears
            // PayslipLineId on linked repayments, Hubtel transactions and transfer lines.
            line.HasOne(l => l.PayrollRun)
                .WithMany(r => r.Lines)
                .HasForeignKey(l => l.PayrollRunId)
                .OnDelete(DeleteBehavior.Cascade);
            // Deleting a staff member also deletes every payslip line of theirs across all runs,
            // so past payslips for that person go with the record.
            line.HasOne(l => l.Staff)
                .WithMany()
                .HasForeignKey(l => l.StaffId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // One schedule settings row per school.
        builder.Entity<PayrollScheduleSettings>(schedule =>
        {
            schedule.Property(s => s.ConsentGivenByActor).HasMaxLength(256);
            // Precision (10, 2) holds amounts up to 99,999,999.99.
            schedule.Property(s => s.LowBalanceAlertThresholdMajor).HasPrecision(10, 2);
            schedule.HasIndex(s => s.SchoolId).IsUnique();
            schedule.HasOne(s => s.School)
                .WithMany()
                .HasForeignKey(s => s.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<PayrollActionCodeRequest>(code =>
        {
            code.Property(c => c.Action).HasConversion<string>().HasMaxLength(30);
            // CodeHash is NOT NULL and capped at 64 characters, while PayloadHash has the same cap
            // but may be null.
            code.Property(c => c.CodeHash).HasMaxLength(64).IsRequired();
            code.Property(c => c.PayloadHash).HasMaxLength(64);
            // The relationship has no navigation property on either side, only the SchoolId key;
            // deleting the school deletes its code requests.
            code.HasOne<School>()
                .WithMany()
                .HasForeignKey(c => c.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<StaffLoan>(loan =>
        {
            loan.Property(l => l.Description).HasMaxLength(500).IsRequired();
            // DeductionType and SettlementMode allow 30 characters and Status 20, so enum member
            // names for the first two may be longer than for Status.
            loan.Property(l => l.DeductionType).HasConversion<string>().HasMaxLength(30);
            // Same precision as LowBalanceAlertThresholdMajor: at most eight digits before the
            // point and two after.
            loan.Property(l => l.DeductionValue).HasPrecision(10, 2);
            loan.Property(l => l.SettlementMode).HasConversion<string>().HasMaxLength(30);
            loan.Property(l => l.Status).HasConversion<string>().HasMaxLength(20);
            loan.Property(l => l.IssuedBy).HasMaxLength(256).IsRequired();
            // Separate single-column indexes serve lookups by school or by staff; neither is
            // unique, so a staff member may hold several loans.
            loan.HasIndex(l => l.SchoolId);
            loan.HasIndex(l => l.StaffId);
            loan.HasOne(l => l.Staff)
                .WithMany()
                .HasForeignKey(l => l.StaffId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<StaffLoanRepayment>(repayment =>
        {
            repayment.Property(r => r.Source).HasConversion<string>().HasMaxLength(20);
            repayment.Property(r => r.RecordedByActor).HasMaxLength(256).IsRequired();
            repayment.Property(r => r.Notes).HasMaxLength(500);
            repayment.HasIndex(r => r.StaffLoanId);
            // Repayments are deleted with their loan, and so also when the staff member is
            // deleted. The payslip link below is SetNull instead, so a repayment survives a
            // deleted payslip line with PayslipLineId cleared, which requires that property to
            // stay nullable.
            repayment.HasOne(r => r.StaffLoan)
                .WithMany(l => l.Repayments)
                .HasForeignKey(r => r.StaffLoanId)
                .OnDelete(DeleteBehavior.Cascade);
            // No navigation — loose reference to the payslip line.
            repayment.HasOne<PayslipLine>()
                .WithMany()
                .HasForeignKey(r => r.PayslipLineId)
                .OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<StatutoryPaymentRecord>(record =>
        {
            record.Property(r => r.PaymentType).HasConversion<string>().HasMaxLength(20);
            // ReceiptReference is NOT NULL, so every statutory payment record must carry one.
            record.Property(r => r.ReceiptReference).HasMaxLength(200).IsRequired();
            record.Property(r => r.Notes).HasMaxLength(500);
            record.Property(r => r.SubmittedByActor).HasMaxLength(256).IsRequired();
            record.HasIndex(r => r.SchoolId);
        });

        // Many-to-many covered-run join. Unique index is (record, run) so one record
        // can't double-list the same run.
        builder.Entity<StatutoryPaymentRecordRun>(join =>
        {
            // The unique pair still allows one run on two different records: record A and record B
            // may both list run 7, but A listing run 7 twice fails on save.
            join.HasIndex(j => new { j.StatutoryPaymentRecordId, j.PayrollRunId }).IsUnique();
            // Deleting a record removes its join rows. Because the run side is Restrict, a run
            // stays undeletable while any join row names it, even though deleting a run would
            // otherwise cascade to its payslip lines.
            join.HasOne(j => j.StatutoryPaymentRecord)
                .WithMany(r => r.CoveredRuns)
                .HasForeignKey(j => j.StatutoryPaymentRecordId)
                .OnDelete(DeleteBehavior.Cascade);
            // Restrict, not Cascade.
            join.HasOne(j => j.PayrollRun)
                .WithMany()
                .HasForeignKey(j => j.PayrollRunId)
                .OnDelete(DeleteBehavior.Restrict);
        });

        // ─── Disbursements (Hubtel) ───

        builder.Entity<HubtelTransaction>(txn =>
        {
            txn.Property(t => t.Kind).HasConversion<string>().HasMaxLength(20);
            txn.Property(t => t.Status).HasConversion<string>().HasMaxLength(20);
            // ClientReference is NOT NULL and, through the unique index below, may appear only
            // once in the whole table, across all schools.
            txn.Property(t => t.ClientReference).HasMaxLength(36).IsRequired();
            txn.Property(t => t.HubtelTransactionId).HasMaxLength(100);
            txn.Property(t => t.Description).HasMaxLength(500).IsRequired();
            // Recipient fields use the same limits as the matching snapshot columns on
            // PayslipLine: 30 for network, 20 for number and bank code, 50 for account number, 200
            // for name.
            txn.Property(t => t.MomoNetwork).HasMaxLength(30);
            txn.Property(t => t.RecipientMsisdn).HasMaxLength(20);
            txn.Property(t => t.BankCode).HasMaxLength(20);
            txn.Property(t => t.BankAccountNumber).HasMaxLength(50);
            txn.Property(t => t.RecipientName).HasMaxLength(200);
            txn.Property(t => t.DestinationAccountNumber).HasMaxLength(50);
            txn.Property(t => t.InitiatedByActor).HasMaxLength(256).IsRequired();
            txn.Property(t => t.FailureReason).HasMaxLength(500);
            // ClientReference is globally unique.
            txn.HasIndex(t => t.ClientReference).IsUnique();
            // Per-school transaction history.
            txn.HasIndex(t => new { t.SchoolId, t.CreatedAt });
            // Deleting a school deletes its transactions.
            txn.HasOne(t => t.School)
                .WithMany()
                .HasForeignKey(t => t.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            // SetNull keeps the transaction when its payslip line is deleted, with PayslipLineId
            // cleared; the property has to be nullable for this.
            txn.HasOne(t => t.PayslipLine)
                .WithMany()
                .HasForeignKey(t => t.PayslipLineId)
                .OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<SchoolWallet>(wallet =>
        {
            // Unique SchoolId gives each school at most one wallet.
            wallet.HasIndex(w => w.SchoolId).IsUnique();
            wallet.HasOne(w => w.School)
                .WithMany()
                .HasForeignKey(w => w.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<SchoolWalletEntry>(entry =>
        {
            entry.Property(e => e.Direction).HasConversion<string>().HasMaxLength(20);
            entry.Property(e => e.Reason).HasConversion<string>().HasMaxLength(30);
            // The key is NOT NULL and unique across all schools, so saving a second entry with a
            // key already used fails instead of adding another row.
            entry.Property(e => e.IdempotencyKey).HasMaxLength(200).IsRequired();
            entry.Property(e => e.Description).HasMaxLength(500).IsRequired();
            // One wallet entry per idempotency key, platform-wide.
            entry.HasIndex(e => e.IdempotencyKey).IsUnique();
            // The composite index serves per-school listings filtered or ordered by CreatedAt,
            // like the one on HubtelTransaction.
            entry.HasIndex(e => new { e.SchoolId, e.CreatedAt });
            entry.HasOne(e => e.School)
                .WithMany()
                .HasForeignKey(e => e.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // ──────────────────────────────────────────────────────────────────
        //  TRANSFERS. All enum columns convert to string.
        // ──────────────────────────────────────────────────────────────────

        builder.Entity<SchoolTransferRequest>(request =>
        {
            request.Property(r => r.Kind).HasConversion<string>().HasMaxLength(20);
            request.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            request.Property(r => r.RequestedByActor).HasMaxLength(256).IsRequired();
            request.Property(r => r.ExecutedByPlatformAdminActor).HasMaxLength(256);
            request.Property(r => r.ExecutionNote).HasMaxLength(500);
            request.Property(r => r.CancelledReason).HasMaxLength(500);

            request.HasIndex(r => new { r.SchoolId, r.CreatedAt });
            // A separate Status index serves queries by status across all schools.
            request.HasIndex(r => r.Status);

            request.HasOne(r => r.School)
                .WithMany()
                .HasForeignKey(r => r.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a run leaves its transfer requests in place with PayrollRunId set to null.
            request.HasOne(r => r.PayrollRun)
                .WithMany()
                .HasForeignKey(r => r.PayrollRunId)
                .OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<SchoolTransferRequestLine>(line =>
        {
            line.Property(l => l.RecipientName).HasMaxLength(200).IsRequired();
            // RecipientType is a plain string limited to 20 characters, not an enum conversion.
            line.Property(l => l.RecipientType).HasMaxLength(20).IsRequired();
            line.Property(l => l.RecipientAccountNumber).HasMaxLength(50).IsRequired();
            line.Property(l => l.RecipientBankOrMomoCode).HasMaxLength(20).IsRequired();
            line.Property(l => l.Description).HasMaxLength(500).IsRequired();
            line.Property(l => l.Status).HasConversion<string>().HasMaxLength(20);

            line.Property(l => l.PaystackRecipientCode).HasMaxLength(50);
            line.Property(l => l.PaystackTransferCode).HasMaxLength(50);
            // PaystackReference is required, and the unique index below keeps any value to one
            // transfer line.
            line.Property(l => l.PaystackReference).HasMaxLength(100).IsRequired();
            line.Property(l => l.FailureReason).HasMaxLength(500);
            // The database default is 0. EF Core omits a property holding the CLR default when a
            // database default is configured, so a line saved with FeeMinor left at 0 still gets
            // 0.
            line.Property(l => l.FeeMinor).HasDefaultValue(0L);

            // External-system identifier — globally unique.
            line.HasIndex(l => l.PaystackReference).IsUnique();

            line.HasOne(l => l.SchoolTransferRequest)
                .WithMany(r => r.Lines)
                .HasForeignKey(l => l.SchoolTransferRequestId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting the payslip line keeps the transfer line, with PayslipLineId cleared.
            line.HasOne(l => l.PayslipLine)
                .WithMany()
                .HasForeignKey(l => l.PayslipLineId)
                .OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<HubtelSavedRecipient>(recipient =>
        {
            recipient.Property(r => r.Kind).HasConversion<string>().HasMaxLength(20);
            recipient.Property(r => r.Label).HasMaxLength(100).IsRequired();
            recipient.Property(r => r.Channel).HasMaxLength(30).IsRequired();
            recipient.Property(r => r.ChannelName).HasMaxLength(100).IsRequired();
            recipient.Property(r => r.AccountNumber).HasMaxLength(50).IsRequired();
            recipient.Property(r => r.AccountName).HasMaxLength(200);
            recipient.Property(r => r.CreatedByActor).HasMaxLength(256).IsRequired();

            // Not unique, so a school can keep several saved recipients of the same kind.
            recipient.HasIndex(r => new { r.SchoolId, r.Kind });

            recipient.HasOne(r => r.School)
                .WithMany()
                .HasForeignKey(r => r.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // Runs after every entity above is configured, so whatever it adds for StatutoryRateTable
        // is held to the precision, jsonb and unique EffectiveFrom rules set at the top; two
        // seeded rows sharing an EffectiveFrom would break that index.
        SeedStatutoryRateTable(builder);
    }
}
