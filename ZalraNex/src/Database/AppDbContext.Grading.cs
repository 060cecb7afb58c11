// ReSharper disable once CheckNamespace
namespace ZalraNex.Database;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

/// <summary>
/// Infrastructure-owned EF Core DbContext that maps domain entities to PostgreSQL.
/// </summary>
public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    #region settings

    /// <summary>
    /// Configures the EF Core model for grading templates, per-school grading systems and scales,
    /// and several other school entities: stored files, subscription payments, certificates, exam
    /// candidates, pickup persons, visitor logs, announcement reads and push devices. Each entity
    /// gets column lengths, enum-to-text conversions, foreign keys with their delete behaviour, and
    /// indexes, many of them unique or filtered. School-owned rows cascade away with their school,
    /// while references to academic years, terms, certificates, students and pickup persons are
    /// often set to Restrict. Template seeding runs last, after every mapping is in place.
    /// </summary>
    private static void ConfigureGrading(ModelBuilder builder)
    {
        // Grading Templates (master)
        builder.Entity<GradingSystemTemplate>(system =>
        {
            system.Property(s => s.Name).HasMaxLength(100).IsRequired();
            system.Property(s => s.Type).HasMaxLength(50);
            system.Property(s => s.Description).HasMaxLength(500);
            // Template names are unique across the whole table, not per school as with
            // GradingSystem below.
            system.HasIndex(s => s.Name).IsUnique();
        });

        builder.Entity<GradingScaleTemplate>(scale =>
        {
            scale.Property(s => s.Grade).HasMaxLength(10).IsRequired();
            scale.Property(s => s.Remark).HasMaxLength(100);
            scale.Property(s => s.Interpretation).HasMaxLength(100);
            // Precision 6 with scale 2 allows values up to 9999.99; PostgreSQL rounds 79.999 to
            // 80.00 and rejects 10000.00 with an overflow error.
            scale.Property(s => s.MinScore).HasPrecision(6, 2);
            scale.Property(s => s.MaxScore).HasPrecision(6, 2);
            // Deleting a template also deletes all of its scale rows.
            scale.HasOne(s => s.GradingSystemTemplate)
                .WithMany(t => t.Scales)
                .HasForeignKey(s => s.GradingSystemTemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            // A grade such as "A" can appear once per template but may repeat across different
            // templates.
            scale.HasIndex(s => new { s.GradingSystemTemplateId, s.Grade }).IsUnique();
        });

        // School Grading
        builder.Entity<GradingSystem>(system =>
        {
            system.Property(s => s.Name).HasMaxLength(100).IsRequired();
            system.Property(s => s.Type).HasMaxLength(50);
            system.Property(s => s.Description).HasMaxLength(500);
            // The FK has no navigation property, and deleting the school deletes its grading
            // systems.
            system.HasOne<School>()
                .WithMany()
                .HasForeignKey(s => s.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            // Two schools may each have a system with the same name, but one school cannot have
            // two.
            system.HasIndex(s => new { s.SchoolId, s.Name }).IsUnique();
        });

        builder.Entity<GradingScale>(scale =>
        {
            scale.Property(s => s.Grade).HasMaxLength(10).IsRequired();
            scale.Property(s => s.Remark).HasMaxLength(100);
            scale.Property(s => s.Interpretation).HasMaxLength(100);
            scale.Property(s => s.MinScore).HasPrecision(6, 2);
            scale.Property(s => s.MaxScore).HasPrecision(6, 2);
            scale.HasOne<School>()
                .WithMany()
                .HasForeignKey(s => s.SchoolId)
                .OnDelete(DeleteBehavior.Cascade);
            scale.HasOne(s => s.GradingSystem)
                .WithMany(g => g.Scales)
                .HasForeignKey(s => s.GradingSystemId)
                .OnDelete(DeleteBehavior.Cascade);
            scale.HasIndex(s => new { s.GradingSystemId, s.Grade }).IsUnique();
        });

        builder.Entity<StoredFile>(file =>
        {
            file.Property(f => f.Key).IsRequired();
            // This non-unique index lets queries filter or sort by expiry time without scanning
            // the whole table.
            file.HasIndex(f => f.ExpiresAt);
        });

        builder.Entity<SubscriptionPayment>(payment =>
        {
            payment.Property(p => p.ReferenceNo).HasMaxLength(100).IsRequired();
            payment.HasOne<School>().WithMany().HasForeignKey(p => p.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // The reference number is unique across all schools, not only within one school.
            payment.HasIndex(p => p.ReferenceNo).IsUnique();
            payment.HasIndex(p => p.SchoolId);
        });

        builder.Entity<Certificate>(cert =>
        {
            cert.Property(c => c.Title).HasMaxLength(200);
            cert.Property(c => c.AchievementText).HasMaxLength(1000);
            cert.Property(c => c.Signatory1Name).HasMaxLength(200);
            cert.Property(c => c.Signatory1Title).HasMaxLength(100);
            cert.Property(c => c.Signatory2Name).HasMaxLength(200);
            cert.Property(c => c.Signatory2Title).HasMaxLength(100);
            cert.Property(c => c.PrimaryColor).HasMaxLength(10);
            cert.Property(c => c.SecondaryColor).HasMaxLength(10);
            cert.Property(c => c.CertificateNumber).HasMaxLength(50);
            cert.Property(c => c.VerificationToken).HasMaxLength(32);
            cert.Property(c => c.CreatedBy).HasMaxLength(256);
            cert.Property(c => c.SubmittedBy).HasMaxLength(256);
            cert.Property(c => c.ApprovedBy).HasMaxLength(256);
            cert.Property(c => c.ReturnedReason).HasMaxLength(500);

            // Enums are stored as their member names, so the length must fit the longest name, and
            // renaming a member leaves existing rows holding the old text.
            cert.Property(c => c.Type).HasConversion<string>().HasMaxLength(30);
            cert.Property(c => c.PaperSize).HasConversion<string>().HasMaxLength(10);
            cert.Property(c => c.Status).HasConversion<string>().HasMaxLength(20);

            cert.HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);
            cert.HasOne(c => c.Student).WithMany().HasForeignKey(c => c.StudentId).OnDelete(DeleteBehavior.Cascade);
            // With Restrict, deleting an academic year or term that any certificate still
            // references fails instead of removing those certificates.
            cert.HasOne(c => c.AcademicYear).WithMany().HasForeignKey(c => c.AcademicYearId).OnDelete(DeleteBehavior.Restrict);
            cert.HasOne(c => c.Term).WithMany().HasForeignKey(c => c.TermId).OnDelete(DeleteBehavior.Restrict);

            // uniqueness for the serial number and the public verification token,
            // scoped to non-null values only (certificates without these values yet are fine)
            cert.HasIndex(c => c.CertificateNumber).IsUnique().HasFilter("\"CertificateNumber\" IS NOT NULL");
            // The filter is raw SQL, and the column names are double-quoted because PostgreSQL
            // folds unquoted names to lower case and would not find the mixed-case columns.
            cert.HasIndex(c => c.VerificationToken).IsUnique().HasFilter("\"VerificationToken\" IS NOT NULL");

            // SchoolId leads this composite index, so queries filtering on school alone, or on
            // school and status together, can both use it.
            cert.HasIndex(c => new { c.SchoolId, c.Status });
            cert.HasIndex(c => c.StudentId);
            cert.HasIndex(c => c.BatchId);
        });

        builder.Entity<ExamCandidate>(candidate =>
        {
            candidate.Property(c => c.ExamType).HasConversion<string>().HasMaxLength(20);
            candidate.Property(c => c.IndexNumber).HasMaxLength(50);
            candidate.Property(c => c.RegistrationStatus).HasConversion<string>().HasMaxLength(20);

            // Subject ids are kept as a PostgreSQL uuid array in a single column; the database
            // applies no foreign key check to array elements.
            candidate.Property(c => c.CoreSubjectIds).HasColumnType("uuid[]");
            candidate.Property(c => c.ElectiveSubjectIds).HasColumnType("uuid[]");

            candidate.Property(c => c.CreatedBy).HasMaxLength(256);
            candidate.Property(c => c.Notes).HasMaxLength(2000);

            candidate.HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);
            candidate.HasOne(c => c.Student).WithMany().HasForeignKey(c => c.StudentId).OnDelete(DeleteBehavior.Cascade);
            candidate.HasOne(c => c.AcademicYear).WithMany().HasForeignKey(c => c.AcademicYearId).OnDelete(DeleteBehavior.Restrict);
            // A certificate that any exam candidate references cannot be deleted while that link
            // remains.
            candidate.HasOne(c => c.Certificate).WithMany().HasForeignKey(c => c.CertificateId).OnDelete(DeleteBehavior.Restrict);

            // a graduating student is registered at most once per academic year per exam body
            candidate.HasIndex(c => new { c.SchoolId, c.StudentId, c.AcademicYearId, c.ExamType }).IsUnique();
            // index numbers are unique within exam body + year, once assigned
            candidate.HasIndex(c => new { c.SchoolId, c.AcademicYearId, c.ExamType, c.IndexNumber })
                .IsUnique().HasFilter("\"IndexNumber\" IS NOT NULL");
        });

        builder.Entity<AuthorizedPickupPerson>(person =>
        {
            person.Property(p => p.Name).HasMaxLength(200);
            person.Property(p => p.Relationship).HasMaxLength(100);
            person.Property(p => p.PhoneNumber).HasMaxLength(20);

            person.HasOne<School>().WithMany().HasForeignKey(p => p.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Removing a student or a school also removes that student's pickup person rows.
            person.HasOne(p => p.Student).WithMany().HasForeignKey(p => p.StudentId).OnDelete(DeleteBehavior.Cascade);
            person.HasIndex(p => new { p.SchoolId, p.StudentId });
        });

        builder.Entity<VisitorLogEntry>(entry =>
        {
            entry.Property(e => e.EntryType).HasConversion<string>().HasMaxLength(20);
            entry.Property(e => e.VisitorName).HasMaxLength(200);
            entry.Property(e => e.VisitorPhone).HasMaxLength(20);
            entry.Property(e => e.Purpose).HasMaxLength(500);
            entry.Property(e => e.CheckedInBy).HasMaxLength(256);

            entry.HasOne<School>().WithMany().HasForeignKey(e => e.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Restrict means a student, or a pickup person, referenced by any visitor log entry
            // cannot be deleted while the entry exists.
            entry.HasOne(e => e.Student).WithMany().HasForeignKey(e => e.StudentId).OnDelete(DeleteBehavior.Restrict);
            entry.HasOne(e => e.AuthorizedPickupPerson).WithMany().HasForeignKey(e => e.AuthorizedPickupPersonId).OnDelete(DeleteBehavior.Restrict);

            // With SchoolId first and CheckedInAt second, per-school listings ordered or bounded
            // by check-in time can use this index.
            entry.HasIndex(e => new { e.SchoolId, e.CheckedInAt });
            entry.HasIndex(e => e.StudentId);
        });

        builder.Entity<AnnouncementRead>(read =>
        {
            read.HasOne<Parent>().WithMany().HasForeignKey(r => r.ParentId).OnDelete(DeleteBehavior.Cascade);
            read.HasOne<Announcement>().WithMany().HasForeignKey(r => r.AnnouncementId).OnDelete(DeleteBehavior.Cascade);
            // At most one read row exists per parent and announcement pair; inserting a second row
            // for the same pair raises a unique violation.
            read.HasIndex(r => new { r.ParentId, r.AnnouncementId }).IsUnique();
        });

        builder.Entity<PushDevice>(device =>
        {
            // Each of the three owner FKs is optional on its own, and deleting whichever owner is
            // set deletes the device.
            device.HasOne<SchoolUser>().WithMany().HasForeignKey(d => d.SchoolUserId).OnDelete(DeleteBehavior.Cascade);
            device.HasOne<Parent>().WithMany().HasForeignKey(d => d.ParentId).OnDelete(DeleteBehavior.Cascade);
            device.HasOne<PlatformAdmin>().WithMany().HasForeignKey(d => d.PlatformAdminId).OnDelete(DeleteBehavior.Cascade);

            // An FCM token can be stored on only one device row, whichever owner it belongs to.
            device.HasIndex(d => d.FcmToken).IsUnique();
            device.HasIndex(d => d.SchoolUserId);
            device.HasIndex(d => d.ParentId);
            // In the check constraint below, a row with only ParentId set sums 0 + 1 + 0 = 1 and
            // passes, while a row with both SchoolUserId and ParentId set sums to 2 and is
            // rejected.
            device.HasIndex(d => d.PlatformAdminId);

            // exactly one of the three owner FKs must be set — enforced at the DB level
            device.ToTable(t => t.HasCheckConstraint("CK_PushDevices_ExactlyOneOwner",
                "(CASE WHEN \"SchoolUserId\" IS NOT NULL THEN 1 ELSE 0 END) + " +
                "(CASE WHEN \"ParentId\" IS NOT NULL THEN 1 ELSE 0 END) + " +
                "(CASE WHEN \"PlatformAdminId\" IS NOT NULL THEN 1 ELSE 0 END) = 1"));
        });

        // Seeded template rows must also satisfy the unique indexes above, for example unique
        // names and one row per grade within each template.
        SeedGradingTemplates(builder);
    }

    #endregion
}
