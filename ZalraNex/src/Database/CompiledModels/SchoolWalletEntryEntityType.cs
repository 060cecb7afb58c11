#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the type as Entity Framework Core internal API, so the analyzer warns about uses
    /// outside EF Core itself.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SchoolWalletEntryEntityType
    {
        /// <summary>
        /// Builds the entity type in a fixed order: properties first, then the key and indexes that
        /// point at those property objects. It returns the type so the foreign key and annotations
        /// can be attached later; baseEntityType stays null unless a parent type in the hierarchy
        /// is passed in.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this file adds: 11 AddProperty calls, one key, two unnamed
            // indexes, and the single foreign key and navigation added in CreateForeignKey1. Keep
            // them in step when members are added or removed.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolWalletEntry",
                typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry),
                baseEntityType,
                propertyCount: 11,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so their reflection lookups
            // target BaseEntity; with DeclaredOnly, looking them up on SchoolWalletEntry would
            // find nothing. Id gets a value on insert, and afterSaveBehavior Throw makes
            // SaveChanges throw if Id is changed on a row that is already saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None asks Npgsql for no identity or serial column, so the database does not
            // create this value.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PreferField makes EF read and write the auto-property's backing field directly, so
            // any logic in the property accessor is bypassed. The property is a non-nullable long
            // with no value generation, so the application supplies it.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("AmountMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<AmountMinor>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Stored as a non-nullable long beside AmountMinor, with the same field access;
            // nothing here ties the two values together.
            var balanceAfterMinor = runtimeEntityType.AddProperty(
                "BalanceAfterMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("BalanceAfterMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<BalanceAfterMinor>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: 0L);
            balanceAfterMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means EF never fills CreatedAt, so every insert carries
            // whatever the entity holds. An entity left at the default DateTimeOffset (year 1,
            // zero offset) is stored with that value.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Description is required here because nullable is not set, and it is capped at 500
            // characters in the column type.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 500);
            description.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The enum is stored through a string provider type in a column of at most 20
            // characters, so each member name written must fit that length.
            var direction = runtimeEntityType.AddProperty(
                "Direction",
                typeof(global::RalleTo.Domain.Enums.WalletEntryDirection),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("Direction", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<Direction>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is the enum member that converts to the stored string "Credit", not a
            // numeric zero; EF compares against it when deciding whether Direction was set.
            direction.SetSentinelFromProviderValue("Credit");
            direction.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IdempotencyKey is a required string of at most 200 characters and is the column of
            // the unique index below.
            var idempotencyKey = runtimeEntityType.AddProperty(
                "IdempotencyKey",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("IdempotencyKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<IdempotencyKey>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 200);
            idempotencyKey.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Reason is also stored as text, with a limit of 30 characters for its member names.
            var reason = runtimeEntityType.AddProperty(
                "Reason",
                typeof(global::RalleTo.Domain.Enums.WalletEntryReason),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("Reason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<Reason>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 30,
                providerPropertyType: typeof(string));
            // As with Direction, the sentinel is given as the stored string and converted back to
            // the matching enum member.
            reason.SetSentinelFromProviderValue("FeePayment");
            reason.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ReferenceId is nullable and has no sentinel, so a null value is stored as a database
            // NULL.
            var referenceId = runtimeEntityType.AddProperty(
                "ReferenceId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("ReferenceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<ReferenceId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            referenceId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is never generated and is the dependent column of the required foreign key
            // to School, so it must hold the Id of a school that exists.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable, so an entry that has not been updated can keep NULL here.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The single-column primary key on Id is also the key EF uses to track entity
            // identity.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique on IdempotencyKey alone: inserting two entries with the key "k1", even for
            // different schools, makes the second insert fail with a unique-constraint error from
            // the database.
            var index = runtimeEntityType.AddIndex(
                new[] { idempotencyKey },
                unique: true);

            // Column order matters: SchoolId leads and CreatedAt follows, so the index serves
            // lookups by school, optionally narrowed or ordered by time. A filter on CreatedAt
            // alone cannot use the leading column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { schoolId, createdAt },
                unique: false);

            // The type is returned without foreign keys or table annotations; those come from the
            // other two methods.
            return runtimeEntityType;
        }

        /// <summary>
        /// Requires the SchoolWalletEntry type already built by Create and a School type that has
        /// Id as a key. FindProperty and FindKey locate those members by name, so renaming either
        /// side breaks this lookup.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a School also deletes its wallet entries, and required: true
            // means an entry cannot exist without a school.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Its backing field is used during materialization.
            var school = declaringEntityType.AddNavigation("School",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.School),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetProperty("School", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolWalletEntry).GetField("<School>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                eagerLoaded: false);

            // The caller receives the foreign key; the School navigation is already attached to
            // it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets only relational annotations. The null values leave the type unmapped to any schema,
        /// view, function or raw SQL query, so the table name is the only mapping target.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means rows are not read from a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema puts no explicit schema on the table, so the connection's default
            // schema applies.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means rows come from the table and not from a custom query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the table every read and write of SchoolWalletEntry uses; renaming it here
            // without changing the database breaks those statements.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolWalletEntries");
            // With no view name, the table mapped above is the source for queries.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A view schema has effect only with a view name, and both are null here.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
