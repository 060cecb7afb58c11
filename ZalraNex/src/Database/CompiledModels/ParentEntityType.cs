/*
 * Describes to Entity Framework Core, in ready-built runtime form, how the Parent domain class
 * maps to a PostgreSQL table, so the model need not be built from configuration at startup. Create
 * registers the entity type on a RuntimeModel with its eleven scalar properties, a Guid primary
 * key and two unique indexes. CreateAnnotations is then applied to that same RuntimeEntityType to
 * attach table-level mapping and hand off to an optional Customize hook. The counts passed to
 * AddEntityType must stay in step with the properties, keys and indexes added below them.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class ParentEntityType
    {
        /// <summary>
        /// Builds the entity type and returns it to the caller. baseEntityType stays null unless
        /// the caller passes one; Parent is registered with no foreign keys, so it has no
        /// relationships here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts are sizing hints that must match what is added below. Tallying them gives
            // eleven AddProperty calls, one AddKey and two AddIndex calls with name null, so
            // adding or removing a property or index means updating these numbers.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Parent",
                typeof(global::RalleTo.Domain.Entities.Parent),
                baseEntityType,
                propertyCount: 11,
                foreignKeyCount: 0,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity rather than Parent, because
            // DeclaredOnly restricts reflection to members declared directly on the named type. An
            // inherited property would not be found if it were asked for on Parent. The backing
            // field lets EF Core set values without calling the property setter.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None tells Npgsql to create no database-side identity or sequence for this
            // column. Any value generated on add therefore comes from EF Core itself when the
            // property still holds its sentinel. Because afterSaveBehavior is Throw, changing Id
            // on a tracked entity that is already saved fails at SaveChanges.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Actor is a non-nullable string because nullable is not set, so it maps to a required
            // column limited to 200 characters.
            var actor = runtimeEntityType.AddProperty(
                "Actor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("Actor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<Actor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200);
            actor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The sentinel equals default(DateTimeOffset), year 1 at offset zero. EF Core reads a
            // property that still holds this value as unset, and CreatedAt has no value
            // generation, so whatever the entity holds is written as is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Email is the only optional contact column. Its maximum length is 256, while Name,
            // Actor and PasswordHash are limited to 200.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // False is the sentinel for this bool and for IsPasswordEnabled, matching the default
            // value of bool.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var isPasswordEnabled = runtimeEntityType.AddProperty(
                "IsPasswordEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("IsPasswordEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<IsPasswordEnabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false);
            isPasswordEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PasswordHash is nullable, so a parent row can be stored with no hash at all,
            // alongside the separate IsPasswordEnabled flag.
            var passwordHash = runtimeEntityType.AddProperty(
                "PasswordHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("PasswordHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<PasswordHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            passwordHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PhoneNumber is required and capped at 20 characters. Its unique index further down
            // has no filter, so every row needs a distinct phone number.
            var phoneNumber = runtimeEntityType.AddProperty(
                "PhoneNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("PhoneNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<PhoneNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20);
            phoneNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Source is stored through its enum type. No converter is given here, so its stored
            // form is whatever the provider maps the enum to.
            var source = runtimeEntityType.AddProperty(
                "Source",
                typeof(global::RalleTo.Domain.Enums.ParentSource),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Parent).GetField("<Source>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The sentinel is set from the provider-side value 0 rather than from an enum member.
            // The enum value whose stored form is 0 is the one treated as unset.
            source.SetSentinelFromProviderValue(0);
            source.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is a Nullable<DateTimeOffset> and is marked nullable, so a row that was
            // never updated can hold NULL.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A key is built from the single Id property and then made the primary key. Both steps
            // are needed, because AddKey alone only registers an alternate key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A unique index with no name lets EF Core derive the database index name from its
            // naming convention.
            var index = runtimeEntityType.AddIndex(
                new[] { email },
                name: null,
                unique: true);
            // The filter makes the index partial, so uniqueness is only checked among rows whose
            // Email is not NULL. For example, two parents with Email NULL are both accepted, but
            // two parents sharing the same non-null address are rejected.
            index.AddAnnotation("Relational:Filter", "\"Email\" IS NOT NULL");

            // The phone number index is unique but has no Relational:Filter annotation, so it
            // covers every row in the table.
            var index0 = runtimeEntityType.AddIndex(
                new[] { phoneNumber },
                name: null,
                unique: true);

            // The type is returned without its table annotations. Those are attached only when
            // CreateAnnotations is run on this same object.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational mapping for the type built by Create. It runs Customize last, so a
        /// customization can read or replace any annotation set above it.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The function, schema, SQL query and view annotations are explicitly null. This
            // leaves only the table name in effect, so the entity maps to a plain table in the
            // default schema rather than to a view, function or raw query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is Parents, which differs from the class name Parent. Queries and
            // migrations must use this name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Parents");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize is a partial method with no body shown here. If no other part of the class
            // implements it, C# removes this call entirely.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// A partial void method may be implemented in another part of this partial class to adjust
        /// the entity type after the standard annotations have been applied.
        /// </summary>
        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
