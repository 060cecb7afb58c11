/*
 * Builds the Entity Framework Core runtime metadata for the AssessAiPack entity: its nine
 * properties, their column facets, its primary key and its table mapping. Create registers the
 * entity type on a RuntimeModel, adds each property with the reflection handles EF uses to read
 * and write values, and makes Id the primary key. CreateAnnotations then attaches the relational
 * annotations, and it needs the entity type that Create returned, so Create runs first. Every
 * property is read and written through its auto-property backing field, and every property sets
 * the Npgsql value generation strategy to None.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute marks this class as working with Entity Framework Core internal API surface,
    /// which can change between EF releases.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessAiPackEntityType
    {
        /// <summary>
        /// Returns the entity type after adding all properties and the key to the model. The
        /// baseEntityType argument is passed straight to AddEntityType, so with the default null
        /// the type is registered as a root type. The BaseEntity members are therefore added here
        /// as ordinary properties of this type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // propertyCount 9 and keyCount 1 match the nine AddProperty calls and the single
            // AddKey call below. If a property or key is added or removed, these counts need to
            // change with it. sharedClrType false and propertyBag false mean one entity type per
            // CLR class, backed by a normal class rather than a dictionary.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessAiPack",
                typeof(global::RalleTo.Domain.Entities.AssessAiPack),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 9,
                propertyBag: false,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so they are looked up there.
            // A DeclaredOnly lookup on AssessAiPack would not find inherited members and would
            // return null.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means the PostgreSQL column gets no identity or serial behaviour, so
            // the key value comes from EF on insert and not from the database.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is never generated, so the value in the entity is what gets stored. An
            // entity that never sets it is saved with the sentinel value, year 1 at offset zero.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.Zero));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Credits is a non-nullable int with sentinel 0, so a pack created without setting it
            // stores 0.
            var Credits = runtimeEntityType.AddProperty(
                "Credits",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("Credits", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<Credits>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);
            Credits.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Both flags are non-nullable bools with sentinel false and no generation, so an unset
            // flag is stored as false.
            var IsActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            IsActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var IsHighlighted = runtimeEntityType.AddProperty(
                "IsHighlighted",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("IsHighlighted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<IsHighlighted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            IsHighlighted.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Name is required and limited to 60 characters. The limit becomes part of the column
            // type, so the database rejects a 61-character name instead of cutting it short. The
            // reference-type sentinel is null.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: null,
                maxLength: 60);
            Name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Precision 10 with scale 2 gives a numeric(10,2) column that holds at most 8 digits
            // before the decimal point. For example, 99999999.99 fits and 100000000.00 overflows.
            // PostgreSQL rounds extra fractional digits on storage, so 19.999 is saved as 20.00
            // and reads back differently from the value the entity held.
            var PriceMajor = runtimeEntityType.AddProperty(
                "PriceMajor",
                typeof(decimal),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("PriceMajor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<PriceMajor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: decimal.Zero,
                precision: 10,
                scale: 2);
            PriceMajor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SortOrder is a plain int with no generation or uniqueness rule here, so two packs
            // can share the same value. Any ordering by it needs a tie-breaker to be stable.
            var SortOrder = runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetProperty("SortOrder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiPack).GetField("<SortOrder>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);
            SortOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable property. It is declared as Nullable of
            // DateTimeOffset with a null sentinel, so null means never updated, and nothing in
            // this mapping fills it in.
            var UpdatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: null);
            UpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key consists only of the Id property created above, which is why keyCount is 1.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary is what allows the Throw after-save rule on Id to apply and
            // lets EF identify tracked instances by Id.
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping to an entity type already built by Create. Only
        /// TableName has a value, and the other five annotations are set to null explicitly.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the entity without a schema of its own, so the table is
            // resolved in whatever default schema applies at the model or connection level.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means rows are not read through a raw SQL definition.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and inserts for this entity target the AssessAiPacks table. Renaming it here
            // without a matching database change breaks every command for this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessAiPacks");
            // Null view name and view schema keep the entity mapped only to the table above, not
            // to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
