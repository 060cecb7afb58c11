/*
 * Builds the Entity Framework Core runtime metadata for ExamCandidate: its columns, keys, indexes,
 * relationships and table mapping for a PostgreSQL database through Npgsql. Create registers every
 * scalar property, the primary key and five indexes, and returns the entity type. Each
 * CreateForeignKey method then takes that same entity type as the dependent side plus one
 * principal type, and adds a relationship that looks up columns by name. CreateAnnotations fills
 * in the table-level settings. Create has to run first, because the foreign key methods find the
 * AcademicYearId, CertificateId, SchoolId and StudentId properties only after Create has added
 * them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class ExamCandidateEntityType
    {
        /// <summary>
        /// Reads the entity's members through reflection on auto-property backing fields.
        /// Base-class members are looked up on BaseEntity, because DeclaredOnly would not find them
        /// on ExamCandidate.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts match what this class adds in total: 14 properties here, 3 navigations
            // and 4 foreign keys in the CreateForeignKey methods, 5 indexes and 1 key. Adding or
            // removing a member means updating the matching count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.ExamCandidate",
                typeof(ExamCandidate),
                baseEntityType,
                propertyCount: 14,
                navigationCount: 3,
                foreignKeyCount: 4,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is generated on insert. A value equal to the empty Guid sentinel counts as unset,
            // so a new entity with the default Guid gets a value assigned, while one with a
            // non-empty Guid keeps it. Changing Id after the row is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None asks Npgsql for no identity or serial column. The same annotation is repeated
            // on every property below with the same meaning.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Required Guid with no value generation. The empty-Guid sentinel only tells EF which
            // value counts as the default. CreateForeignKey1 uses this column as its foreign key.
            var academicYearId = runtimeEntityType.AddProperty(
                "AcademicYearId",
                typeof(Guid),
                propertyInfo: typeof(ExamCandidate).GetProperty("AcademicYearId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<AcademicYearId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            academicYearId.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Nullable, so a candidate can exist without a certificate. Null is the natural
            // default, so no sentinel is given.
            var certificateId = runtimeEntityType.AddProperty(
                "CertificateId",
                typeof(Guid?),
                propertyInfo: typeof(ExamCandidate).GetProperty("CertificateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<CertificateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            certificateId.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Holds a list of subject ids in one column, not through a join table. This model
            // declares no foreign key for the elements, so the database does not check that the
            // ids exist.
            var coreSubjectIds = runtimeEntityType.AddProperty(
                "CoreSubjectIds",
                typeof(List<Guid>),
                propertyInfo: typeof(ExamCandidate).GetProperty("CoreSubjectIds", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<CoreSubjectIds>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            // Marks the list as a primitive collection of Guid elements, not as a navigation to
            // other entities.
            coreSubjectIds.SetElementType(typeof(Guid));
            coreSubjectIds.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);
            // Stores the list as a native PostgreSQL uuid array column.
            coreSubjectIds.AddAnnotation("Relational:ColumnType", "uuid[]");

            // The sentinel is year 1 at offset zero, the same as default(DateTimeOffset). No
            // generation is configured here, so the value is whatever the entity carries when it
            // is saved.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Not marked nullable, so it is required, and the 256 limit becomes the column length.
            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(ExamCandidate).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 256);
            createdBy.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Mapped the same way as CoreSubjectIds: a uuid array whose elements are not tied to
            // any table.
            var electiveSubjectIds = runtimeEntityType.AddProperty(
                "ElectiveSubjectIds",
                typeof(List<Guid>),
                propertyInfo: typeof(ExamCandidate).GetProperty("ElectiveSubjectIds", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<ElectiveSubjectIds>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            electiveSubjectIds.SetElementType(typeof(Guid));
            electiveSubjectIds.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);
            electiveSubjectIds.AddAnnotation("Relational:ColumnType", "uuid[]");

            // The enum is stored as a string of at most 20 characters through
            // providerPropertyType. With PreferField, EF reads and writes the backing field
            // directly rather than going through the property accessor.
            var examType = runtimeEntityType.AddProperty(
                "ExamType",
                typeof(ExamType),
                propertyInfo: typeof(ExamCandidate).GetProperty("ExamType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<ExamType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 20,
                propertyAccessMode: PropertyAccessMode.PreferField,
                providerPropertyType: typeof(string));
            // The sentinel is given in its stored string form and converted back to the enum. The
            // member whose string is "Bece" is the value EF treats as not set.
            examType.SetSentinelFromProviderValue("Bece");
            examType.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Optional and up to 50 characters. It is one of the columns in the filtered unique
            // index2 below.
            var indexNumber = runtimeEntityType.AddProperty(
                "IndexNumber",
                typeof(string),
                propertyInfo: typeof(ExamCandidate).GetProperty("IndexNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<IndexNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                maxLength: 50);
            indexNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Optional free text, capped at 2000 characters in the column.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(ExamCandidate).GetProperty("Notes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                maxLength: 2000);
            notes.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Stored as a string like ExamType, at most 20 characters, and read through the
            // backing field.
            var registrationStatus = runtimeEntityType.AddProperty(
                "RegistrationStatus",
                typeof(ExamCandidateRegistrationStatus),
                propertyInfo: typeof(ExamCandidate).GetProperty("RegistrationStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<RegistrationStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                maxLength: 20,
                propertyAccessMode: PropertyAccessMode.PreferField,
                providerPropertyType: typeof(string));
            // The member stored as "Draft" is treated as the unset value for this property.
            registrationStatus.SetSentinelFromProviderValue("Draft");
            registrationStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Required. It is the first column of both composite unique indexes, so those indexes
            // can also serve lookups by school alone.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(ExamCandidate).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Required. It is the foreign key for CreateForeignKey4 and is part of index3.
            var studentId = runtimeEntityType.AddProperty(
                "StudentId",
                typeof(Guid),
                propertyInfo: typeof(ExamCandidate).GetProperty("StudentId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<StudentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            studentId.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // Comes from BaseEntity like Id and CreatedAt. It is nullable, so no sentinel is
            // needed.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", (object?)NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone. The composite unique indexes below are alternate
            // uniqueness rules, not keys.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Indexes on AcademicYearId, CertificateId and StudentId cover joins and lookups on
            // those foreign key columns.
            var index = runtimeEntityType.AddIndex(
                new[] { academicYearId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { certificateId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { studentId });

            // Within one school, academic year and exam type, no two candidates may share an index
            // number. For example, two rows with the same school and year, both of the "Bece" type
            // and both numbered "001", fail on save.
            var index2 = runtimeEntityType.AddIndex(
                new[] { schoolId, academicYearId, examType, indexNumber },
                unique: true);
            // The filter is raw SQL with a quoted column name, so it must match the IndexNumber
            // column exactly. Because of the filter, any number of candidates whose index number
            // is still null can coexist.
            index2.AddAnnotation("Relational:Filter", "\"IndexNumber\" IS NOT NULL");

            // A student can be registered only once per school, academic year and exam type. The
            // same student in the same year under a different exam type is a separate, allowed
            // row.
            var index3 = runtimeEntityType.AddIndex(
                new[] { schoolId, studentId, academicYearId, examType },
                unique: true);

            // The returned entity type is the declaringEntityType the CreateForeignKey methods
            // expect.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AcademicYearId to the principal's "Id" key. It expects declaringEntityType to be
        /// the type returned by Create.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required with restrict, so an AcademicYear that still has candidates cannot be
            // deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AcademicYearId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                required: true);

            // The navigation lives on the dependent side and is set through the auto-property
            // backing field. No inverse navigation is added on AcademicYear here.
            var academicYear = declaringEntityType.AddNavigation("AcademicYear",
                runtimeForeignKey,
                onDependent: true,
                typeof(AcademicYear),
                propertyInfo: typeof(ExamCandidate).GetProperty("AcademicYear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<AcademicYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // Returns the foreign key so the caller can hold on to the relationship.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but it leaves required unset and uses the nullable
        /// CertificateId column.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The certificate link is optional because CertificateId is nullable and required is
            // not set. A Certificate that a candidate still points at cannot be deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CertificateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            // The navigation is null when CertificateId is null, because the relationship is
            // optional.
            var certificate = declaringEntityType.AddNavigation("Certificate",
                runtimeForeignKey,
                onDependent: true,
                typeof(Certificate),
                propertyInfo: typeof(ExamCandidate).GetProperty("Certificate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<Certificate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // Returns the optional relationship to the caller.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The only relationship here with cascade on a required column that has no navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This relationship has no navigation on ExamCandidate, so the school is reached only
            // through SchoolId. Deleting the school deletes its candidates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Returns without calling AddNavigation, which is why the entity declares three
            // navigations for four foreign keys.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Required link from StudentId to the principal's "Id" key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting a Student deletes its candidates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StudentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The dependent-side navigation to Student, backed by the auto-property field like the
            // others.
            var student = declaringEntityType.AddNavigation("Student",
                runtimeForeignKey,
                onDependent: true,
                typeof(Student),
                propertyInfo: typeof(ExamCandidate).GetProperty("Student", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExamCandidate).GetField("<Student>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // Returns the Student relationship to the caller.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the entity as a whole rather than for single columns.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations mean the entity maps only to a plain
            // table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The physical table name is ExamCandidates. It is also the table that the unique
            // index filter above applies to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ExamCandidates");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
