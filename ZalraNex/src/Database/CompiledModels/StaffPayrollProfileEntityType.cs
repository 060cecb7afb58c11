/*
 * Builds the Entity Framework Core runtime metadata for the StaffPayrollProfile entity on
 * PostgreSQL through Npgsql. This covers its sixteen mapped properties, its primary key, two
 * indexes, a required link to Staff and its table mapping. Create builds the entity type with its
 * properties, key and indexes. CreateForeignKey1 then adds the foreign key and the Staff
 * navigation, and CreateAnnotations sets the relational mapping and calls the Customize hook.
 * CreateForeignKey1 looks up properties and a key by name on both entity types, so Create must
 * already have run for this type and for Staff. Each property is bound by reflection to its
 * auto-property and compiler-named backing field, on BaseEntity for Id, CreatedAt and UpdatedAt
 * and on StaffPayrollProfile for the rest.
 */
namespace ZalraNex.Database.CompiledModels
{
    using RalleTo.Domain.Entities;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::Microsoft.EntityFrameworkCore;
    using global::Microsoft.EntityFrameworkCore.Metadata;
    using global::Microsoft.EntityFrameworkCore.Metadata.Internal;
    using global::Microsoft.EntityFrameworkCore.Query;
    using global::Microsoft.EntityFrameworkCore.Storage;
    using global::Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using global::System.ComponentModel;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
    using global::Microsoft.EntityFrameworkCore.Infrastructure;
    
