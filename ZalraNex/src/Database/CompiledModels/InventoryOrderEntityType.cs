/*
 * Describes the database mapping of the InventoryOrder entity to Entity Framework Core as a
 * runtime model, so the model does not have to be built by convention at startup. Create registers
 * the entity's 18 scalar properties, its primary key and its seven indexes on the given
 * RuntimeModel. The CreateForeignKeyN methods link it to other entity types and attach its four
 * navigations. CreateAnnotations maps it to the InventoryOrders table. The foreign key methods
 * look up properties by name on the RuntimeEntityType that Create returned, so Create must run
 * first on both the declaring and the principal entity types.
 */
namespace ZalraNex.Database.CompiledModels {
    /// <summary>
    /// The EntityFrameworkInternal attribute marks the class as internal EF Core infrastructure, so
    /// referencing it from application code draws an analyzer warning; the model-building code is
    /// what calls it.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class InventoryOrderEntityType
    {
        /// <summary>
        /// Builds the runtime entity type and returns it. Foreign keys and navigations are left to
        /// the CreateForeignKeyN methods, which can only run once the principal entity types also
        /// exist in the model. baseEntityType stays null here because the entity is registered with
        /// derivedTypesCount 0 and inherits only CLR members from BaseEntity, not a mapped base
        /// entity.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts must match what the rest of the class adds: 18 AddProperty calls in
            // Create, 4 AddNavigation calls and 5 AddForeignKey calls across the foreign key
            // methods, 7 AddIndex calls and 1 AddKey. If you add or remove a member, change its
            // count with it.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.InventoryOrder",
                typeof(global::RalleTo.Domain.Entities.InventoryOrder),
                baseEntityType,
                propertyCount: 18,
                navigationCount: 4,
                foreignKeyCount: 5,
                unnamedIndexCount: 7,
                keyCount: 1,
                derivedTypesCount: 0);

