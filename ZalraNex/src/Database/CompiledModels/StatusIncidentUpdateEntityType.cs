/*
 * Describes to Entity Framework Core, at runtime, how the StatusIncidentUpdate entity maps to
 * PostgreSQL through Npgsql. Create registers the entity type with its eight properties, its
 * primary key on Id, and a composite index. CreateForeignKey1 then ties StatusIncidentId to the
 * principal's Id key. CreateAnnotations names the table. CreateForeignKey1 looks up properties and
 * keys by name, so it must run after Create on this type and after the principal type already has
 * its Id key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.ValueGeneration.Internal;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZalraNex.Database;
using System;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state. Each static method works only on the model or entity type it is given, so
    /// the calling model setup decides when each one runs.
    /// </summary>
    [EntityFrameworkInternal]
    public class StatusIncidentUpdateEntityType
    {
        /// <summary>
        /// Passing a null baseEntityType registers the type without an inheritance parent. The
        /// returned type is what the caller later hands to CreateForeignKey1 and CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the type for what the rest of this method adds: eight AddProperty
            // calls, one unnamed index and one key, plus the single foreign key added in
            // CreateForeignKey1. Adding a property or index below means changing the matching
            // count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StatusIncidentUpdate",
                typeof(StatusIncidentUpdate),
                baseEntityType,
                propertyCount: 8,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so their property and
            // backing-field lookups use BaseEntity with DeclaredOnly. A value is produced when the
            // entity is added. Throw after save means changing the key of a saved row raises an
            // error instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // With no Npgsql generation strategy, the column is not a PostgreSQL identity column.
            // The value produced on add therefore does not come from an identity sequence.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Unlike UpdatedAt, Body passes no nullable flag, so it maps to a required text column
            // capped at 2000 characters.
            var body = runtimeEntityType.AddProperty(
                "Body",
                typeof(string),
                propertyInfo: typeof(StatusIncidentUpdate).GetProperty("Body", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StatusIncidentUpdate).GetField("<Body>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 2000);
            body.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Save after save lets a later update overwrite CreatedAt. Nothing in this mapping
            // makes it read-only once stored.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // PostedAt is a separate timestamp from CreatedAt. It is the second column of the
            // index defined further down.
            var postedAt = runtimeEntityType.AddProperty(
                "PostedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(StatusIncidentUpdate).GetProperty("PostedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StatusIncidentUpdate).GetField("<PostedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            postedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var postedByPlatformAdminId = runtimeEntityType.AddProperty(
                "PostedByPlatformAdminId",
                typeof(Guid),
                propertyInfo: typeof(StatusIncidentUpdate).GetProperty("PostedByPlatformAdminId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StatusIncidentUpdate).GetField("<PostedByPlatformAdminId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            postedByPlatformAdminId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // providerPropertyType string stores the enum as text of at most 20 characters rather
            // than as a number. Any enum name longer than 20 characters would not fit the column.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(StatusIncidentStatus),
                propertyInfo: typeof(StatusIncidentUpdate).GetProperty("Status", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StatusIncidentUpdate).GetField("<Status>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in stored form. The enum value that converts to the text
            // Investigating is the one EF treats as "not set" when deciding whether to supply a
            // default.
            status.SetSentinelFromProviderValue("Investigating");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This property is the dependent side of the single foreign key built in
            // CreateForeignKey1, which finds it by the name StatusIncidentId.
            var statusIncidentId = runtimeEntityType.AddProperty(
                "StatusIncidentId",
                typeof(Guid),
                propertyInfo: typeof(StatusIncidentUpdate).GetProperty("StatusIncidentId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StatusIncidentUpdate).GetField("<StatusIncidentId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            statusIncidentId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only property marked nullable, so a null here means the row has
            // never been updated.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is built from the id property object created above, not looked up by
            // name, so it depends on that variable being the Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The column order matters. StatusIncidentId comes first and PostedAt second, so the
            // index can serve both "all updates for one incident" lookups and ordering those
            // updates by post time. Because it is not marked unique, several updates may share an
            // incident and a timestamp.
            var index = runtimeEntityType.AddIndex(
                new[] { statusIncidentId, postedAt });

            return runtimeEntityType;
        }

        /// <summary>
        /// The null-forgiving lookups assume Create has already added StatusIncidentId and the
        /// principal has a key on Id. Cascade deletes an incident's updates along with it. unique
        /// false allows many updates per incident, and required true means every update must
        /// reference one.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StatusIncidentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null function, schema, query and view annotations leave the entity mapped only to
        /// the StatusIncidentUpdates table in the connection's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StatusIncidentUpdates");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
