/*
 * Builds Entity Framework Core runtime metadata for the AssessLoginCode entity and maps it to a
 * PostgreSQL table through the Npgsql provider. Create registers the type on a RuntimeModel and
 * adds eight scalar properties, each bound by reflection to its auto-property backing field. It
 * then defines the primary key on Id and two non-unique indexes. CreateAnnotations adds the
 * relational settings, including the table name, to an entity type such as the one Create returns.
 * Properties are added before the key and indexes because those take the property objects as
 * arguments.
 */
using System;

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute marks the class as EF Core internal infrastructure, so referencing it from
    /// application code draws an analyzer warning.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessLoginCodeEntityType
    {
        /// <summary>
        /// baseEntityType is passed straight to AddEntityType; with null, AssessLoginCode is
        /// registered with no EF base type, even though three of its properties are declared on the
        /// CLR class BaseEntity.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // These counts presize the type's storage and match what follows: eight AddProperty
            // calls, no foreign keys, two AddIndex calls and one AddKey. Adding or removing a
            // mapped member means changing them too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessLoginCode",
                typeof(RalleTo.Domain.Entities.AssessLoginCode),
                baseEntityType,
                propertyCount: 8,
                foreignKeyCount: 0,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity because DeclaredOnly finds
            // only members declared on the exact type given. PreferField makes EF read and write
            // the backing field directly, bypassing any setter. OnAdd lets EF supply a value when
            // an inserted entity still holds the sentinel. Throw on afterSave makes any change to
            // Id after saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // Strategy None keeps Npgsql from mapping this key as an identity or serial column, so
            // no database sequence produces its values.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // With no valueGenerated argument, EF never generates AccountId, so the caller must
            // set it, and unlike Id it may change after saving. No foreign key is declared, so
            // nothing in this model ties the value to another table.
            var accountId = runtimeEntityType.AddProperty(
                "AccountId",
                typeof(System.Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetProperty("AccountId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetField("<AccountId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            accountId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CodeHash is a non-nullable string limited to 64 characters, so the database rejects
            // longer values when saving. No sentinel is given because an unset string is null.
            var codeHash = runtimeEntityType.AddProperty(
                "CodeHash",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetProperty("CodeHash", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetField("<CodeHash>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 64);
            codeHash.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The sentinel is default(DateTimeOffset). With ValueGenerated.Never, EF fills nothing
            // in, so an entity saved without CreatedAt set stores that minimum timestamp rather
            // than the insert time.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(System.DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt follows the same rules as CreatedAt and must be set by the caller. The
            // index added below lets range filters on it use an index.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(System.DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetProperty("ExpiresAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetField("<ExpiresAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // FailedAttempts is a plain int with sentinel 0, so a new row starts at zero unless
            // the caller sets it. EF writes whatever count the entity holds, and the database does
            // no increment of its own.
            var failedAttempts = runtimeEntityType.AddProperty(
                "FailedAttempts",
                typeof(int),
                propertyInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetProperty("FailedAttempts", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetField("<FailedAttempts>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);
            failedAttempts.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable, so a null value is stored as-is and no sentinel applies. EF
            // never sets it, so code that changes an entity must assign it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UsedAt, like UpdatedAt, stays null until code assigns it; EF neither fills it in nor
            // clears it.
            var usedAt = runtimeEntityType.AddProperty(
                "UsedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetProperty("UsedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.AssessLoginCode).GetField("<UsedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            usedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The only key consists of Id alone, matching keyCount: 1.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // SetPrimaryKey takes a key object that already exists on the type, so it has to
            // follow AddKey.
            runtimeEntityType.SetPrimaryKey(key);

            // Because this index is non-unique, one AccountId may have several rows. A null name
            // leaves the database index name to EF's default naming.
            var index = runtimeEntityType.AddIndex(
                new[] { accountId },
                name: null,
                unique: false);

            // The second unnamed index, on ExpiresAt, is also non-unique, so several rows may
            // share the same expiry time.
            var index0 = runtimeEntityType.AddIndex(
                new[] { expiresAt },
                name: null,
                unique: false);

            // The returned type carries its properties, key and indexes but no table mapping yet;
            // CreateAnnotations supplies that.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational annotations that decide which database object the entity maps to. Of
        /// the six, only the table name gets a value.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the entity is read
            // from and written to the table. No table-valued function, raw SQL query or view is
            // involved.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema rather than in a
            // named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Every query and save for this entity targets this table name, so changing it here
            // redirects them all.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessLoginCodes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
