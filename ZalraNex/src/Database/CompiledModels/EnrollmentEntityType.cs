/*
 * Builds the runtime Entity Framework Core metadata for the Enrollment entity, stored in
 * PostgreSQL through the Npgsql provider. Create registers the nine scalar properties, the primary
 * key and four indexes, and returns the entity type. The four CreateForeignKey methods then look
 * up those properties by name to link Enrollment to its principal types, and CreateAnnotations
 * sets the table mapping. Create must therefore run for Enrollment and for each principal type
 * before any foreign key method, because the name lookups find nothing that has not yet been
 * added. Three of the links add navigations on both ends, while the SchoolId link adds none.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders that share no state; each call gets the model or entity types it
    /// works on, so callers carry the results of Create into the foreign key methods.
    /// </summary>
    [EntityFrameworkInternal]
    public class EnrollmentEntityType
    {
        /// <summary>
        /// Returns the new entity type once all properties, the key and the indexes are added;
        /// baseEntityType stays null unless a caller passes one, in which case Enrollment is
        /// registered under it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this class adds: nine AddProperty calls, three navigations on
            // Enrollment from CreateForeignKey1, 2 and 4, four foreign keys, four AddIndex calls
            // and one AddKey.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Enrollment",
                typeof(Enrollment),
                baseEntityType,
                propertyCount: 9,
                navigationCount: 3,
                foreignKeyCount: 4,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity because DeclaredOnly ignores
            // inherited members, so a lookup on Enrollment would return null. PreferField makes EF
            // read and write the auto-property's backing field directly, bypassing the accessors.
            // OnAdd lets EF supply a key for an added entity whose Id still holds the sentinel,
            // and Throw makes saving fail if the key is changed after the row exists.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy keeps PostgreSQL identity and serial columns off this property;
            // all nine properties carry the same annotation.
            Id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The foreign key columns are required Guids with Save behavior, so unlike Id they may
            // be reassigned and persisted after the row exists; they become foreign keys only when
            // the CreateForeignKey methods use them.
            var AcademicYearId = runtimeEntityType.AddProperty(
                "AcademicYearId",
                typeof(Guid),
                propertyInfo: typeof(Enrollment).GetProperty("AcademicYearId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<AcademicYearId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            AcademicYearId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var ClassRoomId = runtimeEntityType.AddProperty(
                "ClassRoomId",
                typeof(Guid),
                propertyInfo: typeof(Enrollment).GetProperty("ClassRoomId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<ClassRoomId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            ClassRoomId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No value generation is set here, so the stored value is whatever the entity holds at
            // save time.
            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            CreatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // EnrollmentDate is a DateOnly, a calendar date with no time of day, unlike the
            // DateTimeOffset timestamps.
            var EnrollmentDate = runtimeEntityType.AddProperty(
                "EnrollmentDate",
                typeof(DateOnly),
                propertyInfo: typeof(Enrollment).GetProperty("EnrollmentDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<EnrollmentDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateOnly(1, 1, 1));
            EnrollmentDate.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var SchoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(Enrollment).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            SchoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Status is an enum stored as text of at most 20 characters: providerPropertyType
            // string makes EF convert each enum value to a string on write and back on read.
            var Status = runtimeEntityType.AddProperty(
                "Status",
                typeof(EnrollmentStatus),
                propertyInfo: typeof(Enrollment).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string),
                jsonValueReaderWriter: null);
            // The sentinel is given as the stored string and converted back through the property's
            // conversion, so it is whichever EnrollmentStatus value is stored as Active, not an
            // enum number.
            Status.SetSentinelFromProviderValue("Active");
            Status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var StudentId = runtimeEntityType.AddProperty(
                "StudentId",
                typeof(Guid),
                propertyInfo: typeof(Enrollment).GetProperty("StudentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<StudentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            StudentId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable property and has no sentinel, so null is a valid
            // stored value here.
            var UpdatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGeneratorFactory: null,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save);
            UpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Id alone forms the only key, which then becomes the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index on AcademicYearId alone serves lookups by academic year only, which the
            // composite indexes below cannot, since each leads with another column.
            var index = runtimeEntityType.AddIndex(
                new[] { AcademicYearId });

            // Serves lookups by class room within an academic year; the next index does the same
            // for a school.
            var index0 = runtimeEntityType.AddIndex(
                new[] { ClassRoomId, AcademicYearId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { SchoolId, AcademicYearId });

            // The unique pair limits each student to one enrollment per academic year: saving a
            // second row with the same StudentId and AcademicYearId fails at the database, even if
            // its ClassRoomId differs.
            var index2 = runtimeEntityType.AddIndex(
                new[] { StudentId, AcademicYearId },
                unique: true);

            // The entity type returned here has no foreign keys or table annotations yet; the
            // other methods of this class add those.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AcademicYearId to the principal's Id key; the principal must already have its Id
        /// property and key, or the FindProperty and FindKey lookups come back empty.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With required true the column cannot be null, and Cascade makes deleting an academic
            // year also delete the enrollments that reference it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AcademicYearId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // onDependent true puts the AcademicYear navigation on Enrollment, the side holding
            // the foreign key; the call below puts the inverse Enrollments collection on
            // AcademicYear, and both share runtimeForeignKey.
            var academicYear = declaringEntityType.AddNavigation("AcademicYear",
                runtimeForeignKey,
                onDependent: true,
                typeof(AcademicYear),
                propertyInfo: typeof(Enrollment).GetProperty("AcademicYear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<AcademicYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The navigation lookups include non-public members, so a private Enrollments
            // auto-property on the principal also matches.
            var enrollments = principalEntityType.AddNavigation("Enrollments",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Enrollment>),
                propertyInfo: typeof(AcademicYear).GetProperty("Enrollments", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AcademicYear).GetField("<Enrollments>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Follows the same pattern for ClassRoomId: required, cascading deletes from class room to
        /// its enrollments, and navigations on both ends.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ClassRoomId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            var classRoom = declaringEntityType.AddNavigation("ClassRoom",
                runtimeForeignKey,
                onDependent: true,
                typeof(ClassRoom),
                propertyInfo: typeof(Enrollment).GetProperty("ClassRoom", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<ClassRoom>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Each principal's Enrollments collection is a separate navigation on its own type, so
            // the shared name does not clash.
            var enrollments = principalEntityType.AddNavigation("Enrollments",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Enrollment>),
                propertyInfo: typeof(ClassRoom).GetProperty("Enrollments", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ClassRoom).GetField("<Enrollments>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolId with Restrict and adds no navigation on either side, so a school is
        /// reached from an enrollment only through the SchoolId value.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required with Restrict means deleting a school that enrollments still reference is
            // refused rather than cascaded to them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Unlike the school link, deleting a student deletes the student's enrollments with it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required like the other links, so StudentId cannot be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StudentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The Student navigation and the Student.Enrollments collection are the two ends of
            // this relationship, joined through the shared runtimeForeignKey.
            var student = declaringEntityType.AddNavigation("Student",
                runtimeForeignKey,
                onDependent: true,
                typeof(Student),
                propertyInfo: typeof(Enrollment).GetProperty("Student", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Enrollment).GetField("<Student>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var enrollments = principalEntityType.AddNavigation("Enrollments",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Enrollment>),
                propertyInfo: typeof(Student).GetProperty("Enrollments", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Student).GetField("<Enrollments>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds table mapping only and reads nothing from the foreign keys, so it can run before or
        /// after them.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view names keep the entity mapped to a table alone.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema names none, leaving the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for Enrollment go to the Enrollments table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Enrollments");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
