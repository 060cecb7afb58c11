/*
 * Registers the SchoolTransferRequest entity with Entity Framework Core as a prebuilt runtime
 * model for PostgreSQL through Npgsql. Create adds the 13 scalar properties, the Id primary key
 * and three indexes, then returns the entity type. CreateForeignKey1 and CreateForeignKey2 attach
 * the optional PayrollRun and required School relationships with their navigations, and
 * CreateAnnotations maps the type to its table. Both foreign-key methods look up properties by
 * name on the type Create returned, so Create must run first, and each principal type must already
 * have a key on Id.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds static builders only, with no instance state. The EntityFrameworkInternal attribute
    /// marks it as internal EF API.
    /// </summary>
    [EntityFrameworkInternal]
    public class SchoolTransferRequestEntityType
    {
        /// <summary>
        /// Builds the entity type in a fixed order: properties, then key, then indexes. AddKey and
        /// AddIndex take the property objects returned here, so every property must exist before it
        /// is used in a key or index.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts size the entity's collections. The properties added below are 13,
            // matching propertyCount, and there are three indexes and one key. Snapshot tracking
            // detects changes by comparing against a copy of original values, so the entity needs
            // no change-notification interfaces.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolTransferRequest",
                typeof(SchoolTransferRequest),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.Snapshot,
                propertyCount: 13,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are found on BaseEntity with DeclaredOnly, so they must
            // be declared there; a DeclaredOnly lookup on SchoolTransferRequest would return null.
            // An Id equal to the Guid default counts as unset, so EF generates a value on add.
            // Throw makes any change to Id after saving fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None means the column gets no PostgreSQL identity or serial strategy. Every property
            // below carries the same setting.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional text capped at 500 characters, mapped to character varying(500).
            var cancelledReason = runtimeEntityType.AddProperty(
                "CancelledReason",
                typeof(string),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("CancelledReason", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<CancelledReason>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            cancelledReason.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No value generation is configured, so a CreatedAt never assigned is saved as the
            // DateTimeOffset default value, not a database timestamp.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified).AddTicks(0), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable, so a request that has not been executed stores null.
            var executedAt = runtimeEntityType.AddProperty(
                "ExecutedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("ExecutedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<ExecutedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            executedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional and capped at 256 characters, the same cap as RequestedByActor.
            var executedByPlatformAdminActor = runtimeEntityType.AddProperty(
                "ExecutedByPlatformAdminActor",
                typeof(string),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("ExecutedByPlatformAdminActor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<ExecutedByPlatformAdminActor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            executedByPlatformAdminActor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var executionNote = runtimeEntityType.AddProperty(
                "ExecutionNote",
                typeof(string),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("ExecutionNote", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<ExecutionNote>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            executionNote.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored as a string: providerPropertyType is string and maxLength 20
            // limits the longest member name that fits.
            var kind = runtimeEntityType.AddProperty(
                "Kind",
                typeof(SchoolTransferRequestKind),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("Kind", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<Kind>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in provider form. EF converts "PayrollDisbursement" to the
            // matching Kind member and treats that member as the unset value.
            kind.SetSentinelFromProviderValue("PayrollDisbursement");
            kind.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable foreign key for the optional PayrollRun relationship; null means no payroll
            // run is linked.
            var payrollRunId = runtimeEntityType.AddProperty(
                "PayrollRunId",
                typeof(Guid?),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("PayrollRunId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<PayrollRunId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            payrollRunId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Without nullable: true this string is required, so saving a null RequestedByActor
            // violates the mapping. It is capped at 256 characters.
            var requestedByActor = runtimeEntityType.AddProperty(
                "RequestedByActor",
                typeof(string),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("RequestedByActor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<RequestedByActor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 256);
            requestedByActor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Non-nullable foreign key for the required School relationship; the Guid default is
            // its sentinel.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Stored as a string like Kind, with a 20-character cap.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(SchoolTransferRequestStatus),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // As with Kind, the sentinel comes from the provider string, so the Status member that
            // converts to "PendingReview" is the unset value.
            status.SetSentinelFromProviderValue("PendingReview");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Stored as a bigint, with 0 as the unset value.
            var totalAmountMinor = runtimeEntityType.AddProperty(
                "TotalAmountMinor",
                typeof(long),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("TotalAmountMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<TotalAmountMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0L);
            totalAmountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable, so an entity that has never been updated keeps null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Single-column primary key on Id; SetPrimaryKey makes it the key that foreign keys
            // and identity resolution use.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Speeds lookups of requests by payroll run, such as finding dependents to null when a
            // PayrollRun is deleted.
            var index = runtimeEntityType.AddIndex(
                new[] { payrollRunId });

            // Single-column index for filtering by Status.
            var index0 = runtimeEntityType.AddIndex(
                new[] { status });

            // Column order matters: SchoolId leads, so a query with SchoolId = X ordered by
            // CreatedAt can read the index in order, and a SchoolId-only filter can also use it. A
            // CreatedAt-only filter cannot seek on it.
            var index1 = runtimeEntityType.AddIndex(
                new[] { schoolId, createdAt });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links PayrollRunId to PayrollRun.Id. It needs Create's PayrollRunId property on the
        /// declaring type and a key on Id in the principal; otherwise FindProperty or FindKey
        /// returns null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Optional relationship with SetNull: deleting a PayrollRun sets PayrollRunId to null
            // on tracked requests and keeps the request instead of deleting it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PayrollRunId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // Adds the reference navigation on the dependent side, bound to the PayrollRun
            // auto-property's backing field. It is not loaded automatically, but can be loaded
            // lazily if lazy loading is configured.
            var payrollRun = declaringEntityType.AddNavigation("PayrollRun",
                runtimeForeignKey,
                onDependent: true,
                typeof(PayrollRun),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("PayrollRun", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<PayrollRun>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolId to School.Id, with the same preconditions as CreateForeignKey1.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required relationship with Cascade: deleting a School also deletes its tracked
            // transfer requests, and a request cannot be saved without a SchoolId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // School navigation on the dependent side, not eager-loaded and open to lazy loading
            // like PayrollRun.
            var school = declaringEntityType.AddNavigation("School",
                runtimeForeignKey,
                onDependent: true,
                typeof(School),
                propertyInfo: typeof(SchoolTransferRequest).GetProperty("School", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SchoolTransferRequest).GetField("<School>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table and not to a function, SQL query or view; those
        /// annotations are null.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema places the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and commands for this entity target the SchoolTransferRequests table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolTransferRequests");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
