/*
 * Describes to EF Core how StatusPageComponent is stored in a PostgreSQL table through the Npgsql
 * provider. Create registers the entity type in the RuntimeModel it is given. It then adds
 * fourteen scalar properties with their column limits, nullability, sentinels and save behaviours,
 * then a Guid primary key and two indexes, and returns the type. CreateAnnotations then attaches
 * the relational mapping (table name, with no schema, view, function or SQL query) to an existing
 * entity type, such as the one Create returned. The class holds no state of its own; everything it
 * builds lives in the RuntimeModel passed in.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Both attributes only affect analyzers and tooling. CA1811 would otherwise flag the static
    /// methods, since nothing in this file calls them. EntityFrameworkInternal marks the class as
    /// EF Core internal surface rather than application API.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class StatusPageComponentEntityType
    {
        /// <summary>
        /// The steps run in a fixed order: entity type, then properties, then key, then indexes.
        /// AddKey and AddIndex take the property objects returned by AddProperty, not names, so
        /// every property must exist before the key or index that uses it. When baseEntityType is
        /// left null, StatusPageComponent is a root type. Id, CreatedAt and UpdatedAt, though
        /// declared on BaseEntity, are added here as ordinary properties of this type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts match what the rest of Create adds: 14 AddProperty calls, 0 foreign keys,
            // 1 key and 2 indexes created without a name. Adding or removing a property, key or
            // index below means changing the matching count here. sharedClrType false ties this
            // CLR type to a single entity type. A null indexerPropertyInfo means no property is
            // reached through an indexer.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StatusPageComponent",
                typeof(global::RalleTo.Domain.Entities.StatusPageComponent),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 14,
                foreignKeyCount: 0,
                unnamedIndexCount: 2,
                keyCount: 1,
                namedIndexCount: 0);

            // Id is looked up on BaseEntity because DeclaredOnly limits reflection to members
            // declared on the queried type itself; asking StatusPageComponent for it would return
            // null. The empty Type[] selects the parameterless property rather than an indexer.
            // PreferField makes EF Core read and write the auto-property backing field directly,
            // found by its exact name, so renaming Id or replacing the auto-property with a
            // hand-written one breaks this lookup.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None tells the Npgsql provider not to turn this column into an identity or
            // serial column. The same annotation follows each property below. For Id, combined
            // with ValueGenerated.OnAdd and the default Guid as sentinel, an entity added with Id
            // still equal to default(Guid) is given a value by EF Core rather than by the
            // database. afterSaveBehavior Throw makes changing Id on an already saved entity fail
            // at SaveChanges.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The enum is stored as text: providerPropertyType string means the value passes
            // through a converter to a string. maxLength 30 caps that string, so an enum member
            // whose string form is longer than 30 characters could not be stored. The property is
            // non-nullable and never generated, so the column is NOT NULL and receives exactly
            // what the entity's field holds.
            var computedStatus = runtimeEntityType.AddProperty(
                "ComputedStatus",
                typeof(global::RalleTo.Domain.Enums.StatusComponentStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ComputedStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ComputedStatus>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 30,
                providerPropertyType: typeof(string));
            // The sentinel is given in provider form and converted back through the property's
            // converter. The enum value that converts to "Operational" is therefore the one EF
            // Core treats as unset for this property. This string has to remain a value the
            // converter accepts.
            computedStatus.SetSentinelFromProviderValue("Operational");
            computedStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable text up to 100 characters. It is the only column of the unique index built
            // near the end of Create, so two rows cannot share the same non-null value.
            var computedStatusKey = runtimeEntityType.AddProperty(
                "ComputedStatusKey",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ComputedStatusKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ComputedStatusKey>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 100);
            computedStatusKey.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable timestamp with offset and no sentinel; null already serves as its unset
            // value. EF Core never generates it, so the stored value changes only when the
            // entity's field does.
            var computedStatusUpdatedAt = runtimeEntityType.AddProperty(
                "ComputedStatusUpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ComputedStatusUpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ComputedStatusUpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            computedStatusUpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is declared on BaseEntity, hence the lookup there with DeclaredOnly. Its
            // sentinel is default(DateTimeOffset): year 1, midnight, zero offset. With
            // ValueGenerated.Never, EF Core writes whatever the field holds at save time,
            // including that minimum value if nothing assigned it.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional text capped at 500 characters. Unlike Name, it may be null in the column.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 500);
            description.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Non-nullable int whose sentinel 0 is also the CLR default, so EF Core cannot
            // distinguish an explicit 0 from a value never set. DisplayOrder is the second column
            // of the composite index with IsActive.
            var displayOrder = runtimeEntityType.AddProperty(
                "DisplayOrder",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("DisplayOrder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<DisplayOrder>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);
            displayOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The sentinel false equals the CLR default for bool, so a component created without
            // touching IsActive is stored as false. This column leads the composite index built
            // after the unique one.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable timestamp with offset and no sentinel, written as-is on every save.
            var manualOverrideExpiresAt = runtimeEntityType.AddProperty(
                "ManualOverrideExpiresAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ManualOverrideExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ManualOverrideExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            manualOverrideExpiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable Guid kept as a plain column. The model defines no foreign key or navigation
            // over it (foreignKeyCount is 0), so EF Core does not relate it to any other entity or
            // load anything through it.
            var manualOverrideSetByPlatformAdminId = runtimeEntityType.AddProperty(
                "ManualOverrideSetByPlatformAdminId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ManualOverrideSetByPlatformAdminId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ManualOverrideSetByPlatformAdminId>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            manualOverrideSetByPlatformAdminId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ManualStatusOverride uses the same enum, string storage and 30-character cap as
            // ComputedStatus. It is nullable and has no sentinel, so a row can hold no value here
            // at all.
            var manualStatusOverride = runtimeEntityType.AddProperty(
                "ManualStatusOverride",
                typeof(global::RalleTo.Domain.Enums.StatusComponentStatus?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("ManualStatusOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<ManualStatusOverride>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 30,
                providerPropertyType: typeof(string));
            manualStatusOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required text of at most 100 characters. nullable false makes the column NOT NULL,
            // so a row with a null Name is rejected when saved.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 100);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable int with no sentinel; null and 0 are stored as distinct values.
            var staleAfterMinutes = runtimeEntityType.AddProperty(
                "StaleAfterMinutes",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetProperty("StaleAfterMinutes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusPageComponent).GetField("<StaleAfterMinutes>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            staleAfterMinutes.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is declared on BaseEntity like Id and CreatedAt. It is nullable and never
            // generated, so it stays null in the row until the entity's field is given a value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance, null, null, new global::System.Type[] {}, null),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key wraps the id property object created above. SetPrimaryKey then makes that
            // key the primary one. A key has to exist in the entity type before it can be
            // promoted.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique over ComputedStatusKey alone. PostgreSQL unique indexes treat nulls as
            // distinct by default. For example, rows with keys "a", null and null are all
            // accepted, while a second "a" is rejected.
            var index = runtimeEntityType.AddIndex(
                new[] { computedStatusKey },
                name: null,
                unique: true);

            // Non-unique composite index with IsActive first and DisplayOrder second. The database
            // can use it for lookups on IsActive, or on IsActive together with DisplayOrder, such
            // as listing active components in display order. A lookup on DisplayOrder alone does
            // not match its leading column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { isActive, displayOrder });

            // Returning the type lets a caller pass it on, for example to CreateAnnotations, which
            // needs an existing RuntimeEntityType.
            return runtimeEntityType;
        }

        /// <summary>
        /// Only relational annotations are added here; nothing is read from the properties, keys or
        /// indexes. The method can therefore run at any point after the entity type exists.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null FunctionName, SqlQuery, ViewName and ViewSchema entries mean the type maps
            // to none of those. That leaves the table as its only mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema rather than a
            // named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Changing this name changes the table every query and save targets, and the database
            // table has to carry the same name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "StatusPageComponents");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
