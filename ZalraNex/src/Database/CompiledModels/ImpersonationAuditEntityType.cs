/*
 * Describes the audit record of one impersonation session, an admin acting as a school user, to
 * Entity Framework Core's runtime model. Create registers eleven properties, the Id primary key
 * and two non-unique indexes on SchoolId and StartedAt, then returns the entity type.
 * CreateAnnotations takes that returned entity type and adds its relational mapping, the
 * ImpersonationAudits table. Each property is read and written through its auto-property backing
 * field, found by reflection either on the entity itself or on the BaseEntity type that declares
 * it.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RalleTo.Domain.Entities;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

// ReSharper disable InconsistentNaming
// ReSharper disable RedundantNameQualifier
// ReSharper disable ArrangeStaticMemberQualifier
#pragma warning disable 219, 612, 618
#nullable disable warnings

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state; its two static methods only add metadata to the RuntimeModel and
    /// RuntimeEntityType they are given.
    /// </summary>
    [EntityFrameworkInternal]
    public class ImpersonationAuditEntityType
    {
        /// <summary>
        /// Builds the entity type in a fixed order: properties first, then the key and indexes that
        /// refer to the property objects held in the locals below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The three counts match the calls that follow: 11 AddProperty calls, 2 AddIndex calls
            // without names and 1 AddKey. Adding or removing a property, index or key means
            // changing the matching count here too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.ImpersonationAudit",
                typeof(ImpersonationAudit),
                baseEntityType,
                propertyCount: 11,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity, because DeclaredOnly
            // ignores inherited members and a lookup on ImpersonationAudit would return null.
            // OnAdd with Throw means a value is generated when the row is added, and changing Id
            // after it is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None means no PostgreSQL identity or serial strategy is attached; every property in
            // this type carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With no valueGenerated argument, CreatedAt is a plain required column. Its sentinel,
            // year 1 at offset zero, is the default DateTimeOffset, so an unset value is
            // recognisable.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is declared on ImpersonationAudit itself, so its reflection lookups target
            // that type rather than BaseEntity.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("ExpiresAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<ExpiresAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // PlatformAdminEmail is a non-nullable string capped at 256 characters in the column
            // definition. Save before and after saving means the value is written on insert and
            // again on every update.
            var platformAdminEmail = runtimeEntityType.AddProperty(
                "PlatformAdminEmail",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("PlatformAdminEmail", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<PlatformAdminEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 256);
            platformAdminEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means EF never supplies this Guid; the code creating the audit
            // record has to assign the admin's id itself.
            var platformAdminId = runtimeEntityType.AddProperty(
                "PlatformAdminId",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("PlatformAdminId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<PlatformAdminId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            platformAdminId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SchoolId gets the first index below. Like the other foreign-looking ids here, it is
            // a plain Guid column with no relationship configured in this type.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SchoolName is capped at 200 characters, shorter than the 256 used for both email
            // columns.
            var schoolName = runtimeEntityType.AddProperty(
                "SchoolName",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("SchoolName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<SchoolName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 200);
            schoolName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SchoolUserEmail follows the same rules as PlatformAdminEmail: required, at most 256
            // characters, saved on insert and update.
            var schoolUserEmail = runtimeEntityType.AddProperty(
                "SchoolUserEmail",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("SchoolUserEmail", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<SchoolUserEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 256);
            schoolUserEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SchoolUserId, like PlatformAdminId, must be set by the caller because EF never
            // generates it.
            var schoolUserId = runtimeEntityType.AddProperty(
                "SchoolUserId",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("SchoolUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<SchoolUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // StartedAt is required and has the default DateTimeOffset as its sentinel. It backs
            // the second index below.
            var startedAt = runtimeEntityType.AddProperty(
                "StartedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetProperty("StartedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.ImpersonationAudit).GetField("<StartedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            startedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only property marked nullable, so its column accepts NULL and it
            // needs no sentinel.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key holds the single Id property; SetPrimaryKey makes it the entity's primary
            // key, which the Throw after-save rule on Id protects.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on SchoolId, so queries filtering audits by school can use an index
            // instead of scanning the table.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId });

            // Non-unique index on StartedAt, which queries filtering or ordering by start time can
            // use.
            var index0 = runtimeEntityType.AddIndex(
                new[] { startedAt });

            // The returned instance is what CreateAnnotations expects as its argument.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds table-level relational mapping to the entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function name, SQL query and view names mean the entity maps only to a table,
            // not to a database function, raw SQL query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The only non-null mapping: rows are stored in the ImpersonationAudits table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ImpersonationAudits");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
