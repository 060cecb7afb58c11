/*
 * Describes the PlatformNotification entity to Entity Framework Core as runtime metadata, without
 * building it from conventions. Create registers the entity type, adds its eight properties
 * through their auto-property backing fields, then declares the primary key and two indexes using
 * the property handles it kept. CreateAnnotations takes the entity type that Create returns and
 * maps it to the PlatformNotifications table. Id, CreatedAt and UpdatedAt belong to BaseEntity,
 * and the other five properties are declared on PlatformNotification itself.
 */
namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PlatformNotificationEntityType
    {
        /// <summary>
        /// Returns the configured entity type. The locals id, createdAt and dedupeKey are kept only
        /// because the key and indexes at the end need those property objects. The other properties
        /// are added and annotated in one chained expression.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts are 8 properties, 2 unnamed indexes and 1 key, matching the calls below.
            // If you add or remove a property, index or key, change these counts in the same edit.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.PlatformNotification",
                typeof(global::RalleTo.Domain.Entities.PlatformNotification),
                baseEntityType,
                propertyCount: 8,
                unnamedIndexCount: 2,
                keyCount: 1);

            // The reflection lookups use DeclaredOnly, so they must name the type that declares
            // each member. For Id that is BaseEntity, not PlatformNotification. PreferField makes
            // EF read and write the backing field rather than the property accessors.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // NpgsqlValueGenerationStrategy.None means no identity or serial column is set up for
            // Id. The same annotation is repeated on every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no valueGenerated argument, so EF Core does not fill it in. Whatever
            // value the entity carries when saved is written, including the default sentinel
            // value. Save after saving lets later updates change it.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)),
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DedupeKey is the only string property that may be null. It is capped at 200
            // characters and has a unique index, added at the end of Create. PostgreSQL treats
            // NULLs as distinct in a unique index by default. So two notifications with no
            // DedupeKey can both be stored, but a second row with the same non-null key fails when
            // inserted.
            var dedupeKey = runtimeEntityType.AddProperty(
                "DedupeKey",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetProperty("DedupeKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetField("<DedupeKey>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 200);
            dedupeKey.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Kind is required and limited to 50 characters in the model. The property handle is
            // not kept because no key or index refers to it.
            runtimeEntityType.AddProperty(
                "Kind",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetField("<Kind>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 50).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Message is required and allows up to 1000 characters. This is the largest length
            // limit on the entity.
            runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetProperty("Message", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetField("<Message>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 1000).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RelatedEntityId is a nullable Guid. No navigation or foreign key is declared for it
            // in this type, so EF treats it as a plain column whose value it does not check
            // against another table.
            runtimeEntityType.AddProperty(
                "RelatedEntityId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetProperty("RelatedEntityId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetField("<RelatedEntityId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Title is required and limited to 200 characters, the same limit as DedupeKey.
            runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetProperty("Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PlatformNotification).GetField("<Title>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 200).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is inherited from BaseEntity and is nullable, unlike CreatedAt. A row that
            // has never been updated can therefore hold no value. EF Core does not generate it, so
            // the entity's own code must set it.
            runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is made from the single Id property and then promoted to primary key. AddKey
            // alone only registers an alternate key. Without SetPrimaryKey, the entity would have
            // no primary key for tracking or updates.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on CreatedAt, so many notifications may share the same timestamp.
            // It is unnamed, which is why it counts toward unnamedIndexCount above.
            var index = runtimeEntityType.AddIndex(
                new[] { createdAt });

            // The unique index on DedupeKey enforces the rule that a given non-null key appears
            // only once in the table. Remove unique: true and duplicates would be accepted
            // silently.
            var index0 = runtimeEntityType.AddIndex(
                new[] { dedupeKey },
                unique: true);

            // The caller receives the entity type with properties, key and indexes in place. The
            // table mapping is still absent until CreateAnnotations runs on it.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational mapping annotations to the entity type produced by Create. It sets a
        /// table name and gives the function, schema, query and view slots a null value.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null FunctionName, together with the null SqlQuery and ViewName below, means the
            // entity is not mapped to a database function, a raw SQL query or a view. The table is
            // the only source for reading and writing it.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema lets the table resolve through the connection's default PostgreSQL
            // schema rather than a fixed one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for PlatformNotification use this exact table name. It must match
            // the name the database schema actually has.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PlatformNotifications");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A null ViewSchema pairs with the null ViewName above: there is no view mapping, so
            // no view schema is needed.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
