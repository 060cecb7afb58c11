/*
 * Describes to Entity Framework Core how the RalleTo.Domain.Entities.AssessBookingDiscountOffer
 * class maps to the database, building its runtime metadata by hand instead of by reflection-based
 * model building. Create registers the five scalar properties, the primary key on Id and a unique
 * index on the DiscountId and OfferId pair. CreateForeignKey1 runs afterwards with the
 * AssessBookingDiscount entity type and wires the required, cascading link plus navigations on
 * both sides. CreateAnnotations maps the type to its table. Create must run first, because
 * CreateForeignKey1 finds DiscountId by name on the type Create builds.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as Entity Framework Core internal surface that application code is not meant
    /// to call directly.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssessBookingDiscountOfferEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType match what this class adds: five properties, one key,
        /// one unnamed index, and the single foreign key and dependent-side navigation added in
        /// CreateForeignKey1.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessBookingDiscountOffer",
                typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer),
                baseEntityType,
                propertyCount: 5,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id is declared on BaseEntity, so reflection targets BaseEntity; with DeclaredOnly
            // the lookup would not find it on the derived type. ValueGenerated.OnAdd lets EF
            // supply a key on insert, and PropertySaveBehavior.Throw makes changing Id after it is
            // saved an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // A strategy of None stops Npgsql from setting up identity or serial generation for
            // the column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt uses ValueGenerated.Never, so EF neither expects nor reads a database-made
            // value, and whatever the entity holds at insert is written.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DiscountId is declared on the entity itself and becomes the dependent column of the
            // foreign key built in CreateForeignKey1.
            var discountId = runtimeEntityType.AddProperty(
                "DiscountId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetProperty("DiscountId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetField("<DiscountId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            discountId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OfferId is a plain required Guid here; no relationship for it is set up by the code
            // in this class.
            var offerId = runtimeEntityType.AddProperty(
                "OfferId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetProperty("OfferId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetField("<OfferId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            offerId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only one of the five properties registered as nullable, so its
            // column accepts null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone, which is also the key whose value Throw protects from
            // change after saving.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique over the pair, so the same OfferId can be linked to the same DiscountId only
            // once; inserting a duplicate pair is rejected by the database.
            var index = runtimeEntityType.AddIndex(
                new[] { discountId, offerId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Both lookups use the null-forgiving operator, so they assume the declaring type has
        /// DiscountId and the principal has a key on exactly its Id property.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting an AssessBookingDiscount also deletes its offer rows, and
            // required means every row must reference an existing discount.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DiscountId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            // Discount sits on the dependent side; the flags include NonPublic so the property and
            // its auto-property backing field are found even if not public.
            var discount = declaringEntityType.AddNavigation("Discount",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessBookingDiscount),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetProperty("Discount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscountOffer).GetField("<Discount>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Offers is the inverse collection on AssessBookingDiscount, typed as ICollection of
            // offers, letting EF fix up both ends when either side is loaded or changed.
            var inverse = principalEntityType.AddNavigation("Offers",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::RalleTo.Domain.Entities.AssessBookingDiscountOffer>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscount).GetProperty("Offers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingDiscount).GetField("<Offers>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Called separately from Create to set the relational mapping for the entity type.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the type is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the default schema used by the connection.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the type is read from its table, not from raw SQL.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name here is what EF uses in generated SQL for this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessBookingDiscountOffers");
            // A null view name means the type is not mapped to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view mapped, the view schema is null as well.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
