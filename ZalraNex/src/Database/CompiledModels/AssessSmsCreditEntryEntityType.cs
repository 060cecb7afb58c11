/*
 * Builds the read-only Entity Framework Core model entry for AssessSmsCreditEntry, mapping it to
 * the PostgreSQL table AssessSmsCreditEntries. Create registers the type with the RuntimeModel,
 * adds its nine scalar properties, makes Id the primary key and adds one composite index.
 * CreateAnnotations attaches the relational table mapping and then calls the Customize hook. Id,
 * CreatedAt and UpdatedAt are read from BaseEntity, and the other properties from
 * AssessSmsCreditEntry itself.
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
    [EntityFrameworkInternal]
    public partial class AssessSmsCreditEntryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the entity's collections and must match what follows: nine
            // AddProperty calls, one AddIndex and one AddKey, so adding or removing a member means
            // changing these numbers too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessSmsCreditEntry",
                typeof(AssessSmsCreditEntry),
                baseEntityType,
                propertyCount: 9,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity with DeclaredOnly, so they
            // must be declared there and not on a subclass; the backing field names follow the C#
            // auto-property pattern.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Each property gets this annotation so that no PostgreSQL identity or serial strategy
            // is applied to its column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Delta and BalanceAfter are plain non-nullable integers with no range or link between
            // them set here; any rule relating them has to be enforced elsewhere.
            var balanceAfter = runtimeEntityType.AddProperty(
                "BalanceAfter",
                typeof(int),
                typeof(AssessSmsCreditEntry).GetProperty("BalanceAfter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<BalanceAfter>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: 0);
            balanceAfter.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // BookingId and InvoiceId are nullable Guids, so an entry can refer to neither, one or
            // both; no foreign key is declared for them in this type.
            var bookingId = runtimeEntityType.AddProperty(
                "BookingId",
                typeof(Guid?),
                typeof(AssessSmsCreditEntry).GetProperty("BookingId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<BookingId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            bookingId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var delta = runtimeEntityType.AddProperty(
                "Delta",
                typeof(int),
                typeof(AssessSmsCreditEntry).GetProperty("Delta", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<Delta>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: 0);
            delta.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(Guid?),
                typeof(AssessSmsCreditEntry).GetProperty("InvoiceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<InvoiceId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(Guid),
                typeof(AssessSmsCreditEntry).GetProperty("OrganizationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<OrganizationId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Reason is limited to 40 characters; longer values are not cut down here and may be
            // rejected by the database.
            var reason = runtimeEntityType.AddProperty(
                "Reason",
                typeof(string),
                typeof(AssessSmsCreditEntry).GetProperty("Reason", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessSmsCreditEntry).GetField("<Reason>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                maxLength: 40);
            reason.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable, so an entry that has never been updated can keep it null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key contains only Id, so each row is identified by its Guid alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order matters: queries filtering on OrganizationId and then filtering or
            // sorting by CreatedAt can use this index, but a filter on CreatedAt alone gains
            // little from it.
            var index = runtimeEntityType.AddIndex(
                new[] { organizationId, createdAt });

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view settings leave the entity mapped only to
            // the table named below, in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessSmsCreditEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs last, after the table mapping is set, so a handwritten partial part
            // can change these annotations; if no part implements it, the call does nothing.
            Customize(runtimeEntityType);
        }

        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
