/*
 * Builds Entity Framework Core runtime metadata that maps the AssessSittingField entity to the
 * AssessSittingFields table in a PostgreSQL model built with the Npgsql provider. Create must run
 * first: it registers the entity type with its twelve properties, its primary key and one index.
 * CreateForeignKey1 then looks up the SittingId and Id properties by name, so it only works after
 * both this type and the AssessSitting type have been created. It adds the required cascading link
 * to AssessSitting and the navigations on both ends. CreateAnnotations adds the table-level
 * relational settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZalraNex.Database;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class AssessSittingFieldEntityType
    {
        /// <summary>
        /// The count arguments pre-size the entity type and must match what this method and
        /// CreateForeignKey1 add: twelve properties, one navigation on this type (Sitting, since
        /// Fields is added to the principal), one foreign key, one unnamed index and one key.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessSittingField",
                typeof(AssessSittingField),
                baseEntityType,
                propertyCount: 12,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // The property is declared on BaseEntity, so reflection targets that type with
            // DeclaredOnly; looking it up on AssessSittingField with DeclaredOnly would not find
            // it. Because ValueGenerated is OnAdd, an Id still equal to its sentinel is treated as
            // unset and gets a value when the entity is added. PropertySaveBehavior.Throw makes
            // any change to Id after it has been saved raise an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy means no Npgsql identity or serial column strategy applies here;
            // every property below gets the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreatedAt is neither nullable nor value-generated, so whatever value the entity
            // holds is stored as it is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // HelpText is the only text column here marked nullable, and it holds at most 300
            // characters.
            var helpText = runtimeEntityType.AddProperty(
                "HelpText",
                typeof(string),
                propertyInfo: typeof(AssessSittingField).GetProperty("HelpText", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<HelpText>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 300);
            helpText.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The false sentinel is bool's default, so an unset flag and an explicit false look
            // the same to change tracking.
            var isRequired = runtimeEntityType.AddProperty(
                "IsRequired",
                typeof(bool),
                propertyInfo: typeof(AssessSittingField).GetProperty("IsRequired", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<IsRequired>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            isRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Label has no nullable flag, so it is a required column limited to 100 characters.
            var label = runtimeEntityType.AddProperty(
                "Label",
                typeof(string),
                propertyInfo: typeof(AssessSittingField).GetProperty("Label", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<Label>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 100);
            label.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Precision 18 with scale 4 leaves 14 digits before the decimal point and 4 after, so
            // 12345.6789 fits exactly. MaxNumber and MinNumber share this shape and both allow
            // null.
            var maxNumber = runtimeEntityType.AddProperty(
                "MaxNumber",
                typeof(decimal?),
                propertyInfo: typeof(AssessSittingField).GetProperty("MaxNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<MaxNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                precision: 18,
                scale: 4);
            maxNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var minNumber = runtimeEntityType.AddProperty(
                "MinNumber",
                typeof(decimal?),
                propertyInfo: typeof(AssessSittingField).GetProperty("MinNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<MinNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                precision: 18,
                scale: 4);
            minNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Options is mapped as a primitive collection of strings rather than as a related
            // entity.
            var options = runtimeEntityType.AddProperty(
                "Options",
                typeof(string[]),
                propertyInfo: typeof(AssessSittingField).GetProperty("Options", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<Options>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The element type is marked non-nullable, so entries inside the array may not be null
            // even though the property itself has no such rule.
            var optionsElementType = options.SetElementType(typeof(string),
                nullable: false);
            options.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SittingId carries the foreign key to AssessSitting. CreateForeignKey1 finds it by
            // this exact name, so renaming it here would break that lookup.
            var sittingId = runtimeEntityType.AddProperty(
                "SittingId",
                typeof(Guid),
                propertyInfo: typeof(AssessSittingField).GetProperty("SittingId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<SittingId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            sittingId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var sortOrder = runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(AssessSittingField).GetProperty("SortOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<SortOrder>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            sortOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored through a string provider type of at most 20 characters, so the
            // column holds the enum's text rather than its number.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(AssessFieldType),
                propertyInfo: typeof(AssessSittingField).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<Type>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string, so the enum value whose provider form is
            // "Text" counts as the unset value.
            type.SetSentinelFromProviderValue("Text");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable and not generated, so a row that has never been updated can
            // keep null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone, and SetPrimaryKey must follow AddKey because it takes
            // the key object that AddKey returns.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique composite index with SittingId first. It serves lookups of one
            // sitting's fields and their ordering by SortOrder. Two fields of the same sitting may
            // share a SortOrder.
            var index0 = runtimeEntityType.AddIndex(
                new[] { sittingId, sortOrder });

            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType must already hold SittingId and principalEntityType must already
        /// hold an Id key. Otherwise the FindProperty or FindKey lookups return nothing and the
        /// foreign key cannot be built.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required means every field row must point at an existing sitting. Cascade means
            // deleting a sitting also deletes all of its fields.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SittingId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // onDependent is true, so Sitting is the reference navigation on the field side of the
            // relationship, backed by the auto-property's field.
            var sitting = declaringEntityType.AddNavigation("Sitting",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssessSitting),
                propertyInfo: typeof(AssessSittingField).GetProperty("Sitting", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSittingField).GetField("<Sitting>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // This is the inverse collection on AssessSitting, added to the principal type. It is
            // why navigationCount in Create counts only one navigation.
            var fields = principalEntityType.AddNavigation("Fields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<AssessSittingField>),
                propertyInfo: typeof(AssessSitting).GetProperty("Fields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessSitting).GetField("<Fields>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set. Schema, function, SQL query and view annotations are null,
        /// so the entity maps to a plain table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessSittingFields");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
