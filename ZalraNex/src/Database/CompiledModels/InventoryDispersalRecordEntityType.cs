#pragma warning disable 219, 219, 219

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as Entity Framework Core internal API, which EF Core's analyzers report when
    /// application code references it. The class holds no state: every member is a static method
    /// that works on the RuntimeEntityType passed in or returned.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class InventoryDispersalRecordEntityType
    {
        /// <summary>
        /// Registers the entity type on the given model and returns it. baseEntityType stays null
        /// unless the caller passes one, and sharedClrType false with propertyBag false means the
        /// type is backed by its own CLR class rather than a dictionary. Properties are added with
        /// Id first and then in alphabetical order of name. Each local is reused further down for
        /// the key and indexes, so renaming or removing a property means updating those references
        /// as well.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts are capacity hints for the type's internal collections and match what
            // this class adds: 16 properties below, 5 navigations and 6 foreign keys from
            // CreateForeignKey1 to CreateForeignKey6, 8 indexes and 1 key. Keep them in step when
            // members are added or removed.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.InventoryDispersalRecord",
                typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 16,
                navigationCount: 5,
                foreignKeyCount: 6,
                unnamedIndexCount: 8,
                keyCount: 1);

            // Id is declared on BaseEntity, so both reflection lookups use that class; with
            // DeclaredOnly they would return null on InventoryDispersalRecord.
            // ValueGenerated.OnAdd lets EF Core supply an Id when a new entity still holds the
            // sentinel value. afterSaveBehavior Throw makes EF Core throw if a tracked entity's Id
            // is changed once it has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // Strategy None asks Npgsql for no identity or serial column on Id. The same
            // annotation is repeated on every property here and only records that this Npgsql
            // mechanism is not used for any of them.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BatchId is an optional nullable Guid with its own index below, but none of the six
            // foreign keys in this class uses it. As far as this metadata goes, its value is not
            // tied to any other table.
            var batchId = runtimeEntityType.AddProperty(
                "BatchId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("BatchId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<BatchId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            batchId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt, like Id and UpdatedAt, is read and written through BaseEntity's backing
            // field. Its ValueGenerated is Never, so EF Core neither fills nor refreshes it.
            // Whatever the entity holds is written, and an instance that never set it stores the
            // sentinel shown here, year 1 with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IssuedAt is required and, like CreatedAt, never generated, so the code that creates
            // a record has to assign it. It is the only timestamp with an index of its own below,
            // which supports filters and ordering on issue time.
            var issuedAt = runtimeEntityType.AddProperty(
                "IssuedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("IssuedAt", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<IssuedAt>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            issuedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This optional Guid is the column that CreateForeignKey1 ties to the principal's Id,
            // with the IssuedByUser navigation typed SchoolUser. The property has to stay nullable
            // for that link's SetNull delete behaviour to be able to clear it.
            var issuedByUserId = runtimeEntityType.AddProperty(
                "IssuedByUserId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("IssuedByUserId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<IssuedByUserId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            issuedByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional text with maxLength 500. EF Core does not shorten or reject longer strings
            // when saving, so an over-long value shows up as a database error wherever the column
            // carries that limit.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(global::System.String),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("Notes", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<Notes>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            notes.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Quantity is a required Int32 whose sentinel 0 is the int default. It is never
            // generated and no database default is configured on it here, so 0 is inserted like
            // any other number. No sign or range rule is stored in this metadata, so negative
            // values pass as far as the model is concerned.
            var quantity = runtimeEntityType.AddProperty(
                "Quantity",
                typeof(global::System.Int32),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("Quantity", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<Quantity>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: 0,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            quantity.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is the first of three optional recipient Guids, each with its own index and a
            // SetNull foreign key (CreateForeignKey2 for this one). The metadata enforces neither
            // that exactly one of the three is set nor that the one set agrees with RecipientType.
            var recipientApplicationId = runtimeEntityType.AddProperty(
                "RecipientApplicationId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientApplicationId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientApplicationId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            recipientApplicationId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional recipient Guid linked through CreateForeignKey3 to the principal's Id, with
            // the RecipientStaff navigation typed Staff; deleting that principal clears the value
            // rather than the record.
            var recipientStaffId = runtimeEntityType.AddProperty(
                "RecipientStaffId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientStaffId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientStaffId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            recipientStaffId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional recipient Guid linked through CreateForeignKey4 to the principal's Id, with
            // the RecipientStudent navigation typed Student; like the other two recipient columns,
            // it is indexed and cleared on delete of its principal.
            var recipientStudentId = runtimeEntityType.AddProperty(
                "RecipientStudentId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientStudentId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientStudentId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            recipientStudentId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required enum property. No sentinel argument is passed to AddProperty because the
            // sentinel is set on the next line in its stored form.
            var recipientType = runtimeEntityType.AddProperty(
                "RecipientType",
                typeof(global::RalleTo.Domain.Enums.InventoryDispersalRecipientType),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientType>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given as the provider value 0 and converted back through the
            // property's value conversion. The enum member stored as 0 is therefore the one EF
            // Core compares against as the unset value.
            recipientType.SetSentinelFromProviderValue(0);
            recipientType.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional string limited to 200 characters. There is no index and no unique
            // constraint on it here, so two records can carry the same Reference.
            var reference = runtimeEntityType.AddProperty(
                "Reference",
                typeof(global::System.String),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("Reference", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<Reference>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 200,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            reference.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is a required Guid that is never generated, so the caller must assign it
            // before saving. CreateForeignKey5 links it to the principal's Id with Cascade and no
            // navigation, and it is the leading column of the composite (SchoolId, VariantId)
            // index.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("SchoolId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable Int64, so an unknown cost is stored as null rather than 0. The 64-bit type
            // holds larger values than Int32, and no scale or currency is kept in this metadata.
            var unitCostAtIssueMinor = runtimeEntityType.AddProperty(
                "UnitCostAtIssueMinor",
                typeof(global::System.Nullable<global::System.Int64>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("UnitCostAtIssueMinor", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<UnitCostAtIssueMinor>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            unitCostAtIssueMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity and is nullable, so a row that was never updated can
            // hold null. With ValueGenerated.Never, nothing in this model stamps it on change;
            // code that modifies a record has to assign it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // VariantId is a required Guid behind the Variant navigation from CreateForeignKey6.
            // Because that link is Cascade, deleting the variant row also deletes every dispersal
            // record that refers to it.
            var variantId = runtimeEntityType.AddProperty(
                "VariantId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("VariantId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<VariantId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            variantId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Id alone forms the only key. SetPrimaryKey then receives the key object just added
            // to this same type, so the two calls stay in this order.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Every AddIndex here passes name null, so the database index name comes from EF
            // Core's naming convention, and unique false allows any number of rows per value. This
            // index supports lookups by BatchId.
            var index = runtimeEntityType.AddIndex(
                new[] { batchId },
                name: null,
                unique: false);

            // Index on IssuedAt alone, for range filters or ordering by issue time that do not
            // involve the other indexed columns.
            var index0 = runtimeEntityType.AddIndex(
                new[] { issuedAt },
                name: null,
                unique: false);

            // The single-column indexes on the four optional foreign key columns let lookups by
            // issuer or recipient find matching rows directly. They also help when a principal is
            // deleted and the referencing rows must be found to set them to null. PostgreSQL
            // B-tree indexes include null entries, so unset values are indexed too.
            var index1 = runtimeEntityType.AddIndex(
                new[] { issuedByUserId },
                name: null,
                unique: false);

            var index2 = runtimeEntityType.AddIndex(
                new[] { recipientApplicationId },
                name: null,
                unique: false);

            var index3 = runtimeEntityType.AddIndex(
                new[] { recipientStaffId },
                name: null,
                unique: false);

            var index4 = runtimeEntityType.AddIndex(
                new[] { recipientStudentId },
                name: null,
                unique: false);

            // VariantId gets its own index because the composite index below leads with SchoolId
            // and does not help queries that filter on VariantId alone.
            var index5 = runtimeEntityType.AddIndex(
                new[] { variantId },
                name: null,
                unique: false);

            // Composite index ordered SchoolId then VariantId. A filter on SchoolId = s and
            // VariantId = v uses both columns, and a filter on SchoolId = s alone uses the leading
            // column, so it also covers SchoolId-only lookups and no separate SchoolId index is
            // added.
            var index6 = runtimeEntityType.AddIndex(
                new[] { schoolId, variantId },
                name: null,
                unique: false);

            // The returned type is what the caller passes as declaringEntityType to the
            // CreateForeignKey methods and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the optional link from IssuedByUserId to the principal's Id key, plus the
        /// IssuedByUser navigation typed SchoolUser on this entity. The ! operators only silence
        /// nullable warnings. If the property or key is absent, null reaches AddForeignKey rather
        /// than being caught here, so both entity types must be fully built first.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // SetNull with required false means that when a tracked principal is deleted, EF Core
            // sets IssuedByUserId to null on loaded records and keeps the records instead of
            // deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("IssuedByUserId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // onDependent true places the navigation on this entity, pointing at the principal; no
            // inverse collection is added on the principal in this method. PreferField makes EF
            // Core fill the auto-property's backing field directly rather than calling a setter.
            var navigation = declaringEntityType.AddNavigation("IssuedByUser",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.SchoolUser),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("IssuedByUser", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<IssuedByUser>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links RecipientApplicationId to the principal's Id and adds the RecipientApplication
        /// navigation typed AdmissionApplication. It follows the same optional SetNull pattern as
        /// CreateForeignKey1, so deleting the principal clears the link and keeps the dispersal
        /// record.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RecipientApplicationId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            var navigation = declaringEntityType.AddNavigation("RecipientApplication",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AdmissionApplication),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientApplication", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientApplication>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links RecipientStaffId to the principal's Id and adds the RecipientStaff navigation
        /// typed Staff, optional and SetNull like the other recipient links.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RecipientStaffId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            var navigation = declaringEntityType.AddNavigation("RecipientStaff",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Staff),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientStaff", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientStaff>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links RecipientStudentId to the principal's Id and adds the RecipientStudent navigation
        /// typed Student, optional and SetNull like the other recipient links.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RecipientStudentId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            var navigation = declaringEntityType.AddNavigation("RecipientStudent",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Student),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("RecipientStudent", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<RecipientStudent>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Required link from SchoolId to the principal's Id with Cascade, so deleting the
        /// principal row deletes every record that refers to it. No navigation is added here,
        /// unlike the other five links, so code reaches this relationship only through the SchoolId
        /// value.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey5(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Required Cascade link from VariantId to the principal's Id, plus the Variant navigation
        /// typed InventoryItemVariant. With required true, each record is expected to refer to an
        /// existing principal row, and removing that row removes its records.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey6(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("VariantId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            var navigation = declaringEntityType.AddNavigation("Variant",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.InventoryItemVariant),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetProperty("Variant", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryDispersalRecord).GetField("<Variant>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to a plain table. Only TableName has a value, and the function, schema,
        /// SQL query, view and view schema annotations are null, so EF Core reads and writes this
        /// entity through the InventoryDispersalRecords table. It reads nothing added by the other
        /// methods.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table name is used unqualified, so PostgreSQL resolves it
            // through the connection's search_path.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "InventoryDispersalRecords");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
