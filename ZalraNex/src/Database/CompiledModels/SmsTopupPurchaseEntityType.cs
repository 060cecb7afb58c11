/*
 * Builds the Entity Framework Core runtime metadata for SmsTopupPurchase so that the model does
 * not have to be built by convention at startup. Create registers the entity type, its eight
 * scalar properties and a single-column primary key. CreateAnnotations then maps that type to a
 * table. CreateAnnotations takes the object that Create returns, so Create has to run first. Id,
 * CreatedAt and UpdatedAt are reflected from BaseEntity and the rest from SmsTopupPurchase, each
 * bound to its compiler backing field with PreferField.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class SmsTopupPurchaseEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, with no base type unless one is passed. The
        /// propertyCount of 8 and keyCount of 1 presize storage and must match the eight
        /// AddProperty calls and the one AddKey call below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SmsTopupPurchase",
                typeof(SmsTopupPurchase),
                baseEntityType,
                propertyCount: 8,
                keyCount: 1);

            // The lookup uses typeof(BaseEntity) because DeclaredOnly would find nothing for an
            // inherited member on SmsTopupPurchase. OnAdd means a value is generated on insert
            // when Id equals the sentinel Guid.Empty. Throw makes any change to Id after saving an
            // error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Setting the strategy to None keeps Npgsql from applying an identity or serial
            // strategy to this column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // The sentinel 0L is the CLR default, and the property has no value generation, so an
            // unset amount is saved as 0.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(SmsTopupPurchase).GetProperty("AmountMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SmsTopupPurchase).GetField("<AmountMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // This column is not nullable and is not generated here. An unset value is therefore
            // stored as the DateTimeOffset minimum, 0001-01-01 with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // Because the property is nullable, it has no sentinel, and null is a valid stored
            // value.
            var paidAt = runtimeEntityType.AddProperty(
                "PaidAt",
                typeof(DateTimeOffset?),
                nullable: true,
                propertyInfo: typeof(SmsTopupPurchase).GetProperty("PaidAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SmsTopupPurchase).GetField("<PaidAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            paidAt.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            var quantity = runtimeEntityType.AddProperty(
                "Quantity",
                typeof(int),
                propertyInfo: typeof(SmsTopupPurchase).GetProperty("Quantity", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SmsTopupPurchase).GetField("<Quantity>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);
            quantity.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // The call passes no nullable: true, so AddProperty's default of false marks this
            // string required. No maximum length is set.
            var referenceNo = runtimeEntityType.AddProperty(
                "ReferenceNo",
                typeof(string),
                propertyInfo: typeof(SmsTopupPurchase).GetProperty("ReferenceNo", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SmsTopupPurchase).GetField("<ReferenceNo>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            referenceNo.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // SchoolId is only a scalar column here, because this type declares no foreign key or
            // navigation.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(SmsTopupPurchase).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SmsTopupPurchase).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                nullable: true,
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", (object)NpgsqlValueGenerationStrategy.None);

            // The key is built from Id alone. SetPrimaryKey is needed as well, because AddKey by
            // itself only registers an alternate key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Relational mapping for the type: a null function, SQL query, view and view schema leave
        /// it mapped only to a table. A null schema leaves that table in the database's default
        /// schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and migrations use this table name in place of any name derived from the
            // class.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SmsTopupPurchases");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
