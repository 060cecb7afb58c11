/*
 * Builds the Entity Framework Core runtime metadata for the AiCompletionLog entity as fixed code
 * rather than discovering it by reflection over the model configuration. Create registers the
 * entity type and its eleven properties, each bound to a public property and its backing field on
 * AiCompletionLog or its BaseEntity base, then adds the Id primary key and a composite index.
 * CreateForeignKey1 links SchoolId to the principal type's Id, and CreateAnnotations maps the type
 * to its table. The foreign key step depends on properties that Create adds, so it must run after
 * Create.
 */
namespace ZalraNex.Database.CompiledModels
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
    using RalleTo.Domain.Entities;

    /// <summary>
    /// The attribute marks the class as EF Core internal API, so EF Core's analyzer warns when
    /// application code refers to it directly.
    /// </summary>
    [EntityFrameworkInternal]
    public class AiCompletionLogEntityType
    {
        /// <summary>
        /// A null baseEntityType registers AiCompletionLog as a root type with no inheritance
        /// parent.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts must equal what is added below, 11 properties, 1 key, 1 unnamed index and
            // 1 foreign key, or the runtime model fails to build.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AiCompletionLog",
                typeof(AiCompletionLog),
                baseEntityType,
                propertyCount: 11,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity because DeclaredOnly finds
            // only members declared on the named type itself. A lookup on AiCompletionLog would
            // return null, which the ! would not catch. PropertySaveBehavior.Throw makes EF Core
            // throw if Id is changed on an entity that has already been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means PostgreSQL gets no identity or serial column for Id; the Guid
            // must come from the client side or the OnAdd generation EF Core applies when Id still
            // equals the all-zero sentinel.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With nullable true and no maxLength, Completion maps to an unbounded text column
            // that accepts NULL.
            var completion = runtimeEntityType.AddProperty(
                "Completion",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("Completion", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<Completion>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            // As on Id, the None annotation records that no database-side value generation is
            // configured for this column.
            completion.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no valueGenerated setting, so EF Core does not fill it. The sentinel
            // equals default(DateTimeOffset), the minimum value with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L))
                );
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ErrorMessage is nullable like Completion, so a row may store no error text.
            var errorMessage = runtimeEntityType.AddProperty(
                "ErrorMessage",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("ErrorMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<ErrorMessage>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            errorMessage.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Feature is required and limited to 60 characters, which Npgsql maps to character
            // varying(60). PostgreSQL rejects a longer value when the row is written.
            var feature = runtimeEntityType.AddProperty(
                "Feature",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("Feature", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<Feature>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 60);
            feature.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // RequestedBy is required and limited to 256 characters, so it maps to character
            // varying(256).
            var requestedBy = runtimeEntityType.AddProperty(
                "RequestedBy",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("RequestedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<RequestedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 256);
            requestedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SchoolId is a nullable Guid. It is the dependent side of the foreign key and the
            // first column of the index, and NULL means the log belongs to no school.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid?),
                propertyInfo: typeof(AiCompletionLog).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Succeeded is a non-nullable bool, so every row stores true or false. The false
            // sentinel is the CLR default.
            var succeeded = runtimeEntityType.AddProperty(
                "Succeeded",
                typeof(bool),
                propertyInfo: typeof(AiCompletionLog).GetProperty("Succeeded", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<Succeeded>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            succeeded.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SystemPrompt and UserPrompt set neither nullable nor maxLength, so they are required
            // and map to unbounded text.
            var systemPrompt = runtimeEntityType.AddProperty(
                "SystemPrompt",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("SystemPrompt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<SystemPrompt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            systemPrompt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable and, unlike CreatedAt, has no sentinel, so a row can be stored
            // without an update time.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var userPrompt = runtimeEntityType.AddProperty(
                "UserPrompt",
                typeof(string),
                propertyInfo: typeof(AiCompletionLog).GetProperty("UserPrompt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AiCompletionLog).GetField("<UserPrompt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            userPrompt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key is built from the id property object returned above, so this call must come
            // after Id's AddProperty.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Id is the only key column, so every lookup by key and every update or delete match
            // on Id alone.
            runtimeEntityType.SetPrimaryKey(key);

            // SchoolId comes first, so queries filtered by school, optionally ranged on CreatedAt,
            // can use this index; a query on CreatedAt alone cannot seek on it.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId, createdAt });

            // The returned type has its properties, key and index but no foreign key or table
            // mapping. CreateForeignKey1 and CreateAnnotations add those.
            return runtimeEntityType;
        }

        /// <summary>
        /// Called after both entity types exist, since it looks up SchoolId here and the
        /// principal's Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SchoolId is nullable, so a log may belong to no school; when set, it must match an
            // existing school Id or the insert fails. Deleting the school deletes its logs.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            // The foreign key is non-unique, so many logs can reference the same school.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping on the type that Create returned. Without the TableName
        /// annotation, the entity would have no table to read from or write to.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // FunctionName is null, so queries read from the table rather than from a database
            // function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The rows live in the AiCompletionLogs table in the default schema; the null
            // annotations mark that it maps to no view, function or raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AiCompletionLogs");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
