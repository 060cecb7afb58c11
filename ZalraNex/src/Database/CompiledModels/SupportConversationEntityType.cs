/*
 * Builds the precomputed Entity Framework Core metadata for the SupportConversation entity on
 * PostgreSQL. Create registers the entity with its seven properties, a primary key on Id and two
 * non-unique indexes. The two foreign-key methods then receive the principal entity types and link
 * SchoolId and SchoolUserId to each principal's Id; the second also adds the SchoolUser
 * navigation. CreateAnnotations maps the entity to its table. Both foreign-key methods find
 * properties and keys by name, so Create must already have run for this type and for each
 * principal type.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RalleTo.Domain.Entities;
using ZalraNex.Database;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The class holds no state and exposes only static builder methods that take the entity or
    /// model to work on.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SupportConversationEntityType
    {
        /// <summary>
        /// The caller's baseEntityType goes straight to AddEntityType, so the default null
        /// registers SupportConversation with no base entity type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts match what this method and the foreign-key methods add: seven
            // properties, the single SchoolUser navigation, two foreign keys, two unnamed indexes
            // and one key.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SupportConversation",
                typeof(SupportConversation),
                baseEntityType,
                propertyCount: 7,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                namedIndexCount: 0,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt bind to BaseEntity's property and auto-property backing
            // field. DeclaredOnly limits each lookup to that class, so the members must stay
            // declared there. OnAdd generates Id when an entity is added with Id still at its
            // sentinel, and Throw makes any change to Id after saving fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // With strategy None, Npgsql sets up no identity column for Id.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // No nullable argument is given, so the non-nullable DateTimeOffset gives a required
            // column. The sentinel is default(DateTimeOffset), and no value generation is
            // configured.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // LastMessageAt is declared on SupportConversation itself. It is also the second
            // column of the composite index below.
            var lastMessageAt = runtimeEntityType.AddProperty(
                "LastMessageAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(SupportConversation).GetProperty("LastMessageAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(SupportConversation).GetField("<LastMessageAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            lastMessageAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId must be non-nullable because CreateForeignKey1 makes its foreign key
            // required.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(SupportConversation).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(SupportConversation).GetField("<SchoolId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Like SchoolId, this column is required and backs the required foreign key that
            // CreateForeignKey2 builds.
            var schoolUserId = runtimeEntityType.AddProperty(
                "SchoolUserId",
                typeof(Guid),
                propertyInfo: typeof(SupportConversation).GetProperty("SchoolUserId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(SupportConversation).GetField("<SchoolUserId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Title is the only reference-type property. It may be null, and maxLength 200 limits
            // the mapped column to 200 characters.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(SupportConversation).GetProperty("Title", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(SupportConversation).GetField("<Title>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                maxLength: 200);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is a nullable DateTimeOffset, so it needs no sentinel; null is its unset
            // value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The single-column key on Id becomes the primary key. The foreign-key methods rely on
            // the same Id-keyed pattern when they call FindKey on a principal.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index on the SchoolId foreign key speeds lookups and joins by school. Because
            // unique is false, a school can have many conversations.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId },
                name: null,
                unique: false);

            // Column order matters here. The index serves queries that filter by SchoolUserId
            // alone or by SchoolUserId with a LastMessageAt range or sort, but not queries on
            // LastMessageAt alone.
            var index0 = runtimeEntityType.AddIndex(
                new[] { schoolUserId, lastMessageAt },
                name: null,
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links SchoolId to the principal's Id with no navigation on this side. Deleting a school
        /// deletes its conversations with it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey find members by name, so SchoolId must already exist on the
            // declaring type and the principal must have a key on its Id. Setting required to true
            // makes every conversation reference an existing principal row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolUserId to the principal's Id; deleting the user deletes their
        /// conversations too.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This has the same shape as CreateForeignKey1 but uses SchoolUserId. Its delete
            // behaviour is also Cascade, and the key is required.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolUserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // With onDependent true, the navigation sits on SupportConversation, the dependent
            // side; this call adds no collection on the principal. It binds to the SchoolUser
            // property and its backing field.
            var schoolUser = declaringEntityType.AddNavigation("SchoolUser",
                runtimeForeignKey,
                onDependent: true,
                typeof(SchoolUser),
                propertyInfo: typeof(SupportConversation).GetProperty("SchoolUser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty),
                fieldInfo: typeof(SupportConversation).GetField("<SchoolUser>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // The method returns the foreign key rather than the navigation, even though it also
            // created the navigation.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The entity maps to the SupportConversations table. A null schema leaves the choice to
        /// the database's default schema, and the null function, SQL query and view annotations
        /// mean it maps to a table rather than a function, raw query or view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SupportConversations");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
