/*
 * Describes the StatutoryRateTable entity to Entity Framework Core as a runtime model for
 * PostgreSQL. Create registers nine properties, a primary key on Id and a unique index on
 * EffectiveFrom, then returns the entity type. CreateAnnotations takes that same entity type and
 * maps it to the StatutoryRateTables table. Each property is bound by reflection to a public
 * property and its auto-property backing field. The lookup is done on the exact class that
 * declares the member, either BaseEntity or StatutoryRateTable.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using RalleTo.Domain.Entities;

#pragma warning disable 219, 612, 618

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Member and backing-field names are given as strings throughout, so renaming or moving a
    /// property on StatutoryRateTable or BaseEntity must be mirrored here.
    /// </summary>
    [EntityFrameworkInternal]
    public class StatutoryRateTableEntityType
    {
        /// <summary>
        /// Passes baseEntityType straight to the model; when it is null the entity is registered as
        /// a root type with no base in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount, unnamedIndexCount and keyCount match the nine AddProperty calls, the
            // one AddIndex and the one AddKey below, so adding or removing a mapping means
            // changing these numbers too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StatutoryRateTable",
                typeof(StatutoryRateTable),
                baseEntityType,
                propertyCount: 9,
                unnamedIndexCount: 1,
                keyCount: 1);

            // DeclaredOnly requires Id to be declared on BaseEntity itself. The field name follows
            // the C# auto-property backing-field pattern, so giving Id an explicit field makes
            // GetField return null. With PreferField, EF reads and writes that field directly,
            // bypassing any setter. An Id still equal to the sentinel when added is treated as
            // unset and gets a value, and Throw makes saving fail if Id changes after it was
            // saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means the key uses no identity or serial column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no value generation, so whatever the entity holds when saved is what
            // gets stored.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // DateOnly maps to a PostgreSQL date column, with no time or offset part; its
            // uniqueness is enforced by the index further down.
            var effectiveFrom = runtimeEntityType.AddProperty(
                "EffectiveFrom",
                typeof(DateOnly),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("EffectiveFrom", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<EffectiveFrom>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateOnly(1, 1, 1));
            effectiveFrom.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No nullable flag is set, so PayeBandsJson is a required column even though the
            // entity holds it as a plain string.
            var payeBandsJson = runtimeEntityType.AddProperty(
                "PayeBandsJson",
                typeof(string),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("PayeBandsJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<PayeBandsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            payeBandsJson.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            // Declaring jsonb means PostgreSQL parses the string on write and rejects text that is
            // not valid JSON; jsonb also does not keep the original whitespace or key order.
            payeBandsJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // SourceNote is the only nullable string here, and maxLength 500 caps it at 500
            // characters in the column.
            var sourceNote = runtimeEntityType.AddProperty(
                "SourceNote",
                typeof(string),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("SourceNote", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<SourceNote>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);
            sourceNote.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Precision 6 and scale 3 allow at most three digits before and three after the point:
            // 5.5 is stored as 5.500, and the largest value is 999.999. The other two rate columns
            // use the same limits.
            var ssnitEmployeeTier1RatePercent = runtimeEntityType.AddProperty(
                "SsnitEmployeeTier1RatePercent",
                typeof(decimal),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("SsnitEmployeeTier1RatePercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<SsnitEmployeeTier1RatePercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 6,
                scale: 3,
                sentinel: 0.0m);
            ssnitEmployeeTier1RatePercent.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var ssnitEmployerRatePercent = runtimeEntityType.AddProperty(
                "SsnitEmployerRatePercent",
                typeof(decimal),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("SsnitEmployerRatePercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<SsnitEmployerRatePercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 6,
                scale: 3,
                sentinel: 0.0m);
            ssnitEmployerRatePercent.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var tier2EmployeeRatePercent = runtimeEntityType.AddProperty(
                "Tier2EmployeeRatePercent",
                typeof(decimal),
                propertyInfo: typeof(StatutoryRateTable).GetProperty("Tier2EmployeeRatePercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(StatutoryRateTable).GetField("<Tier2EmployeeRatePercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 6,
                scale: 3,
                sentinel: 0.0m);
            tier2EmployeeRatePercent.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone, so no other column takes part in identity or tracking.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Because the index is unique, the database holds at most one rate table per
            // EffectiveFrom date, and inserting a second row with the same date fails. The index
            // is given no name here, which is why it counts as unnamed above.
            var index = runtimeEntityType.AddIndex(
                new[] { effectiveFrom },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must receive the entity type returned by Create. The null schema puts the table in the
        /// connection's default schema. The null function, SQL query and view annotations leave the
        /// entity mapped to the StatutoryRateTables table only.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StatutoryRateTables");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
