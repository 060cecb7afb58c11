/*
 * Builds the read-only EF Core runtime metadata for the `Student` entity when it is stored in
 * PostgreSQL through Npgsql. `Create` registers the entity type with all of its properties, its
 * primary key and its indexes. The two foreign-key methods then link it to two principal types.
 * `CreateAnnotations` maps the entity to the `Students` table and then calls an optional hook. The
 * foreign-key methods look up `CurrentClassId`, `SchoolId` and the principal's `Id` key by name,
 * so `Create` for this type and for each principal must run before them.
 */
using System;
using System.Reflection;
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Update;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class StudentEntityType
    {
        /// <summary>
        /// Registers `Student` on the shared runtime model and returns the new entity type so that
        /// foreign keys and annotations can be added to it later. `baseEntityType` is passed
        /// straight through to the model, and `derivedTypesCount` is zero, so no subtype of
        /// `Student` is described here.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The property count of 29, the index count of 7, the key count of 1 and the
            // foreign-key count of 2 match what this file adds. If a property, index or foreign
            // key is added or removed, change the matching figure as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Student",
                typeof(Student),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                propertyCount: 29,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 7,
                keyCount: 1);

            // `Id` is declared on `BaseEntity`. It is looked up there because
            // `BindingFlags.DeclaredOnly` would not find an inherited member on `Student`. `OnAdd`
            // together with the sentinel means EF supplies a value when a new entity still holds
            // the sentinel. `afterSaveBehavior: Throw` makes EF throw if the key is changed once
            // the row has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Setting the Npgsql strategy to `None` keeps the column from becoming an identity or
            // serial column. The same annotation is repeated on every property below, so none of
            // them gets database-side generation from Npgsql.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `Address` is a non-nullable string with no length limit, so the column it maps to
            // accepts text of any length but not null.
            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Address>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            address.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This call gives only `maxLength`. Nullability, value generation and save behaviour
            // fall back to the default parameters of `AddProperty`. The same is true for
            // `FirstName`, `Gender` and `LastName` below. The limit of 50 characters shapes the
            // column type that the provider generates.
            var admissionNumber = runtimeEntityType.AddProperty(
                "AdmissionNumber",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("AdmissionNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<AdmissionNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 50);
            admissionNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `ArchivedAt` is a nullable timestamp next to the `IsArchived` flag. Nothing in this
            // metadata ties the two together, so keeping them consistent is up to the code that
            // sets them.
            var archivedAt = runtimeEntityType.AddProperty(
                "ArchivedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(Student).GetProperty("ArchivedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<ArchivedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            archivedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // For optional strings such as `BloodGroup`, `nullable: true` lets the column hold
            // null. The limit of 10 still applies to any value that is present.
            var bloodGroup = runtimeEntityType.AddProperty(
                "BloodGroup",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("BloodGroup", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<BloodGroup>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 10);
            bloodGroup.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `CreatedAt` comes from `BaseEntity` for the same `DeclaredOnly` reason as `Id`.
            // Because it is `ValueGenerated.Never`, EF will not fill it in, so application code
            // must set it before saving. Its sentinel is year 1, offset zero, which is the default
            // of the type.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is the foreign-key column used by `CreateForeignKey1`. It is non-nullable,
            // which matches `required: true` on that key, so every student must reference a
            // current class.
            var currentClassId = runtimeEntityType.AddProperty(
                "CurrentClassId",
                typeof(Guid),
                propertyInfo: typeof(Student).GetProperty("CurrentClassId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<CurrentClassId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            currentClassId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `DateOfBirth` uses `DateTime`, unlike the audit columns, which use `DateTimeOffset`.
            // Its sentinel is the default `DateTime` with `Unspecified` kind.
            var dateOfBirth = runtimeEntityType.AddProperty(
                "DateOfBirth",
                typeof(DateTime),
                propertyInfo: typeof(Student).GetProperty("DateOfBirth", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<DateOfBirth>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            dateOfBirth.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `EmergencyAddress` may be null, while the next three emergency fields,
            // `EmergencyName`, `EmergencyNumber` and `EmergencyRelationship`, are declared
            // non-nullable and have no length limit.
            var emergencyAddress = runtimeEntityType.AddProperty(
                "EmergencyAddress",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("EmergencyAddress", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<EmergencyAddress>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            emergencyAddress.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var emergencyName = runtimeEntityType.AddProperty(
                "EmergencyName",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("EmergencyName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<EmergencyName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            emergencyName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var emergencyNumber = runtimeEntityType.AddProperty(
                "EmergencyNumber",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("EmergencyNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<EmergencyNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            emergencyNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var emergencyRelationship = runtimeEntityType.AddProperty(
                "EmergencyRelationship",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("EmergencyRelationship", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<EmergencyRelationship>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            emergencyRelationship.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The parent contact fields (`FatherName`, `FatherNumber`, `MotherName`,
            // `MotherNumber`) are all nullable and unbounded, so a student row can be saved with
            // none of them filled in.
            var fatherName = runtimeEntityType.AddProperty(
                "FatherName",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("FatherName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<FatherName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            fatherName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var fatherNumber = runtimeEntityType.AddProperty(
                "FatherNumber",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("FatherNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<FatherNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            fatherNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `FirstName` and `LastName` are each limited to 100 characters and each has its own
            // single-column index further down.
            var firstName = runtimeEntityType.AddProperty(
                "FirstName",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("FirstName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<FirstName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 100);
            firstName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var gender = runtimeEntityType.AddProperty(
                "Gender",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("Gender", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Gender>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20);
            gender.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `ImageUrl` is stored as plain unbounded text and may be null. Nothing in this
            // metadata checks its format.
            var imageUrl = runtimeEntityType.AddProperty(
                "ImageUrl",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("ImageUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<ImageUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            imageUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This bool property's sentinel is `false`. `IsArchived` is the middle column of the
            // three-column index `index5`.
            var isArchived = runtimeEntityType.AddProperty(
                "IsArchived",
                typeof(bool),
                propertyInfo: typeof(Student).GetProperty("IsArchived", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<IsArchived>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            isArchived.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This has the same settings as `FirstName`: only `maxLength` is given, and everything
            // else comes from the defaults of `AddProperty`.
            var lastName = runtimeEntityType.AddProperty(
                "LastName",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("LastName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<LastName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 100);
            lastName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var motherName = runtimeEntityType.AddProperty(
                "MotherName",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("MotherName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<MotherName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            motherName.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var motherNumber = runtimeEntityType.AddProperty(
                "MotherNumber",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("MotherNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<MotherNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            motherNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            notes.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `OtherNames` sets `nullable: true` and `maxLength: 100` and leaves the remaining
            // settings at their defaults. This differs from `FirstName` and `LastName`, which do
            // not set `nullable` here.
            var otherNames = runtimeEntityType.AddProperty(
                "OtherNames",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("OtherNames", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<OtherNames>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 100);
            otherNames.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `PreviousSchool` allows up to 200 characters and `Religion` up to 50. Both may be
            // null.
            var previousSchool = runtimeEntityType.AddProperty(
                "PreviousSchool",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("PreviousSchool", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<PreviousSchool>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 200);
            previousSchool.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var religion = runtimeEntityType.AddProperty(
                "Religion",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("Religion", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Religion>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 50);
            religion.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is the foreign-key column used by `CreateForeignKey2`. It is the leading column
            // of four composite indexes, so any of those indexes can serve a query that filters by
            // `SchoolId` alone.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(Student).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `Status` is a `StudentStatus` enum held in the database as a string.
            // `providerPropertyType: typeof(string)` sets the stored type, and the 20-character
            // limit applies to the stored text. If an enum member's name is longer than 20
            // characters, its stored text will not fit that limit.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(StudentStatus),
                propertyInfo: typeof(Student).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string `"Active"` and is turned into the enum
            // value through the property's conversion. A `Status` equal to that converted value is
            // therefore the one EF treats as unset, rather than the enum's numeric default.
            status.SetSentinelFromProviderValue("Active");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `UpdatedAt` comes from `BaseEntity` and is nullable. It stays null until something
            // assigns it, and nothing here generates it. It is the last column of `index5`.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // `WhatsAppNumber` is an optional, unbounded string with no format rule in this
            // metadata.
            var whatsAppNumber = runtimeEntityType.AddProperty(
                "WhatsAppNumber",
                typeof(string),
                propertyInfo: typeof(Student).GetProperty("WhatsAppNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<WhatsAppNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            whatsAppNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is the single `Id` column. `CreateForeignKey1` and
            // `CreateForeignKey2` use the same `FindKey`-on-`Id` pattern on their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // `AddKey` only adds a key. `SetPrimaryKey` is what marks that key as the entity's
            // primary key.
            runtimeEntityType.SetPrimaryKey(key);

            // A single-column index on `CurrentClassId` lets lookups by class, and checks on the
            // class foreign key, avoid a full table scan.
            var index = runtimeEntityType.AddIndex(
                new[] { currentClassId });

            // `index0` and `index1` index first and last name separately. They are not a composite
            // index, so each helps only queries that filter on that one name column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { firstName });

            var index1 = runtimeEntityType.AddIndex(
                new[] { lastName });

            // This index is unique per pair, not per admission number. For example, school A and
            // school B can each have admission number "001", but school A cannot have two students
            // with "001". Saving a duplicate pair makes the database reject the insert or update.
            var index2 = runtimeEntityType.AddIndex(
                new[] { schoolId, admissionNumber },
                unique: true);

            // `index3` covers filters by school and class together. Its leading `SchoolId` column
            // means it also helps filters on school alone.
            var index3 = runtimeEntityType.AddIndex(
                new[] { schoolId, currentClassId });

            // `index4` covers listing a school's students by stored status string, for example all
            // students of one school whose `Status` is stored as `"Active"`.
            var index4 = runtimeEntityType.AddIndex(
                new[] { schoolId, status });

            // `index5` covers queries that pick a school, filter on `IsArchived` and then filter
            // or sort by `UpdatedAt`. Column order matters: a query that filters only on
            // `UpdatedAt` without `SchoolId` cannot use this index's leading part.
            var index5 = runtimeEntityType.AddIndex(
                new[] { schoolId, isArchived, updatedAt });

            // The returned type has properties, a key and indexes but no foreign keys or table
            // annotations yet. Those come from the methods below.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links `Student.CurrentClassId` to the principal's `Id` key and adds the `CurrentClass`
        /// navigation on the dependent side. Both entity types must already have been built,
        /// because the property and key lookups below use `!` and assume they succeed.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // `Restrict` means deleting a principal row that still has students referencing it is
            // refused instead of cascading. `required: true` agrees with `CurrentClassId` being
            // non-nullable.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CurrentClassId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                required: true);

            // The navigation is typed as `ClassRoom` and sits on the dependent, so
            // `student.CurrentClass` loads the referenced row. `PreferField` makes EF read and
            // write the auto-property's backing field, found by name, instead of going through the
            // property accessors.
            declaringEntityType.AddNavigation("CurrentClass", runtimeForeignKey, onDependent: true, typeof(ClassRoom), propertyInfo: typeof(Student).GetProperty("CurrentClass", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(Student).GetField("<CurrentClass>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links `Student.SchoolId` to the principal's `Id` key. Unlike `CreateForeignKey1`, it
        /// adds no navigation on `Student`, so the relationship is reached only through the
        /// `SchoolId` value.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // `Cascade` means deleting the principal row also deletes every student that
            // references it through `SchoolId`. This is the opposite of the `Restrict` rule on
            // `CurrentClassId`.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping annotations on the entity type and then hands it to the
        /// optional `Customize` hook. It is called on the type returned by `Create`.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view name and view schema entries mean the
            // entity is mapped to a table, not to a function, raw SQL query or view. The null
            // schema leaves the table in the default schema of the connection or model.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the physical table name. Renaming it here without renaming the table in the
            // database would make queries target a table that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Students");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // `Customize` runs last, so any implementation can override the annotations set above.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// This is a partial method with no body in this part of the class. If no other part of
        /// `StudentEntityType` implements it, the language removes the call in `CreateAnnotations`,
        /// and that call does nothing.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
