/*
 * Describes the AssessHandoffCode entity to Entity Framework Core as runtime metadata for the
 * Npgsql (PostgreSQL) provider. Create registers the entity type with seven properties, a primary
 * key on Id, a unique index on CodeHash and a plain index on ExpiresAt, and returns the new type.
 * CreateAnnotations then maps that type to the AssessHandoffCodes table. CreateAnnotations takes
 * the entity type that Create returns, so it can only run after it. Id, CreatedAt and UpdatedAt
 * are read from BaseEntity, and the other four properties are read from AssessHandoffCode itself.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessHandoffCodeEntityType
    {
        /// <summary>
        /// A null baseEntityType makes this a root entity type. The propertyCount,
        /// unnamedIndexCount and keyCount values declared up front match the seven AddProperty
        /// calls, the two AddIndex calls and the one AddKey call below, so keep them in step when
        /// members are added or removed.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessHandoffCode",
                typeof(global::RalleTo.Domain.Entities.AssessHandoffCode),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 7,
                unnamedIndexCount: 2,
                keyCount: 1);

            // PreferField makes EF read and write the auto-property's backing field directly,
            // bypassing the Id setter. ValueGenerated.OnAdd lets EF supply a key when an entity is
            // added while Id still equals the sentinel. PropertySaveBehavior.Throw after save
            // makes any change to Id on an already saved entity throw instead of being written.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy stops the Npgsql provider from treating this column as an identity
            // or serial column. The same annotation is repeated on every property below.
            iD.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This property is required and never generated, so whatever Guid the entity holds is
            // written as is. Unlike Id, it may be changed and saved again after the first save.
            var assessOrgUserId = runtimeEntityType.AddProperty(
                "AssessOrgUserId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetProperty("AssessOrgUserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetField("<AssessOrgUserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            assessOrgUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The 64-character limit is the column length EF uses for this string. Because no
            // nullable argument is passed here, nullability falls to the AddProperty default.
            var codeHash = runtimeEntityType.AddProperty(
                "CodeHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetProperty("CodeHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetField("<CodeHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                maxLength: 64);
            codeHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is declared on BaseEntity and marked ValueGenerated.Never, so EF does not
            // fill it. The timestamp has to be set on the entity before saving, or the sentinel
            // value is what gets stored.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is required and taken from the entity unchanged. It is the column indexed
            // by index0 below.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetProperty("ExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetField("<ExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is a nullable value, so null is a valid stored state. No save behaviours
            // or value generation are given, so it falls to the AddProperty defaults.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UsedAt is nullable like UpdatedAt and falls to the same defaults, but it is declared
            // on AssessHandoffCode rather than on BaseEntity.
            var usedAt = runtimeEntityType.AddProperty(
                "UsedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetProperty("UsedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessHandoffCode).GetField("<UsedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            usedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key holds only iD, so Id alone identifies a row, and SetPrimaryKey promotes that
            // key to the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { iD });
            runtimeEntityType.SetPrimaryKey(key);

            // Because this index is unique, saving a second row whose CodeHash equals an existing
            // one fails in the database when SaveChanges runs. No name is passed, so it counts
            // toward unnamedIndexCount.
            var index = runtimeEntityType.AddIndex(
                new[] { codeHash },
                unique: true);

            // This second unnamed index is not unique, so many rows may share an expiry time. It
            // backs queries that filter or sort on ExpiresAt.
            var index0 = runtimeEntityType.AddIndex(
                new[] { expiresAt });

            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational mapping on the entity type returned by Create, so the type is mapped
        /// to a table and not to a view, function or raw SQL query.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, like the null SQL query and view annotations after it, records
            // that the entity is not mapped to that kind of source.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema rather than a
            // named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All reads and writes for AssessHandoffCode go to this table name, so changing it
            // here without changing the database breaks queries against it.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessHandoffCodes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