            // Id is declared on BaseEntity, so both the reflection lookup and DeclaredOnly point
            // at that type, not InventoryOrder. ValueGenerated.OnAdd means EF Core supplies a
            // value when an entity whose Id still equals the sentinel is added.
            // PropertySaveBehavior.Throw makes any change to Id after the entity has been saved
            // raise an exception instead of being persisted.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // Npgsql's strategy None gives the column no PostgreSQL identity or serial default, so
            // the Id value comes from EF Core's OnAdd generation and not from the database. Every
            // property below carries the same annotation for the same reason.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The sentinel is the DateTimeOffset equal to MinValue (year 1, zero offset), which EF
            // Core reads as "not set". CreatedAt has no nullable argument here, unlike the
            // nullable Guid and DateTimeOffset? properties below.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DispersalRecordId is a nullable Guid with no navigation in this class. Null means
            // the order has no such record. No access mode is passed, so the model-wide default
            // applies instead of PreferField.
            var dispersalRecordId = runtimeEntityType.AddProperty(
                "DispersalRecordId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("DispersalRecordId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<DispersalRecordId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            dispersalRecordId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is a plain DateTimeOffset, not nullable, so every order has one. The
            // single-column index registered below supports queries that filter or sort orders by
            // this timestamp.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("ExpiresAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<ExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // FulfilledAt, like PaidAt below, is nullable, so null stands for an order that has
            // not yet reached that stage.
            var fulfilledAt = runtimeEntityType.AddProperty(
                "FulfilledAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("FulfilledAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<FulfilledAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            fulfilledAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // FulfilledByUserId must stay nullable because its foreign key in CreateForeignKey1
            // uses DeleteBehavior.SetNull. Deleting the referenced SchoolUser sets this column to
            // null, which a non-nullable column could not hold.
            var fulfilledByUserId = runtimeEntityType.AddProperty(
                "FulfilledByUserId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("FulfilledByUserId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<FulfilledByUserId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            fulfilledByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var paidAt = runtimeEntityType.AddProperty(
                "PaidAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("PaidAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<PaidAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            paidAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ParentId is a required, non-nullable Guid. The foreign key in CreateForeignKey2 uses
            // Restrict, so a referenced Parent row cannot be deleted while an order still points
            // at it.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("ParentId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<ParentId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            parentId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Provider is stored as the PaymentProvider enum with no explicit converter given in
            // this call.
            var provider = runtimeEntityType.AddProperty(
                "Provider",
                typeof(global::RalleTo.Domain.Enums.PaymentProvider),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Provider", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Provider>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The sentinel is given as the store-side value 0 and not as an enum member, so EF
            // Core maps it back through the property's type mapping. The PaymentProvider value
            // that corresponds to store value 0 counts as "unset".
            provider.SetSentinelFromProviderValue(0);
            provider.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Quantity is an int whose sentinel is 0. A quantity of 0 therefore reads as "not set"
            // for value-generation purposes, although nothing here generates a value for it.
            var quantity = runtimeEntityType.AddProperty(
                "Quantity",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Quantity", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Quantity>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0);
            quantity.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // maxLength 50 limits the column, so a longer ReferenceNo fails when saved. Together
            // with SchoolId it forms the unique index below.
            var referenceNo = runtimeEntityType.AddProperty(
                "ReferenceNo",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("ReferenceNo", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<ReferenceNo>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 50);
            referenceNo.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is a required Guid. It has a foreign key (CreateForeignKey3) but no
            // navigation property, so the related school can be reached only through the key
            // value.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Status is stored as the InventoryOrderStatus enum and indexed together with SchoolId
            // below.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.InventoryOrderStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Status", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // As with Provider, store value 0 is the sentinel, so whichever InventoryOrderStatus
            // maps to 0 is treated as unset.
            status.SetSentinelFromProviderValue(0);
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // StudentId is required. The Restrict delete in CreateForeignKey4 blocks deleting a
            // Student who still has orders.
            var studentId = runtimeEntityType.AddProperty(
                "StudentId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("StudentId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<StudentId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            studentId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // TotalMinor is a long, so amounts are whole integers with no fractional part; 0L is
            // its sentinel.
            var totalMinor = runtimeEntityType.AddProperty(
                "TotalMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("TotalMinor", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<TotalMinor>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0L);
            totalMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UnitPriceMinorAtPurchase is also a long integer with sentinel 0L, stored on the
            // order itself and not read from the variant.
            var unitPriceMinorAtPurchase = runtimeEntityType.AddProperty(
                "UnitPriceMinorAtPurchase",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("UnitPriceMinorAtPurchase", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<UnitPriceMinorAtPurchase>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0L);
            unitPriceMinorAtPurchase.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity like Id and CreatedAt, but it is nullable, so null
            // marks a row that has never been updated.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // VariantId is required. Through CreateForeignKey5 it references an
            // InventoryItemVariant with Restrict delete, so a variant that still has orders cannot
            // be removed.
            var variantId = runtimeEntityType.AddProperty(
                "VariantId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("VariantId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<VariantId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            variantId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key has Id as its only property. The foreign key methods on other entity types
            // use FindKey on an Id-only key to target a principal in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Registering the key is not enough; SetPrimaryKey makes it the primary key that EF
            // Core uses for identity resolution and change tracking.
            runtimeEntityType.SetPrimaryKey(key);

            // The variable names index through index5 only distinguish the calls; the indexes are
            // unnamed, matching unnamedIndexCount 7.
            var index = runtimeEntityType.AddIndex(
                new[] { expiresAt });

            // Indexes on FulfilledByUserId, ParentId, StudentId and VariantId cover the columns of
            // four of the five foreign keys, so joins and delete checks on those relationships can
            // use an index.
            var index0 = runtimeEntityType.AddIndex(
                new[] { fulfilledByUserId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { parentId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { studentId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { variantId });

            // Unique on (SchoolId, ReferenceNo): two orders in different schools may share a
            // ReferenceNo such as "A-1", but a second "A-1" in the same school violates the index
            // when saved.
            var index4 = runtimeEntityType.AddIndex(
                new[] { schoolId, referenceNo },
                unique: true);

            // The composite index leads with SchoolId. It serves filters on school and status
            // together, and lookups on SchoolId alone can use its leading column, so SchoolId has
            // no separate index.
            var index5 = runtimeEntityType.AddIndex(
                new[] { schoolId, status });

            // The caller keeps this instance and passes it as declaringEntityType or
            // principalEntityType to the foreign key methods, and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// principalEntityType must be the SchoolUser entity type, already built, because the
        /// navigation below is typed SchoolUser and FindKey looks up its Id-only key. The !
        /// operators only silence nullability warnings. If either type is missing the property or
        /// the key, a null reaches AddForeignKey instead of failing here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // No required flag is passed, matching the nullable FulfilledByUserId. SetNull clears
            // the column when the referenced user is deleted, so the order survives without a
            // fulfiller.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FulfilledByUserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
            // onDependent true puts the FulfilledByUser navigation on the InventoryOrder side.
            // Access goes through the compiler's auto-property backing field
            // <FulfilledByUser>k__BackingField, so renaming the property or turning it into a
            // hand-written one breaks this lookup.
            declaringEntityType.AddNavigation("FulfilledByUser",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.SchoolUser),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("FulfilledByUser", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<FulfilledByUser>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ParentId to the Parent entity's Id. required true matches the non-nullable column,
        /// and Restrict makes deleting a Parent with existing orders fail instead of cascading.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);
            // Attaches the Parent navigation on the order side, using the same auto-property
            // backing-field lookup as the other navigations.
            declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Parent),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Parent", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Parent>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// The only relationship here without a navigation, and the only one with Cascade: deleting
        /// the principal row referenced by SchoolId also deletes all of that school's orders.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StudentId to the Student entity. Restrict together with required true means a
        /// Student's orders have to be removed or reassigned before the Student can be deleted.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StudentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);
            // Adds the Student navigation on the dependent side. It is resolved through the
            // auto-property backing field, like every other member here.
            declaringEntityType.AddNavigation("Student",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Student),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Student", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Student>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links VariantId to InventoryItemVariant's Id with Restrict, so a variant that has been
        /// ordered cannot be deleted while those orders exist.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey5(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("VariantId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);
            // The Variant navigation is typed InventoryItemVariant. principalEntityType must
            // therefore be that entity's runtime type, or the key lookup and the navigation type
            // disagree.
            declaringEntityType.AddNavigation("Variant",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.InventoryItemVariant),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetProperty("Variant", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.InventoryOrder).GetField("<Variant>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping annotations that tell EF Core which database object the
        /// entity reads from and writes to.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the entity is mapped
            // only to a table, not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table unqualified, so PostgreSQL resolves it through the
            // connection's search_path.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is given explicitly as InventoryOrders. Renaming the table requires
            // changing this string together with the database itself.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InventoryOrders");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
