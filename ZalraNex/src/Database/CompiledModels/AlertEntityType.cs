/*
 * Builds the Entity Framework Core runtime metadata for the Alert entity, as part of a compiled
 * model for PostgreSQL through Npgsql. Create registers the entity type on the given RuntimeModel
 * and adds its twelve mapped properties with their CLR accessors. It then adds the primary key and
 * three single-column indexes, and returns the new type. CreateAnnotations then maps a
 * RuntimeEntityType to the Alerts table through relational annotations. Each property variable in
 * Create is reused for the key and indexes, so a property must be added before anything that
 * refers to it.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage;

#pragma warning disable 219, 162

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class AlertEntityType
    {
        /// <summary>
        /// The propertyCount, unnamedIndexCount and keyCount arguments size the metadata up front
        /// and match what the body adds: 12 properties, 3 unnamed indexes and 1 key. Adding or
        /// removing a property, index or key means changing the matching count. baseEntityType
        /// stays null unless the caller passes a parent type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Alert",
                typeof(global::RalleTo.Domain.Entities.Alert),
                baseEntityType,
                propertyCount: 12,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on the base entity class, not on Alert,
            // because they are declared there. With DeclaredOnly, the reflection lookup finds
            // nothing if these members move to another class.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // This annotation recurs on every property. The None strategy tells Npgsql not to
            // apply an identity or serial column strategy. For Id, ValueGenerated.OnAdd means a
            // value is generated when an entity is added without one. PropertySaveBehavior.Throw
            // makes any change to the key after it has been saved throw.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The enum is stored as a string column of at most 20 characters, because
            // providerPropertyType is string and maxLength is 20.
            var dispatchStatus = runtimeEntityType.AddProperty(
                "DispatchStatus",
                typeof(global::RalleTo.Domain.Enums.AlertDispatchStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("DispatchStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<DispatchStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in its stored form. EF Core converts the provider string back
            // to the enum member that maps to "Pending". It uses that member as the value meaning
            // "not explicitly set".
            dispatchStatus.SetSentinelFromProviderValue("Pending");
            dispatchStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Message is limited to 500 characters. Title, further down, is nullable and has no
            // maxLength, so no length limit is recorded for it.
            var message = runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("Message", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<Message>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 500);
            message.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A sentinel of 0 here, and false on the three channel flags below, is the CLR default
            // for each type. EF Core treats a property still holding that value as not set.
            var recipientCount = runtimeEntityType.AddProperty(
                "RecipientCount",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("RecipientCount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<RecipientCount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            recipientCount.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var sendEmail = runtimeEntityType.AddProperty(
                "SendEmail",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("SendEmail", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<SendEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            sendEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var sendPush = runtimeEntityType.AddProperty(
                "SendPush",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("SendPush", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<SendPush>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            sendPush.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var sendSms = runtimeEntityType.AddProperty(
                "SendSms",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("SendSms", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<SendSms>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            sendSms.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SentAt is nullable, so an alert can be stored with no send time. UpdatedAt is
            // declared the same way further down.
            var sentAt = runtimeEntityType.AddProperty(
                "SentAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("SentAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<SentAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            sentAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // TargetType follows the same pattern as DispatchStatus: an enum stored as a string of
            // at most 20 characters.
            var targetType = runtimeEntityType.AddProperty(
                "TargetType",
                typeof(global::RalleTo.Domain.Enums.AlertTargetType),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("TargetType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<TargetType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The enum member that maps to the provider string "Parent" becomes this property's
            // not-set value.
            targetType.SetSentinelFromProviderValue("Parent");
            targetType.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Alert).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key refers to the id property object created above, not to a name, so Id must
            // already be added at this point.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Setting the key as primary makes it the identity EF Core uses for tracking and
            // updates. Only one key is added, which matches keyCount: 1.
            runtimeEntityType.SetPrimaryKey(key);

            // Each of the three indexes covers a single column: CreatedAt, DispatchStatus and then
            // TargetType. They are unnamed, so the provider's naming conventions decide the index
            // names.
            var index = runtimeEntityType.AddIndex(
                new[] { createdAt });

            var index0 = runtimeEntityType.AddIndex(
                new[] { dispatchStatus });

            var index1 = runtimeEntityType.AddIndex(
                new[] { targetType });

            return runtimeEntityType;
        }

        /// <summary>
        /// This takes a RuntimeEntityType, such as the one Create returns, and only adds
        /// annotations. It does not change properties, keys or indexes.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the entity maps only
            // to a table. It is not mapped to a function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema rather than a
            // named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The entity's rows live in the table named Alerts. A table rename in the database has
            // to be matched here.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Alerts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
