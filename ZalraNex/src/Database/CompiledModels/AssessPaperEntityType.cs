/*
 * Describes the AssessPaper entity to EF Core's runtime model. Create registers the type, its
 * sixteen scalar properties, a primary key on Id and an index on OrganizationId, and returns the
 * type. CreateForeignKey1 then ties OrganizationId to the Id key of the principal type and adds
 * the Organization navigation, and CreateAnnotations maps the type to the AssessPapers table.
 * Create must run before CreateForeignKey1, because the latter looks up OrganizationId on the type
 * Create has already built. The lengths, nullability, concurrency token and Kind default set here
 * are what EF checks and turns into SQL at run time.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Enums;
using RalleTo.Domain.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as EF Core internal API, so referencing it from application code raises EF's
    /// analyzer warning.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssessPaperEntityType
    {
        /// <summary>
        /// Returns the registered type so the caller can pass it on to CreateForeignKey1 and
        /// CreateAnnotations. baseEntityType stays null unless the caller supplies an inheritance
        /// parent.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the type's member collections and are kept in step with the calls
            // below: sixteen AddProperty calls, one key, one unnamed index and one foreign key.
            // Adding a column here means raising propertyCount as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessPaper",
                typeof(AssessPaper),
                baseEntityType,
                propertyCount: 16,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                namedIndexCount: 0,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity because DeclaredOnly finds
            // only members declared on the searched type, so the same lookup on AssessPaper would
            // return null. fieldInfo names the auto-property's backing field, which EF reads and
            // writes directly instead of going through the setter. With OnAdd, EF supplies an Id
            // when an entity is added while Id is still at its sentinel. With afterSaveBehavior
            // Throw, changing Id on a saved entity makes SaveChanges throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None means no identity column or serial sequence for this property. Every property
            // in this type gets the same annotation, so no column here is numbered by the
            // database.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // maxLength becomes the column's character varying limit. A longer message fails at
            // the database when it is saved.
            var completionMessage = runtimeEntityType.AddProperty(
                "CompletionMessage",
                typeof(string),
                propertyInfo: typeof(AssessPaper).GetProperty("CompletionMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<CompletionMessage>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 1000);
            completionMessage.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreatedAt is ValueGenerated.Never, so nothing fills it on insert. Whatever value the
            // entity holds is written, which is default(DateTimeOffset) if the application never
            // sets it.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No foreign key in this type uses CreatedByUserId or LastEditedByUserId. Both are
            // stored as plain nullable columns, with no navigation and no referential check
            // declared here.
            var createdByUserId = runtimeEntityType.AddProperty(
                "CreatedByUserId",
                typeof(Guid?),
                propertyInfo: typeof(AssessPaper).GetProperty("CreatedByUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<CreatedByUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            createdByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(AssessPaper).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 1000);
            description.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The URL column allows at most 500 characters, half the limit of the message and
            // description columns.
            var headerImageUrl = runtimeEntityType.AddProperty(
                "HeaderImageUrl",
                typeof(string),
                propertyInfo: typeof(AssessPaper).GetProperty("HeaderImageUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<HeaderImageUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            headerImageUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Instructions allows 4000 characters, the largest text limit in this type.
            var instructions = runtimeEntityType.AddProperty(
                "Instructions",
                typeof(string),
                propertyInfo: typeof(AssessPaper).GetProperty("Instructions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Instructions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 4000);
            instructions.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // IsArchived and IsPublished are non-nullable and have no column default. A new
            // entity's false is therefore written as false, not left to the database.
            var isArchived = runtimeEntityType.AddProperty(
                "IsArchived",
                typeof(bool),
                propertyInfo: typeof(AssessPaper).GetProperty("IsArchived", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<IsArchived>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            isArchived.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var isPublished = runtimeEntityType.AddProperty(
                "IsPublished",
                typeof(bool),
                propertyInfo: typeof(AssessPaper).GetProperty("IsPublished", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<IsPublished>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            isPublished.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Kind is an enum stored through a string provider type, so the column holds text of
            // at most 10 characters. OnAdd works with the default annotation below so that the
            // database can supply the value.
            var kind = runtimeEntityType.AddProperty(
                "Kind",
                typeof(AssessFormKind),
                propertyInfo: typeof(AssessPaper).GetProperty("Kind", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Kind>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 10,
                providerPropertyType: typeof(string));
            // The sentinel is the enum member whose stored text is "Quiz". On insert, EF leaves
            // Kind out of the INSERT when the value equals the sentinel, so the column default
            // applies; any other value is sent. Example: a new paper with Kind = Quiz inserts
            // without the column and the default stores Quiz, while a paper with another member
            // has that member's text inserted.
            kind.SetSentinelFromProviderValue("Quiz");
            kind.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            // The column default matches the sentinel, so an omitted Kind and an explicit Quiz end
            // up as the same stored value.
            kind.AddAnnotation("Relational:DefaultValue", AssessFormKind.Quiz);

            var lastEditedByUserId = runtimeEntityType.AddProperty(
                "LastEditedByUserId",
                typeof(Guid?),
                propertyInfo: typeof(AssessPaper).GetProperty("LastEditedByUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<LastEditedByUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            lastEditedByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // OrganizationId is never generated, so every paper needs its organization's id before
            // saving. The column backs the required foreign key built in CreateForeignKey1 and the
            // index below.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(Guid),
                propertyInfo: typeof(AssessPaper).GetProperty("OrganizationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<OrganizationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var publishedAt = runtimeEntityType.AddProperty(
                "PublishedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(AssessPaper).GetProperty("PublishedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<PublishedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            publishedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Revision is a concurrency token: EF adds the originally loaded value to the WHERE
            // clause of each UPDATE and DELETE of the row. If the stored Revision changed in the
            // meantime, zero rows match and SaveChanges throws DbUpdateConcurrencyException.
            // Example: two contexts load Revision 3, and one saves after setting it to 4. The
            // other's update still checks for 3 and fails.
            var revision = runtimeEntityType.AddProperty(
                "Revision",
                typeof(int),
                propertyInfo: typeof(AssessPaper).GetProperty("Revision", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Revision>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: true,
                sentinel: 0);
            revision.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Title is the only string in this type that cannot be null. Saving a null Title fails
            // on the NOT NULL column, and values longer than 200 characters fail as well.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(AssessPaper).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                maxLength: 200);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable, so a row that was never updated can hold null. Nothing in
            // this type sets the value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key consists of Id alone. SetPrimaryKey makes it the identity EF uses for change
            // tracking and for this type's role as principal in relationships.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is unnamed and, by default, not unique, so many papers may share one
            // organization. It serves queries filtered by organization and the foreign key below.
            var index = runtimeEntityType.AddIndex(
                new[] { organizationId });

            return runtimeEntityType;
        }

        /// <summary>
        /// This runs after both types exist. declaringEntityType is AssessPaper, and
        /// principalEntityType is the type whose Id key is the target. The null-forgiving operators
        /// assume OrganizationId, the principal's Id and its key are already registered; otherwise
        /// a null reaches AddForeignKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade together with required means every paper must point at an existing
            // organization. Deleting that organization through EF deletes its papers too.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The navigation sits on the dependent side: AssessPaper.Organization holds the
            // AssessOrganization principal and is set through its backing field. This call adds no
            // inverse collection.
            var organization = declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssessOrganization),
                propertyInfo: typeof(AssessPaper).GetProperty("Organization", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessPaper).GetField("<Organization>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Applies table mapping to the type returned by Create and is called with that type after
        /// it is built.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function name, SQL query and view names mean the type maps only to a table, not
            // to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema, which in
            // PostgreSQL is the first schema on the search_path.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This name is used for every query and write of AssessPaper rows, so renaming the
            // table means changing it here as well.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessPapers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
