#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssessAccountEntityType
    {
        /// <summary>
        /// A null baseEntityType means the entity has no base type in the model. The counts passed
        /// to AddEntityType match what the body adds: seven properties, one key and one unnamed
        /// index, with no navigations or foreign keys. Keep these counts in step whenever a
        /// property, key or index is added or removed below.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The name string is the entity's full CLR name in the RalleTo.Domain.Entities
            // namespace. It is the identity the model uses for this type, not the table name.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessAccount",
                typeof(global::RalleTo.Domain.Entities.AssessAccount),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 7,
                navigationCount: 0,
                skipNavigationCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1,
                derivedTypesCount: 0);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity with DeclaredOnly, so they
            // must be declared on BaseEntity itself and not on a subclass. PreferField makes EF
            // read and write the auto-property backing field directly, bypassing the setter. Throw
            // as the after-save behaviour means that changing the key of an entity that is already
            // saved fails on SaveChanges. OnAdd means a value is produced when the row is
            // inserted.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means Npgsql gives this column no identity or serial behaviour. Each
            // property below carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means EF always writes whatever the field holds, so an account
            // created without setting this flag is stored as false.
            var codeLoginEnabled = runtimeEntityType.AddProperty(
                "CodeLoginEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetProperty("CodeLoginEnabled", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetField("<CodeLoginEnabled>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            codeLoginEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is never generated, so the application must set it before insert.
            // Otherwise the sentinel value shown, year 1 with a zero offset, is written to the
            // column.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The nullable argument is omitted, so Email is registered as non-nullable. maxLength
            // 256 caps the column length, so longer addresses are rejected by the database on
            // save.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetProperty("Email", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                maxLength: 256);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Like CodeLoginEnabled, this is a plain non-nullable flag that EF copies from the
            // field on every insert and update.
            var passwordChangeRequired = runtimeEntityType.AddProperty(
                "PasswordChangeRequired",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetProperty("PasswordChangeRequired", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetField("<PasswordChangeRequired>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            passwordChangeRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // No maxLength is given, so the hash column has no length limit in the model. Like
            // Email, it is non-nullable because the nullable argument is omitted.
            var passwordHash = runtimeEntityType.AddProperty(
                "PasswordHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetProperty("PasswordHash", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAccount).GetField("<PasswordHash>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            passwordHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable property, so a row can carry no update time at all.
            // No valueGenerated argument is passed, which leaves generation at EF's default.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key has a single column, Id. SetPrimaryKey then makes that key the table's
            // primary key, which is why Id's save behaviour forbids changing it after save.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The unique index on Email means no two AssessAccount rows can share an address. An
            // insert or update that would duplicate one fails in the database. With the name left
            // null, the index name comes from convention.
            var index = runtimeEntityType.AddIndex(
                new[] { email },
                name: null,
                unique: true);

            // The caller keeps this instance and passes it to CreateAnnotations once all entity
            // types exist.
            return runtimeEntityType;
        }

        /// <summary>
        /// Nulling out the function, SQL query, view and view-schema annotations leaves the table
        /// as the entity's only relational mapping. A null schema means the database's default
        /// schema is used.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the physical table that queries and inserts for AssessAccount target.
            // Renaming it here without a matching migration would point EF at a table that does
            // not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessAccounts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
