/*
 * Describes the StatusIncident entity to EF Core as runtime metadata for PostgreSQL through
 * Npgsql. Create registers the entity type, its nine properties, the Id primary key and two
 * indexes on the model, then returns the type. CreateAnnotations takes that returned type and maps
 * it to the StatusIncidents table. Create therefore has to run first. Three properties come from
 * BaseEntity and six from StatusIncident itself.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class StatusIncidentEntityType
    {
        /// <summary>
        /// baseEntityType is handed straight to AddEntityType; null registers the type with no base
        /// type. The counts passed below match what this method adds: nine AddProperty calls, two
        /// AddIndex calls and one AddKey call. Adding or removing a property, index or key means
        /// updating these counts too.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StatusIncident",
                typeof(StatusIncident),
                baseEntityType,
                propertyCount: 9,
                unnamedIndexCount: 2,
                keyCount: 1);

            // The reflection lookups target BaseEntity because they use DeclaredOnly, which only
            // finds members declared on the type searched, and Id is declared on BaseEntity.
            // fieldInfo names the auto-property backing field so EF can reach the value through
            // it. With ValueGenerated.OnAdd, an Id still equal to the sentinel gets a value when
            // the entity is added. PropertySaveBehavior.Throw makes EF throw if a saved Id is
            // changed.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means no PostgreSQL identity or serial column supplies this value.
            Id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            CreatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This foreign-style Guid has no value generation, so whatever the entity holds is
            // written as is.
            var CreatedByPlatformAdminId = runtimeEntityType.AddProperty(
                "CreatedByPlatformAdminId",
                typeof(Guid),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("CreatedByPlatformAdminId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<CreatedByPlatformAdminId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            CreatedByPlatformAdminId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum has providerPropertyType string, so it is stored as text of at most 20
            // characters rather than as a number.
            var Impact = runtimeEntityType.AddProperty(
                "Impact",
                typeof(StatusIncidentImpact),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("Impact", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<Impact>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in its stored string form and converted back to the enum. EF
            // compares the property with it to decide whether a value has been set.
            Impact.SetSentinelFromProviderValue("Minor");
            Impact.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With PreferField, EF reads and writes the backing field directly, which bypasses any
            // logic in the property accessors. nullable: true lets the column hold no value while
            // an incident is unresolved.
            var ResolvedAt = runtimeEntityType.AddProperty(
                "ResolvedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("ResolvedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<ResolvedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: PropertyAccessMode.PreferField);
            ResolvedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var StartedAt = runtimeEntityType.AddProperty(
                "StartedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("StartedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<StartedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            StartedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Status is stored the same way as Impact: as a string of at most 20 characters.
            var Status = runtimeEntityType.AddProperty(
                "Status",
                typeof(StatusIncidentStatus),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The member stored as "Investigating" acts as the unset value for Status.
            Status.SetSentinelFromProviderValue("Investigating");
            Status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No nullable argument is passed, so Title is required and limited to 200 characters.
            var Title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.StatusIncident).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 200);
            Title.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is declared on BaseEntity and is nullable, so rows that have never been
            // updated can hold no value. Like ResolvedAt, it is accessed through its backing
            // field.
            var UpdatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: PropertyAccessMode.PreferField);
            UpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key covers Id alone. SetPrimaryKey is what turns this key into the primary key,
            // and EF tracks entities by that key.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // No uniqueness is set on this index, so many incidents may share a StartedAt value.
            // It serves lookups and ordering by start time.
            var index = runtimeEntityType.AddIndex(
                new[] { StartedAt });

            // This index is on the stored string form of Status.
            var index0 = runtimeEntityType.AddIndex(
                new[] { Status });

            return runtimeEntityType;
        }

        /// <summary>
        /// The null annotations state that the type has no function, schema, SQL query, view or
        /// view schema mapping. Only the table name is set, so the entity reads from and writes to
        /// StatusIncidents in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StatusIncidents");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
