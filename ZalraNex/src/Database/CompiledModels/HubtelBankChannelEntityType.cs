/*
 * Builds Entity Framework Core runtime metadata for the HubtelBankChannel entity: seven
 * properties, a primary key on Id and a unique index on BankCode. Create registers the entity type
 * on a RuntimeModel and returns it. CreateAnnotations then adds the relational table mapping to
 * that same instance, so it runs after Create. Each property is bound by reflection to its public
 * property and its auto-property backing field. Id, CreatedAt and UpdatedAt come from BaseEntity;
 * the rest come from HubtelBankChannel.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class HubtelBankChannelEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts match the calls below: seven AddProperty calls, one AddIndex without a
            // name and one AddKey.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.HubtelBankChannel",
                typeof(HubtelBankChannel),
                baseEntityType,
                propertyCount: 7,
                unnamedIndexCount: 1,
                keyCount: 1);

            // With ValueGenerated.OnAdd, an Id still equal to the sentinel (the all-empty Guid)
            // counts as unset on insert and gets a value. PropertySaveBehavior.Throw makes
            // changing Id on an already saved entity fail when saving.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Setting the strategy to None means Npgsql uses no identity or serial column for this
            // key.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            
            // BankCode is limited to 20 characters, and the unique index added below makes the
            // database reject a second row with the same code.
            var bankCode = runtimeEntityType.AddProperty(
                "BankCode",
                typeof(string),
                propertyInfo: typeof(HubtelBankChannel).GetProperty("BankCode", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(HubtelBankChannel).GetField("<BankCode>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                maxLength: 20,
                sentinel: null);
            bankCode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            
            // CreatedAt has no value generation. An entity that never sets it keeps the default
            // DateTimeOffset (year 1, zero offset), which is also its sentinel.
            runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)))
                .AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With false as the sentinel, an unset IsActive and an explicit false look the same to
            // EF.
            runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(HubtelBankChannel).GetProperty("IsActive", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(HubtelBankChannel).GetField("<IsActive>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false)
                .AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
                
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(HubtelBankChannel).GetProperty("Name", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(HubtelBankChannel).GetField("<Name>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                maxLength: 100,
                sentinel: null);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored as a string of at most 20 characters, because
            // providerPropertyType is string.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(HubtelBankChannelType),
                propertyInfo: typeof(HubtelBankChannel).GetProperty("Type", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(HubtelBankChannel).GetField("<Type>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored text "Bank". It is converted back to the
            // matching enum member, which EF then treats as the unset value.
            type.SetSentinelFromProviderValue("Bank");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            
            // UpdatedAt is the only nullable property here. Null is both its sentinel and its
            // database value when no update time is set.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The single-column key on Id becomes the primary key. The SetPrimaryKey call is what
            // marks it as primary rather than only alternate.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            
            // Uniqueness here is enforced by the database index on BankCode alone.
            var index = runtimeEntityType.AddIndex(
                new[] { bankCode },
                unique: true);
            return runtimeEntityType;
        }

        /// <summary>
        /// Maps the entity to the HubtelBankChannels table. A null schema leaves it in the default
        /// schema. The null function, SQL query and view entries mean it maps only to the table,
        /// never to a view, function or raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "HubtelBankChannels");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
