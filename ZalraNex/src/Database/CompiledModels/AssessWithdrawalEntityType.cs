/*
 * Builds the read-only Entity Framework Core metadata that maps the AssessWithdrawal entity to a
 * PostgreSQL table through the Npgsql provider. Create registers the entity type on the shared
 * RuntimeModel, adds its 18 scalar properties, sets the primary key and adds three indexes. It
 * then returns the entity type so the caller can pass that same instance to CreateAnnotations,
 * which sets the table mapping. Create must therefore run first, because CreateAnnotations only
 * decorates an entity type that already exists in the model.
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
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds static methods that describe the AssessWithdrawal entity to the runtime model; it has
    /// no instance state.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssessWithdrawalEntityType
    {
        /// <summary>
        /// Adds the entity, its properties, key and indexes to the model in one pass. The counts
        /// given to AddEntityType equal what is added below: 18 properties, 1 key, 3 unnamed
        /// indexes, no navigations or complex properties. Adding or removing a property or index
        /// means changing these counts as well.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string and CLR type identify the entity in the model; a null baseEntityType
            // leaves it with no base entity type in the EF hierarchy, even though some of its CLR
            // members come from BaseEntity.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessWithdrawal",
                typeof(global::RalleTo.Domain.Entities.AssessWithdrawal),
                baseEntityType,
                propertyCount: 18,
                navigationCount: 0,
                complexPropertyCount: 0,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity rather than AssessWithdrawal
            // because BindingFlags.DeclaredOnly excludes inherited members. Id is generated on add
            // when it still holds its sentinel, and changing it after a save makes EF throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None tells Npgsql not to make this key an identity or serial column, so the
            // database creates no auto-increment for it.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A required string, since nullable is not set; maxLength 200 caps the column length
            // and EF checks it when it builds the schema.
            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("AccountName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<AccountName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 200);
            accountName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required string capped at 30 characters.
            var accountNumber = runtimeEntityType.AddProperty(
                "AccountNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("AccountNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<AccountNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 30);
            accountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Stored as a 64-bit integer with no value generation; its sentinel is the CLR default
            // for long.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("AmountMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<AmountMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required string capped at 30 characters.
            var bankCode = runtimeEntityType.AddProperty(
                "BankCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("BankCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<BankCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 30);
            bankCode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required string capped at 100 characters.
            var bankName = runtimeEntityType.AddProperty(
                "BankName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("BankName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<BankName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 100);
            bankName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Not value-generated, so the sentinel only records the default DateTimeOffset (year
            // 1, zero offset) as the unset value; the code writing the row must supply the real
            // timestamp.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored through a string provider type, so the column holds member names
            // rather than numbers. maxLength 12 must fit the longest member name stored, for
            // example "MobileMoney" at 11 characters fits.
            var kind = runtimeEntityType.AddProperty(
                "Kind",
                typeof(global::RalleTo.Domain.Enums.AssessPayoutAccountKind),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("Kind", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<Kind>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 12,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and converted back to the enum member, so
            // a Kind equal to that member counts as the property's unset value.
            kind.SetSentinelFromProviderValue("MobileMoney");
            kind.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional text up to 300 characters; null is allowed in the column.
            var note = runtimeEntityType.AddProperty(
                "Note",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("Note", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<Note>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 300);
            note.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required Guid with no value generation. It is a plain column here, since no
            // navigation or foreign key is declared for this entity, and it leads the composite
            // index added below.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("OrganizationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<OrganizationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional string up to 60 characters.
            var recipientCode = runtimeEntityType.AddProperty(
                "RecipientCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("RecipientCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<RecipientCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 60);
            recipientCode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional string up to 200 characters.
            var requestedByName = runtimeEntityType.AddProperty(
                "RequestedByName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("RequestedByName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<RequestedByName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            requestedByName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable Guid stored as a plain column; no foreign key or navigation links it to
            // another entity in this method.
            var requestedByUserId = runtimeEntityType.AddProperty(
                "RequestedByUserId",
                typeof(Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("RequestedByUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<RequestedByUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            requestedByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable timestamp, so a row can exist without ever having a value here.
            var reviewedAt = runtimeEntityType.AddProperty(
                "ReviewedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("ReviewedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<ReviewedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            reviewedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional string up to 256 characters.
            var reviewedBy = runtimeEntityType.AddProperty(
                "ReviewedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("ReviewedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<ReviewedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            reviewedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Like Kind, this enum is stored as its member name in a column of at most 12
            // characters; "Requested" takes 9.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.AssessWithdrawalStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 12,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string "Requested" and converted back to the
            // enum member, so a Status equal to it counts as unset.
            status.SetSentinelFromProviderValue("Requested");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Optional string up to 60 characters; a filtered unique index on it is added below.
            var transferReference = runtimeEntityType.AddProperty(
                "TransferReference",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetProperty("TransferReference", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessWithdrawal).GetField("<TransferReference>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 60);
            transferReference.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable timestamp from BaseEntity, located there for the same DeclaredOnly reason
            // as Id.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key consists of Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on the stored Status string, for looking up rows by status.
            var index = runtimeEntityType.AddIndex(
                new[] { status });

            // Unique index on TransferReference; without the filter below, PostgreSQL would still
            // allow many null values, but the filter keeps those rows out of the index entirely.
            var index0 = runtimeEntityType.AddIndex(
                new[] { transferReference },
                unique: true);
            // The filter is raw SQL, so the column name is double-quoted: PostgreSQL folds
            // unquoted identifiers to lower case, and the mixed-case column would not be found.
            // Uniqueness applies only to rows where a reference is set.
            index0.AddAnnotation("Relational:Filter", "\"TransferReference\" IS NOT NULL");

            // Composite index with OrganizationId first and CreatedAt second. It serves queries
            // that filter on an organization and then range over or sort by creation time. A query
            // on CreatedAt alone cannot use the leading column.
            var index1 = runtimeEntityType.AddIndex(
                new[] { organizationId, createdAt });

            // The same instance must be handed to CreateAnnotations so the table mapping lands on
            // this entity type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational mapping on an entity type that Create has already added. Null
        /// function, SQL query and view annotations mean the entity maps only to a table. A null
        /// schema leaves that table in the database's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is set here rather than taken from the entity's name; renaming the
            // table means changing this string.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessWithdrawals");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
