/*
 * Describes to Entity Framework Core, as a prebuilt runtime model, how AssessSeatPackPurchase
 * objects map to a PostgreSQL table through Npgsql. Create registers the entity type on the given
 * RuntimeModel, adding its thirteen properties, a single-column primary key and two indexes. Each
 * property is bound by reflection to its public getter and its auto-property backing field.
 * CreateAnnotations then attaches the relational mapping to that same entity type, so it must
 * receive the instance that Create returned. The class keeps no state of its own; everything it
 * builds lives in the RuntimeModel.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// EntityFrameworkInternal marks this class as EF Core infrastructure that the runtime model
    /// calls, rather than an API for application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssessSeatPackPurchaseEntityType
    {
        /// <summary>
        /// baseEntityType is passed straight to AddEntityType. This entity declares no navigations
        /// or foreign keys, so only scalar properties, one key and two indexes are added below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity's internal collections up front, so they should stay in
            // step with the calls below: 13 AddProperty calls, 2 AddIndex calls and 1 AddKey call.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessSeatPackPurchase",
                typeof(AssessSeatPackPurchase),
                baseEntityType,
                propertyCount: 13,
                navigationCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so they are looked up there;
            // DeclaredOnly on AssessSeatPackPurchase would not find them. Throw after save makes
            // EF Core reject any change to Id once the row is saved. OnAdd lets EF Core supply a
            // value on insert while Id still equals its sentinel.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // With strategy None, Npgsql does not map Id to an identity or serial column, so any
            // generated Id comes from EF Core rather than the database. The same annotation is
            // repeated on every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Precision 12 and scale 2 give a numeric(12,2) column, which holds at most 10 digits
            // before the point. For example, 1234.567 is stored by PostgreSQL as 1234.57, and
            // 12345678901.00 is rejected as out of range.
            var amountMajor = runtimeEntityType.AddProperty(
                "AmountMajor",
                typeof(decimal),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("AmountMajor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<AmountMajor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 12,
                scale: 2,
                sentinel: 0m);
            amountMajor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With ValueGenerated.Never, application code must set CreatedAt itself; EF Core will
            // not fill it in on insert.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Currency is not marked nullable, so it is a required column. The 3-character limit
            // becomes varchar(3), and PostgreSQL raises an error for longer strings instead of
            // truncating them.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(string),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<Currency>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 3);
            currency.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is also never generated. It is the second column of the composite index on
            // OrganizationId and ExpiresAt.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("ExpiresAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<ExpiresAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A null ExpiryNoticeDays is stored as SQL NULL, distinct from 0.
            var expiryNoticeDays = runtimeEntityType.AddProperty(
                "ExpiryNoticeDays",
                typeof(int?),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("ExpiryNoticeDays", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<ExpiryNoticeDays>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            expiryNoticeDays.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // InvoiceId is covered by the unique index below, so at most one row can reference a
            // given invoice. A second insert with the same value fails with a unique violation
            // when saving.
            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(Guid),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("InvoiceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<InvoiceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            invoiceId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(Guid),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("OrganizationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<OrganizationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // PackName is required and limited to 60 characters, enforced by the column type in
            // the same way as Currency.
            var packName = runtimeEntityType.AddProperty(
                "PackName",
                typeof(string),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("PackName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<PackName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 60);
            packName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SeatPackId is nullable and has no foreign key (foreignKeyCount is 0), so the
            // database does not check that it points to an existing row.
            var seatPackId = runtimeEntityType.AddProperty(
                "SeatPackId",
                typeof(Guid?),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("SeatPackId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<SeatPackId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            seatPackId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Seats and SeatsRemaining are plain required integers. Nothing in this mapping
            // constrains their range or relates one to the other.
            var seats = runtimeEntityType.AddProperty(
                "Seats",
                typeof(int),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("Seats", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<Seats>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            seats.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var seatsRemaining = runtimeEntityType.AddProperty(
                "SeatsRemaining",
                typeof(int),
                propertyInfo: typeof(AssessSeatPackPurchase).GetProperty("SeatsRemaining", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSeatPackPurchase).GetField("<SeatsRemaining>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            seatsRemaining.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable, so a row can carry no update time at all.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key holds Id alone. Making it the primary key means EF Core tracks instances by
            // Id, and the column gets a primary-key constraint.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index enforces one row per InvoiceId.
            var index = runtimeEntityType.AddIndex(
                new[] { invoiceId },
                unique: true);

            // Column order matters here. Because OrganizationId comes first, the index serves
            // lookups by OrganizationId, optionally with a range on ExpiresAt, but not efficient
            // searches on ExpiresAt alone.
            var index0 = runtimeEntityType.AddIndex(
                new[] { organizationId, expiresAt },
                unique: false);

            // The returned entity type is what CreateAnnotations expects as its argument.
            return runtimeEntityType;
        }

        /// <summary>
        /// The null entries state that the entity has no function, SQL query or view mapping and no
        /// explicit schema, so it maps only to a table in the connection's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This sets the physical table name that all queries and inserts for this entity use.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessSeatPackPurchases");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
