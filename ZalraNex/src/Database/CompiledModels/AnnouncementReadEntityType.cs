/*
 * Describes the AnnouncementRead entity to Entity Framework Core at runtime: six properties, a
 * primary key on Id, two indexes, two required foreign keys and the relational table mapping.
 * Create registers the entity type and its properties on the shared RuntimeModel and returns it.
 * The foreign-key methods look up properties and keys by name on entity types that must already
 * exist, so they run only after Create has been called for both sides of each relationship.
 * CreateAnnotations then attaches the table and view mapping to the same entity type.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;

#pragma warning disable 219, 212

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders. Each one works on a RuntimeModel or RuntimeEntityType passed in
    /// by the caller.
    /// </summary>
    [EntityFrameworkInternal]
    public class AnnouncementReadEntityType
    {
        /// <summary>
        /// Declares the counts up front (6 properties, 2 foreign keys, 2 indexes, 1 key). The
        /// property, index and key counts match what is added in this method; the foreign keys are
        /// added by the two CreateForeignKey methods.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AnnouncementRead",
                typeof(global::RalleTo.Domain.Entities.AnnouncementRead),
                baseEntityType,
                propertyCount: 6,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity. With DeclaredOnly,
            // reflection finds them there and not on the derived AnnouncementRead. Throw means
            // changing Id after the row is saved raises an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Marks that no PostgreSQL identity or serial column strategy applies to this key.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Never marks AnnouncementId as a value the application always supplies itself.
            var announcementId = runtimeEntityType.AddProperty(
                "AnnouncementId",
                typeof(System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetProperty("AnnouncementId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetField("<AnnouncementId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            announcementId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreatedAt is Never, like the other timestamps, so the application must set it before
            // insert.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ParentId is the second foreign-key column and the first column of the unique index
            // below.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetProperty("ParentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetField("<ParentId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            parentId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ReadAt is non-nullable, so every row carries a read time.
            var readAt = runtimeEntityType.AddProperty(
                "ReadAt",
                typeof(System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetProperty("ReadAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AnnouncementRead).GetField("<ReadAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            readAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable property, so a row that was never updated can store
            // null here.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(System.Nullable<System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key must exist before the foreign-key methods run. They find the
            // principal's key through FindKey on its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The composite index below begins with ParentId. This separate index serves lookups
            // by AnnouncementId alone, such as loading all reads of one announcement.
            var index = runtimeEntityType.AddIndex(
                new[] { announcementId });

            // Allows at most one row per (ParentId, AnnouncementId) pair. For example, a second
            // insert of parent P with announcement A fails at the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { parentId, announcementId },
                unique: true);

            // The returned entity type is the declaringEntityType that the CreateForeignKey
            // methods later expect.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AnnouncementId to the principal's Id key. That key must already have been added by
        /// the principal's own Create call.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade deletes a principal's read rows along with it. required matches the
            // non-nullable Guid column.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AnnouncementId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1 but on ParentId. The caller decides which principal
        /// entity type is passed in.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Runs after Create on the same entity type and sets only relational mapping, not
        /// structure.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null values record that no function, explicit schema, SQL query or view is
            // mapped.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All AnnouncementRead rows are read from and written to the AnnouncementReads table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AnnouncementReads");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
