/*
 * Describes to Entity Framework Core how the TwoFactorCredential entity maps onto a PostgreSQL
 * table, as prebuilt runtime metadata. Create registers the entity on a RuntimeModel, adds its ten
 * scalar properties, makes Id the primary key and adds a unique index over Scheme and OwnerId.
 * CreateAnnotations then attaches the relational mapping to a table. Inside Create, the property
 * objects must exist before the key and index that reference them. Id, CreatedAt and UpdatedAt
 * bind to BaseEntity's members; the other seven bind to TwoFactorCredential's own.
 */
namespace ZalraNex.Database.CompiledModels
{
    using RalleTo.Domain.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using System;

    /// <summary>
    /// The attribute is EF Core's marker for internal infrastructure, so these members are meant
    /// for model-building code rather than application logic.
    /// </summary>
    [EntityFrameworkInternal]
    public class TwoFactorCredentialEntityType
    {
        /// <summary>
        /// With the default null baseEntityType the entity has no EF base type, so the members it
        /// inherits in C# from BaseEntity are mapped as ordinary columns of this one table.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts presize the entity's collections and must match what follows: ten
            // AddProperty calls, one index added with a null name, and one key. Adding or removing
            // a property, index or key means updating the matching count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.TwoFactorCredential",
                typeof(TwoFactorCredential),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 10,
                complexPropertyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Each property binds both the public property and its auto-property backing field,
            // and PreferField makes EF read and write the field directly. DeclaredOnly means the
            // lookup only succeeds on the class that declares the member, which is why BaseEntity
            // is named here. With OnAdd, an Id equal to the sentinel counts as unset and gets a
            // value when the entity is inserted. Because afterSaveBehavior is Throw, changing Id
            // on an entity that has already been saved makes SaveChanges throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Every property gets this annotation, which tells Npgsql to use no identity or serial
            // strategy for the column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means EF never fills CreatedAt in. If entity code leaves it
            // unassigned, default(DateTimeOffset) is written, which is exactly this sentinel.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Properties with nothing else to configure are annotated in a chained call and not
            // kept. Those held in locals are either reused by the key or index, or configured in
            // more than one statement.
            runtimeEntityType.AddProperty(
                "Enabled",
                typeof(bool),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("Enabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<Enabled>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false).AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Marked nullable, so the column accepts NULL and an entity can be saved with no
            // EnabledAt.
            runtimeEntityType.AddProperty(
                "EnabledAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("EnabledAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<EnabledAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null).AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Only a plain non-null Guid column in this type. It is kept in a local because it is
            // the second column of the unique index below.
            var ownerId = runtimeEntityType.AddProperty(
                "OwnerId",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("OwnerId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<OwnerId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            ownerId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The property itself is non-nullable even though its sentinel is null; the array's
            // contents are described by the element type set next.
            var recoveryCodeHashes = runtimeEntityType.AddProperty(
                "RecoveryCodeHashes",
                typeof(string[]),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("RecoveryCodeHashes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<RecoveryCodeHashes>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            // This makes the property a primitive collection of strings. The false marks each
            // element as non-nullable, and the remaining nulls leave the other element settings
            // unspecified. Npgsql stores such collections as PostgreSQL arrays.
            recoveryCodeHashes.SetElementType(typeof(string), false, null, null, null, null);
            recoveryCodeHashes.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required is a boolean column like Enabled, with false as its sentinel. Like every
            // other column here it is plain data that EF never generates.
            runtimeEntityType.AddProperty(
                "Required",
                typeof(bool),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("Required", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<Required>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false).AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // maxLength 50 caps the column's length at 50 characters. Scheme is held in a local
            // because it leads the unique index.
            var scheme = runtimeEntityType.AddProperty(
                "Scheme",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("Scheme", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<Scheme>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 50);
            scheme.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable and capped at 1000 characters. It is mapped as a plain string, and nothing
            // in this metadata transforms the value on its way to or from the column.
            runtimeEntityType.AddProperty(
                "SecretEncrypted",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetProperty("SecretEncrypted", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.TwoFactorCredential).GetField("<SecretEncrypted>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 1000).AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Like CreatedAt this comes from BaseEntity and is never generated, but it is
            // nullable, so a row can be saved with no UpdatedAt value.
            runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null).AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key covers Id alone. Calling SetPrimaryKey afterwards is what makes it the
            // primary key rather than just an alternate key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Because it is unique over Scheme then OwnerId, each owner can have at most one
            // credential per scheme. For example, two rows with the same OwnerId and both with
            // Scheme "totp" would violate the index, while the same OwnerId with different schemes
            // is allowed. The null name leaves the database index name to EF's naming convention.
            var index = runtimeEntityType.AddIndex(
                new[] { scheme, ownerId },
                name: null,
                unique: true);

            // The caller gets back the configured entity type, which is the kind of argument
            // CreateAnnotations takes.
            return runtimeEntityType;
        }

        /// <summary>
        /// Annotates an entity type such as the one Create returns, mapping it to one table and to
        /// no function, SQL query or view. The table name is the only non-null value set here.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema instead of a named
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the actual table name used in SQL. Renaming it here, without matching the
            // database, breaks every query against this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "TwoFactorCredentials");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
