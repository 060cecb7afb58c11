/*
 * Describes the `Announcement` entity to Entity Framework Core at runtime for a PostgreSQL
 * (Npgsql) model: its 21 scalar properties, primary key, two indexes, two foreign keys, one
 * navigation and its table mapping. `Create` must run before the foreign key methods, because
 * those methods look up `SchoolId`, `SubjectId` and the principal's `Id` by name and assert with
 * `!` that they exist. The caller passes the entity type returned by `Create` back in as
 * `declaringEntityType`. `CreateAnnotations` then maps the type to the `Announcements` table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class AnnouncementEntityType
    {
        /// <summary>
        /// Registers the type in `model` and adds every property, the key and both indexes, in that
        /// order, so that `AddKey` and `AddIndex` can take the property objects directly.
        /// `baseEntityType` is passed through for an inheritance parent and may stay null.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts match what this file adds: 21 `AddProperty` calls, the `Subject`
            // navigation, two foreign keys, two unnamed indexes and one key. Adding or removing a
            // member without updating them leaves them out of step.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Announcement",
                typeof(Announcement),
                baseEntityType,
                propertyCount: 21,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // `Id` and the timestamps live on `BaseEntity`, and `DeclaredOnly` restricts
            // reflection to the named type, so these lookups must use `typeof(BaseEntity)` rather
            // than `Announcement`. `Throw` makes changing the key after a save an error. With
            // `OnAdd` and the Guid default as sentinel, an entity added with its default `Id` gets
            // a generated value.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // `None` tells Npgsql not to give this column a serial or identity strategy; every
            // property below carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `Body` is a string capped at 120 characters in its column definition, and nothing
            // here marks it nullable.
            var body = runtimeEntityType.AddProperty(
                "Body",
                typeof(string),
                propertyInfo: typeof(Announcement).GetProperty("Body", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<Body>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 120);
            body.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored as text (`providerPropertyType` string), and 20 characters must
            // fit its longest stored member name.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(AnnouncementCategory),
                propertyInfo: typeof(Announcement).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored text, so the property compares against the enum
            // member that converts to "General" when deciding whether a value was set, rather than
            // against the provider string.
            category.SetSentinelFromProviderValue("General");
            category.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `ClassRoomId` is an optional plain column; unlike `SchoolId` and `SubjectId`, no
            // foreign key, index or navigation is declared for it in this file.
            var classRoomId = runtimeEntityType.AddProperty(
                "ClassRoomId",
                typeof(Guid?),
                propertyInfo: typeof(Announcement).GetProperty("ClassRoomId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<ClassRoomId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            classRoomId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The sentinel is the `DateTimeOffset` default, year 1 at offset zero. `CreatedAt` has
            // no value generation here, so the application has to assign it.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(Announcement).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 256);
            createdBy.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A nullable `DateOnly` holds a calendar date with no time part; null means no due
            // date.
            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(DateOnly?),
                propertyInfo: typeof(Announcement).GetProperty("DueDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<DueDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            dueDate.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `IsActive` is the second column of the composite index built at the end of `Create`.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The boolean flags use `false`, the CLR default, as their sentinel and are
            // non-nullable columns.
            var isSystemGenerated = runtimeEntityType.AddProperty(
                "IsSystemGenerated",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("IsSystemGenerated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<IsSystemGenerated>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            isSystemGenerated.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var notifyByPortal = runtimeEntityType.AddProperty(
                "NotifyByPortal",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("NotifyByPortal", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<NotifyByPortal>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            notifyByPortal.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var notifyBySms = runtimeEntityType.AddProperty(
                "NotifyBySms",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("NotifyBySms", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<NotifyBySms>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            notifyBySms.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var notifyByWhatsApp = runtimeEntityType.AddProperty(
                "NotifyByWhatsApp",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("NotifyByWhatsApp", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<NotifyByWhatsApp>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            notifyByWhatsApp.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `SchoolId` is non-nullable and is the dependent column of the required, cascading
            // foreign key built in `CreateForeignKey1`.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(Announcement).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var smsSent = runtimeEntityType.AddProperty(
                "SmsSent",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("SmsSent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<SmsSent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            smsSent.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A `List<Guid>` is kept in one column instead of a join table; the list itself may be
            // null.
            var staffIds = runtimeEntityType.AddProperty(
                "StaffIds",
                typeof(List<Guid>),
                propertyInfo: typeof(Announcement).GetProperty("StaffIds", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<StaffIds>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            // Declaring the element type makes `StaffIds` a primitive collection whose elements
            // cannot be null, although the list itself can.
            staffIds.SetElementType(typeof(Guid), nullable: false);
            staffIds.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            // Forces a PostgreSQL uuid array column, so the ids are stored inline in the row with
            // no referential link to other tables.
            staffIds.AddAnnotation("Relational:ColumnType", "uuid[]");

            var studentIds = runtimeEntityType.AddProperty(
                "StudentIds",
                typeof(List<Guid>),
                propertyInfo: typeof(Announcement).GetProperty("StudentIds", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<StudentIds>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            // `StudentIds` is built the same way as `StaffIds`: a nullable list of non-null Guids
            // in a uuid array column.
            studentIds.SetElementType(typeof(Guid), nullable: false);
            studentIds.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            studentIds.AddAnnotation("Relational:ColumnType", "uuid[]");

            // `SubjectId` is nullable because its foreign key, in `CreateForeignKey2`, is optional
            // and uses `SetNull` on delete.
            var subjectId = runtimeEntityType.AddProperty(
                "SubjectId",
                typeof(Guid?),
                propertyInfo: typeof(Announcement).GetProperty("SubjectId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<SubjectId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            subjectId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `TargetType` is stored as text like `Category`, with the same 20-character cap.
            var targetType = runtimeEntityType.AddProperty(
                "TargetType",
                typeof(AnnouncementTargetType),
                propertyInfo: typeof(Announcement).GetProperty("TargetType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<TargetType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is again given as stored text, here the member that converts to
            // "AllStudents".
            targetType.SetSentinelFromProviderValue("AllStudents");
            targetType.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `Title` is limited to 40 characters, a third of `Body`'s limit.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(Announcement).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 40);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `UpdatedAt` is null until something assigns it; this file generates no value for it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var whatsAppSent = runtimeEntityType.AddProperty(
                "WhatsAppSent",
                typeof(bool),
                propertyInfo: typeof(Announcement).GetProperty("WhatsAppSent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<WhatsAppSent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: false);
            whatsAppSent.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The single-column key on `Id` becomes the primary key. It is the only key added,
            // matching `keyCount: 1`.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // An index on the optional `SubjectId` column backs lookups through the `Subject`
            // foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { subjectId });

            // Column order matters: `SchoolId` leads, so the index serves filters on `SchoolId`
            // alone or on `SchoolId` plus `IsActive`, but not on `IsActive` alone.
            var index0 = runtimeEntityType.AddIndex(
                new[] { schoolId, isActive });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links `SchoolId` to the `Id` key of whichever principal type the caller passes. It is
        /// required and cascades, so deleting the principal row deletes its announcements. No
        /// navigation is added for this relationship.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // `FindKey` returns null unless the principal already has a key on exactly its `Id`
            // property, and the `!` assumes it does, so the principal's `Create` must have run
            // first.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links the optional `SubjectId` to the principal's `Id` and adds the `Subject`
        /// navigation, the only navigation counted in `Create`.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With `required: false` and `SetNull`, deleting the principal leaves the announcement
            // in place with `SubjectId` cleared to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubjectId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // `onDependent: true` puts the navigation on `Announcement`, the side holding
            // `SubjectId`. No inverse collection is registered on the principal here.
            var subject = declaringEntityType.AddNavigation("Subject",
                runtimeForeignKey,
                onDependent: true,
                typeof(Subject),
                propertyInfo: typeof(Announcement).GetProperty("Subject", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Announcement).GetField("<Subject>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping; it is called with the entity type produced by `Create`.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null for the function, schema, SQL query and view entries means the type maps to
            // none of those and uses the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set explicitly, so rows are read from and written to the
            // `Announcements` table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Announcements");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
