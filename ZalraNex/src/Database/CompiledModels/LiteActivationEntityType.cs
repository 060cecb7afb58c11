/*
 * Builds Entity Framework Core runtime metadata for the LiteActivation entity. Create registers
 * the type with the RuntimeModel, adds its ten mapped properties, sets a primary key on Id and a
 * non-unique index on LicenceId plus InstallationId, then returns the type. CreateAnnotations
 * attaches the relational annotations that map that type to the LiteActivations table, so it needs
 * the instance Create returned. Properties inherited from BaseEntity are bound through
 * BaseEntity's reflection members, and the others through LiteActivation's.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class LiteActivationEntityType
    {
        /// <summary>
        /// With baseEntityType left null, LiteActivation is registered as a root type, and
        /// derivedTypesCount of 0 says nothing inherits from it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts size the type's metadata collections and agree with the code below: ten
            // AddProperty calls, one key, one unnamed index, and no navigations, complex
            // properties or foreign keys. Adding or removing a property means changing
            // propertyCount too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.LiteActivation",
                typeof(global::RalleTo.Domain.Entities.LiteActivation),
                baseEntityType,
                derivedTypesCount: 0,
                propertyCount: 10,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1);

            // The lookup uses BaseEntity because Id is declared there; with DeclaredOnly, the same
            // lookup on LiteActivation would find nothing. PreferField makes EF read and write the
            // compiler-generated backing field directly instead of the accessors. With OnAdd and a
            // Guid.Empty sentinel, an Id still equal to Guid.Empty when the entity is added counts
            // as unset and gets a generated value, while any other Guid is kept. Throw makes
            // changing Id after a save raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None means Npgsql creates no identity or serial column for this property; every
            // property below carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The maxLength of 32 gives a length-bounded text column, so a longer AppVersion is
            // rejected when saved; null is allowed.
            var appVersion = runtimeEntityType.AddProperty(
                "AppVersion",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("AppVersion", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<AppVersion>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 32);
            appVersion.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Never means EF never generates CreatedAt, so the caller must set it. The sentinel is
            // default(DateTimeOffset): year 1 with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Nullable, so null is stored when no deactivation time is set.
            var deactivatedAt = runtimeEntityType.AddProperty(
                "DeactivatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("DeactivatedAt", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<DeactivatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            deactivatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Holds up to 128 characters and may be null.
            var fingerprintHash = runtimeEntityType.AddProperty(
                "FingerprintHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("FingerprintHash", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<FingerprintHash>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 128);
            fingerprintHash.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No value generation is declared, so the Guid the entity holds is written as it
            // stands, including Guid.Empty.
            var installationId = runtimeEntityType.AddProperty(
                "InstallationId",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("InstallationId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<InstallationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            installationId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The sentinel is false, the CLR default for bool, and no value is generated.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("IsActive", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<IsActive>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Not nullable and never generated, so a LastCheckInAt left unset is stored as
            // default(DateTimeOffset), the same value as the sentinel.
            var lastCheckInAt = runtimeEntityType.AddProperty(
                "LastCheckInAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("LastCheckInAt", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<LastCheckInAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            lastCheckInAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The type declares no foreign key, so this model places no relationship constraint on
            // LicenceId.
            var licenceId = runtimeEntityType.AddProperty(
                "LicenceId",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetProperty("LicenceId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteActivation).GetField("<LicenceId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            licenceId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Declared on BaseEntity like Id and CreatedAt, and nullable, so a row that was never
            // updated can hold null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key has one column, Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order matters: LicenceId leads, so lookups on LicenceId alone or on both
            // columns can use the index. Because it is not unique, the same licence and
            // installation pair may appear in more than one row.
            var index = runtimeEntityType.AddIndex(
                new[] { licenceId, installationId },
                unique: false);

            // The returned type is what CreateAnnotations expects as its argument.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations to an entity type already built by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations leave the type mapped to none of
            // these, so the table name below is its only mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema sets no explicit schema, so the model's default schema applies.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows of this entity are read from and written to the LiteActivations table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "LiteActivations");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
