/*
 * Builds the Entity Framework Core runtime metadata that maps the AssessBookingOfferImage entity
 * to PostgreSQL through Npgsql. Create registers the entity's six scalar properties, its primary
 * key and one index. CreateForeignKey1 then links the entity to AssessBookingOffer and adds a
 * navigation on each side. CreateAnnotations attaches the relational table mapping.
 * CreateForeignKey1 looks up properties and keys by name, so Create must already have run for both
 * this entity and AssessBookingOffer.
 */
namespace ZalraNex.Database.CompiledModels
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using RalleTo.Domain.Entities;
    using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

    [EntityFrameworkInternal]
    public class AssessBookingOfferImageEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts describe what gets attached to this type: six properties, one key and one
            // unnamed index here, plus one foreign key and the Offer navigation in
            // CreateForeignKey1. The Images navigation does not count here because it belongs to
            // the principal type.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessBookingOfferImage",
                typeof(AssessBookingOfferImage),
                baseEntityType,
                propertyCount: 6,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are found on BaseEntity with DeclaredOnly, so they must
            // stay declared on BaseEntity itself. The field names are the compiler's auto-property
            // backing fields, so turning them into hand-written properties makes the lookup return
            // null. PropertySaveBehavior.Throw makes EF refuse any change to Id once the row has
            // been saved.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // With no Npgsql generation strategy, the column is not an identity or serial column,
            // so the OnAdd value for Id is not produced by the database through identity.
            iD.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // OfferId is the foreign key column that CreateForeignKey1 later finds by this exact
            // name, so renaming it here means renaming it there too.
            var offerId = runtimeEntityType.AddProperty(
                "OfferId",
                typeof(Guid),
                propertyInfo: typeof(AssessBookingOfferImage).GetProperty("OfferId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssessBookingOfferImage).GetField("<OfferId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            offerId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var sortOrder = runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(AssessBookingOfferImage).GetProperty("SortOrder", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssessBookingOfferImage).GetField("<SortOrder>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            sortOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable DateTimeOffset here, so a row that has never been
            // updated can store null. CreatedAt, in contrast, always holds a value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A maxLength of 500 bounds the Url column, so longer strings fail at the database.
            var url = runtimeEntityType.AddProperty(
                "Url",
                typeof(string),
                propertyInfo: typeof(AssessBookingOfferImage).GetProperty("Url", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssessBookingOfferImage).GetField("<Url>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 500);
            url.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var key = runtimeEntityType.AddKey(
                new[] { iD });
            runtimeEntityType.SetPrimaryKey(key);

            // The index has no unique flag, so two images of one offer may share a SortOrder.
            // Because OfferId comes first, the index serves lookups by offer alone as well as
            // ordered reads of one offer's images.
            var index = runtimeEntityType.AddIndex(
                new[] { offerId, sortOrder });

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Both lookups end in a null-forgiving operator. If Create has not yet added OfferId
            // to this type, or Id as the key of the principal type, a null reaches AddForeignKey.
            // Required plus Cascade means every image needs an existing offer, and deleting an
            // offer deletes its images.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OfferId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Offer is the reference from an image to its owning offer. With eagerLoaded set to
            // false, a query leaves it unloaded unless it is included explicitly.
            var offer = declaringEntityType.AddNavigation("Offer",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssessBookingOffer),
                propertyInfo: typeof(AssessBookingOfferImage).GetProperty("Offer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssessBookingOfferImage).GetField("<Offer>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                eagerLoaded: false);

            // Images is the collection side on AssessBookingOffer and is read through that type's
            // backing field, so it depends on AssessBookingOffer keeping an auto-property named
            // Images.
            var images = principalEntityType.AddNavigation("Images",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<AssessBookingOfferImage>),
                propertyInfo: typeof(AssessBookingOffer).GetProperty("Images", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssessBookingOffer).GetField("<Images>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view name leave the entity mapped only to the
            // table named below. A null schema leaves the table in the connection's default
            // schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessBookingOfferImages");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
