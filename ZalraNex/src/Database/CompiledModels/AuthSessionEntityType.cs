/*
 * Builds the Entity Framework Core runtime metadata for the AuthSession entity and maps it to the
 * PostgreSQL table AuthSessions. Create registers the type on a RuntimeModel, adds its 18 scalar
 * properties, sets Id as the primary key and declares six indexes, then returns the type.
 * CreateAnnotations takes that returned type and attaches the relational mapping: a table name and
 * null for schema, view, function and SQL query. Both methods write only to the model passed in
 * and keep no state of their own.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as part of EF Core's internal surface, so application code should not call
    /// it directly; it is reached through the model that owns this entity type.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AuthSessionEntityType
    {
        /// <summary>
        /// Returns the new entity type after adding properties, key and indexes in that order,
        /// since AddKey and AddIndex need the property objects that the AddProperty calls return. A
        /// non-null baseEntityType would make AuthSession a derived type in an inheritance mapping.
        /// The call only adds metadata and touches no database.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here must match the calls below: 18 AddProperty calls, 6 AddIndex
            // calls without names and 1 AddKey call. Adding or removing a property or index means
            // updating these numbers too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AuthSession",
                typeof(global::RalleTo.Domain.Entities.AuthSession),
                baseEntityType,
                propertyCount: 18,
                unnamedIndexCount: 6,
                keyCount: 1);

            // Id is declared on BaseEntity rather than AuthSession, so both reflection lookups
            // target BaseEntity. With DeclaredOnly, searching AuthSession would return null for
            // inherited members. PreferField makes EF read and write the auto-property's backing
            // field directly, skipping any setter logic. The Guid.Empty sentinel together with
            // ValueGenerated.OnAdd means an entity added with Id still equal to Guid.Empty gets a
            // generated key. An entity added with any other Guid keeps that value. Throw after
            // save makes EF raise an error if a tracked entity's key is changed once saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // Strategy None tells the Npgsql provider to use no identity or serial column for Id,
            // so the database does not produce the key value.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Client is optional and capped at 20 characters. That cap becomes the column length
            // in the relational mapping, so longer strings cannot be stored.
            var client = runtimeEntityType.AddProperty(
                "Client",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("Client", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<Client>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 20);
            client.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt comes from BaseEntity like Id. Its sentinel equals
            // default(DateTimeOffset), which is year 1, midnight, zero offset. Because
            // ValueGenerated is Never, EF does not fill this in. The value in the entity is
            // written as is, even when it is still the default.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.FromTicks(0L)),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DeviceName, and likewise IpAddress, Location and UserAgent further down, is nullable
            // and has no maxLength, so the column length is unbounded.
            var deviceName = runtimeEntityType.AddProperty(
                "DeviceName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("DeviceName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<DeviceName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            deviceName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is a non-nullable DateTimeOffset, so every row carries an expiry. It is
            // indexed separately below, which supports range filters such as finding rows whose
            // ExpiresAt is before a given time.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("ExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<ExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.FromTicks(0L)),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ImpersonatedByPlatformAdminId is an optional Guid, and null is its unset value.
            // Create declares no foreign key or navigation for it, so this metadata does not link
            // it to another table.
            var impersonatedByPlatformAdminId = runtimeEntityType.AddProperty(
                "ImpersonatedByPlatformAdminId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("ImpersonatedByPlatformAdminId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<ImpersonatedByPlatformAdminId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            impersonatedByPlatformAdminId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IpAddress is an optional string with no length limit.
            var ipAddress = runtimeEntityType.AddProperty(
                "IpAddress",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("IpAddress", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<IpAddress>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            ipAddress.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsPersistent is a required bool whose sentinel is false. A session created without
            // setting it is stored as false.
            var isPersistent = runtimeEntityType.AddProperty(
                "IsPersistent",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("IsPersistent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<IsPersistent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            isPersistent.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Location is optional and unbounded, like DeviceName.
            var location = runtimeEntityType.AddProperty(
                "Location",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("Location", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<Location>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            location.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PreviousRefreshTokenHash shares the 64-character limit of RefreshTokenHash and
            // TokenHash, so any value copied between these columns fits. Its index below is not
            // unique, so several rows may hold the same value.
            var previousRefreshTokenHash = runtimeEntityType.AddProperty(
                "PreviousRefreshTokenHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("PreviousRefreshTokenHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<PreviousRefreshTokenHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 64);
            previousRefreshTokenHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PreviousRefreshValidUntil is a nullable DateTimeOffset with no index declared in
            // this method.
            var previousRefreshValidUntil = runtimeEntityType.AddProperty(
                "PreviousRefreshValidUntil",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("PreviousRefreshValidUntil", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<PreviousRefreshValidUntil>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            previousRefreshValidUntil.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RefreshExpiresAt is nullable, separate from the required ExpiresAt. It has its own
            // non-unique index below.
            var refreshExpiresAt = runtimeEntityType.AddProperty(
                "RefreshExpiresAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("RefreshExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<RefreshExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            refreshExpiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RefreshTokenHash is optional here, but its filtered unique index below rejects two
            // rows with the same non-null value.
            var refreshTokenHash = runtimeEntityType.AddProperty(
                "RefreshTokenHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("RefreshTokenHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<RefreshTokenHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 64);
            refreshTokenHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Scheme is one of only two required strings, the other being TokenHash, and is capped
            // at 50 characters. It is the second column of the composite index with UserId.
            var scheme = runtimeEntityType.AddProperty(
                "Scheme",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("Scheme", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<Scheme>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 50);
            scheme.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // TokenHash is required and capped at 64 characters. Its unique index below has no
            // filter, so no two rows may share a TokenHash.
            var tokenHash = runtimeEntityType.AddProperty(
                "TokenHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("TokenHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<TokenHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 64);
            tokenHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity and is nullable, so a row that has never been
            // changed can hold null here. EF does not generate it, because ValueGenerated is
            // Never.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UserAgent is an optional, unbounded string.
            var userAgent = runtimeEntityType.AddProperty(
                "UserAgent",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("UserAgent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<UserAgent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            userAgent.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UserId is required and uses Guid.Empty as its sentinel. Because ValueGenerated is
            // Never, a session saved with UserId left at Guid.Empty is written with that value
            // rather than rejected. No foreign key is declared for it in this method.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AuthSession).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            userId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key has a single column, Id. SetPrimaryKey must come after AddKey
            // because it takes the key object that AddKey returns.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on ExpiresAt alone.
            var index = runtimeEntityType.AddIndex(
                new[] { expiresAt });

            // Non-unique index on PreviousRefreshTokenHash, for matching a presented value against
            // this column without a full scan.
            var index0 = runtimeEntityType.AddIndex(
                new[] { previousRefreshTokenHash });

            // Non-unique index on RefreshExpiresAt; rows where it is null are still indexed, since
            // no filter is set.
            var index1 = runtimeEntityType.AddIndex(
                new[] { refreshExpiresAt });

            // Unique index on RefreshTokenHash, narrowed by the filter below so the uniqueness
            // rule applies only to rows that have a value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { refreshTokenHash },
                unique: true);
            // Limits the unique index to rows where RefreshTokenHash is set. For example, two
            // sessions both holding null are allowed, but two holding the same 64-character hash
            // make the insert or update fail. The quoted name must match the actual column name,
            // because quoted identifiers in PostgreSQL are case-sensitive; renaming the column
            // means changing this text too.
            index2.AddAnnotation("Relational:Filter", "\"RefreshTokenHash\" IS NOT NULL");

            // Unique index on TokenHash with no filter, matching the column being non-nullable.
            var index3 = runtimeEntityType.AddIndex(
                new[] { tokenHash },
                unique: true);

            // Composite index with UserId first and Scheme second. Column order matters: it can
            // serve queries on UserId alone or on UserId and Scheme together, but not on Scheme
            // alone.
            var index4 = runtimeEntityType.AddIndex(
                new[] { userId, scheme });

            // The caller receives the type with properties, key and indexes in place; the table
            // mapping is still missing until CreateAnnotations is applied to it.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational annotations on the type that Create returned; it reads and changes
        /// nothing else.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view mapping leave the table named below as the
            // entity's only mapping target.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table name is not qualified, so the database's default
            // schema applies.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the AuthSessions table; renaming the table means
            // changing this string as well.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AuthSessions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