    [EntityFrameworkInternal]
    public partial class StaffPayrollProfileEntityType
    {
        /// <summary>
        /// Registers the entity type on the model and adds every scalar property, the key and both
        /// indexes, returning the type so that CreateForeignKey1 and CreateAnnotations can finish
        /// it. It adds no foreign key or navigation itself.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // These counts size the entity type's member collections. They match the sixteen
            // AddProperty calls, the one key and two indexes below, and the one foreign key and
            // one navigation that CreateForeignKey1 adds. Adding or removing a member in any of
            // these methods means updating the matching count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StaffPayrollProfile",
                typeof(StaffPayrollProfile),
                baseEntityType,
                propertyCount: 16,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is generated on add: while it still equals the sentinel given here, Entity
            // Framework Core treats it as unset and supplies a value when the entity is added.
            // Throw after save means changing Id on an entity that is already saved raises an
            // exception. PreferField makes Entity Framework Core read and write the backing field
            // directly, so renaming the property or giving it an explicit field breaks the
            // GetField lookup.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            // No Npgsql value generation strategy, so the column is not an identity or serial
            // column and the key value is supplied on insert.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var allowancesJson = runtimeEntityType.AddProperty(
                "AllowancesJson",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("AllowancesJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<AllowancesJson>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            allowancesJson.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            // Stored as PostgreSQL jsonb, so the server parses the text on write and rejects
            // strings that are not valid JSON. A null value is allowed because the property is
            // nullable. DeductionsJson below is mapped the same way.
            allowancesJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // The maxLength values on this and the other string properties are column metadata for
            // the database schema. Longer values are limited by the database column, not by
            // anything in this file.
            var bankAccountNumber = runtimeEntityType.AddProperty(
                "BankAccountNumber",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("BankAccountNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<BankAccountNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 50,
                nullable: true);
            bankAccountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var bankCode = runtimeEntityType.AddProperty(
                "BankCode",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("BankCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<BankCode>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                nullable: true);
            bankCode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A non-nullable 64-bit integer whose sentinel is 0L. A profile saved with a basic
            // salary of 0 carries the same value as an unset one, which matters only if value
            // generation or a store default is ever configured for this column.
            var basicSalaryMinor = runtimeEntityType.AddProperty(
                "BasicSalaryMinor",
                typeof(long),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("BasicSalaryMinor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<BasicSalaryMinor>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            basicSalaryMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Non-nullable, with the default DateTimeOffset as its sentinel. No value generation
            // is set here, so the value written is whatever the entity holds when it is saved.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Held as a nullable string on the entity, with the jsonb column type set just below.
            var deductionsJson = runtimeEntityType.AddProperty(
                "DeductionsJson",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("DeductionsJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<DeductionsJson>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            deductionsJson.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            deductionsJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // MomoNetwork and MomoNumber are separate nullable strings. Nothing in this metadata
            // links them to PayoutChannel or requires them for any channel.
            var momoNetwork = runtimeEntityType.AddProperty(
                "MomoNetwork",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("MomoNetwork", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<MomoNetwork>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 30,
                nullable: true);
            momoNetwork.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var momoNumber = runtimeEntityType.AddProperty(
                "MomoNumber",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("MomoNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<MomoNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                nullable: true);
            momoNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored as a string of at most 20 characters, because
            // providerPropertyType is string. Renaming an enum member therefore changes the text
            // written to and expected from the column, and existing rows holding the old text will
            // no longer convert.
            var payoutChannel = runtimeEntityType.AddProperty(
                "PayoutChannel",
                typeof(global::RalleTo.Domain.Enums.PayoutChannel),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("PayoutChannel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<PayoutChannel>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in its stored string form and converted back to the enum. It
            // depends on an enum member whose string form is exactly "MobileMoney" continuing to
            // exist.
            payoutChannel.SetSentinelFromProviderValue("MobileMoney");
            payoutChannel.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var resolvedAccountName = runtimeEntityType.AddProperty(
                "ResolvedAccountName",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("ResolvedAccountName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<ResolvedAccountName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 200,
                nullable: true);
            resolvedAccountName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required Guid covered by the non-unique index created below. No foreign key is
            // declared for it in this file, so it is only indexed here, not constrained.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<SchoolId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var ssnitNumber = runtimeEntityType.AddProperty(
                "SsnitNumber",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("SsnitNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<SsnitNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 50,
                nullable: true);
            ssnitNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Required Guid that CreateForeignKey1 finds by the name "StaffId" and turns into the
            // foreign key to Staff. Renaming it here without renaming it there makes FindProperty
            // return null, and the null-forgiving operator then lets that null reach
            // AddForeignKey.
            var staffId = runtimeEntityType.AddProperty(
                "StaffId",
                typeof(Guid),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("StaffId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<StaffId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            staffId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var tinNumber = runtimeEntityType.AddProperty(
                "TinNumber",
                typeof(string),
                propertyInfo: typeof(StaffPayrollProfile).GetProperty("TinNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffPayrollProfile).GetField("<TinNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 50,
                nullable: true);
            tinNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable, so a profile that has never been updated can hold null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone. CreateForeignKey1 looks up the Staff type's key through
            // its Id property in the same way, which is why the key must exist before that method
            // runs.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on SchoolId, so many profiles can share a school.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId });
            // Unique index on StaffId, so the table allows at most one profile per staff member.
            // Saving a second profile with the same StaffId fails in the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { staffId },
                unique: true);

            // The caller keeps this instance and passes it to CreateForeignKey1 as
            // declaringEntityType and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links this entity to Staff by pointing StaffId at Staff's Id key, then adds the Staff
        /// navigation on this side. Both entity types must already have their properties and keys
        /// from Create, otherwise the lookups below return null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required with cascade delete. Deleting a Staff row also deletes the profile that
            // references it, and a profile cannot be saved without a StaffId that matches an
            // existing Staff.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StaffId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);
            // onDependent: true puts the navigation on StaffPayrollProfile, the side that holds
            // StaffId. The navigation is read and written through its backing field, so the field
            // name must match the Staff auto-property.
            declaringEntityType.AddNavigation("Staff",
                runtimeForeignKey,
                onDependent: true,
                typeof(Staff),
                typeof(StaffPayrollProfile).GetProperty("Staff", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(StaffPayrollProfile).GetField("<Staff>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Applies the relational mapping for this entity type, then gives the Customize hook the
        /// last word. It takes the entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view name mean the entity is mapped only to the
            // table named below, not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // With no schema set, the table is resolved in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for this entity use the StaffPayrollProfiles table. A different
            // table name has to be changed here as well as in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "StaffPayrollProfiles");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Called after all annotations are set, so an implementation can override any of them.
            Customize(runtimeEntityType);
        }
        /// <summary>
        /// Partial method with no body here. If no other part of the class implements it, the call
        /// above compiles to nothing.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
