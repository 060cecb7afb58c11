/*
 * Builds the runtime metadata that Entity Framework Core uses to map the AttendanceRecord entity
 * to PostgreSQL through Npgsql. Create registers the eleven scalar properties, the primary key and
 * three indexes, and it has to run first because the three CreateForeignKey methods look those
 * properties up by name on the declaring type. Each foreign-key method links one Guid column to
 * the Id key of a principal entity type passed in by the caller, and two of them also attach a
 * navigation. CreateAnnotations then maps the type to the AttendanceRecords table with no schema,
 * view, function or SQL query.
 */
namespace ZalraNex.Database.CompiledModels
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AttendanceRecordEntityType
    {
        /// <summary>
        /// Returns the entity type with properties, key and indexes in place but no relationships,
        /// so the result must be passed on to the CreateForeignKey methods and CreateAnnotations.
        /// baseEntityType is forwarded unchanged to AddEntityType.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The capacity counts must match what is added below: 11 properties (Id through
            // UpdatedAt), 2 navigations (Enrollment, Term), 3 foreign keys, 3 unnamed indexes and
            // 1 key. Adding or removing a member means updating the matching count here.
            var runtimeEntityType = model.AddEntityType("RalleTo.Domain.Entities.AttendanceRecord", typeof(global::RalleTo.Domain.Entities.AttendanceRecord), baseEntityType, propertyCount: 11, navigationCount: 2, foreignKeyCount: 3, unnamedIndexCount: 3, keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity rather than AttendanceRecord
            // because DeclaredOnly reflection only finds members on the type that declares them.
            // Id gets a value when the entity is added, and changing it after a save throws
            // because of PropertySaveBehavior.Throw.
            var id = runtimeEntityType.AddProperty("Id", typeof(global::System.Guid), typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd, sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"), afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // The None strategy means Npgsql does not create an identity or serial column for this
            // key. Every property in this method carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no valueGenerated argument, so the database does not fill it in. Its
            // value comes from whatever the entity holds when it is saved.
            var createdAt = runtimeEntityType.AddProperty("CreatedAt", typeof(global::System.DateTimeOffset), typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.Zero));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Date is a DateOnly, so records are keyed to calendar days with no time of day. Both
            // composite indexes below use it.
            var date = runtimeEntityType.AddProperty("Date", typeof(global::System.DateOnly), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("Date", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<Date>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.DateOnly(1, 1, 1));
            date.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var enrollmentId = runtimeEntityType.AddProperty("EnrollmentId", typeof(global::System.Guid), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("EnrollmentId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<EnrollmentId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            enrollmentId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var markedAt = runtimeEntityType.AddProperty("MarkedAt", typeof(global::System.DateTimeOffset), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("MarkedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<MarkedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.Zero));
            markedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MarkedBy is not marked nullable, so it is a required column capped at 256
            // characters.
            var markedBy = runtimeEntityType.AddProperty("MarkedBy", typeof(string), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("MarkedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<MarkedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), maxLength: 256);
            markedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Note is the only optional string. It is limited to 500 characters.
            var note = runtimeEntityType.AddProperty("Note", typeof(string), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("Note", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<Note>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), nullable: true, maxLength: 500);
            note.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var schoolId = runtimeEntityType.AddProperty("SchoolId", typeof(global::System.Guid), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Status is an enum that is stored as a string of at most 20 characters
            // (providerPropertyType string). Renaming an enum member therefore changes the stored
            // text, and rows that hold the old name may no longer convert back to the enum.
            var status = runtimeEntityType.AddProperty("Status", typeof(global::RalleTo.Domain.Enums.AttendanceStatus), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), maxLength: 20, providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and converted back to the enum. The enum
            // value that "Present" maps to is then treated as the not-set value for Status.
            status.SetSentinelFromProviderValue("Present");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var termId = runtimeEntityType.AddProperty("TermId", typeof(global::System.Guid), typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("TermId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<TermId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            termId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is nullable and comes from BaseEntity. A row that has never been updated
            // can hold null.
            var updatedAt = runtimeEntityType.AddProperty("UpdatedAt", typeof(global::System.Nullable<global::System.DateTimeOffset>), typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone. The foreign-key methods below find their principal key
            // the same way, by Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on TermId. It supports lookups by term and the Restrict check
            // when a term is deleted.
            var index = runtimeEntityType.AddIndex(
                new[] { termId });

            // Unique on (EnrollmentId, Date): one enrollment can have at most one attendance
            // record per day. A second insert for the same pair fails in the database with a
            // unique-constraint violation.
            var index0 = runtimeEntityType.AddIndex(
                new[] { enrollmentId, date },
                unique: true);

            // A non-unique (SchoolId, Date) index for day-by-day lookups within a school. It
            // places no limit on duplicates.
            var index1 = runtimeEntityType.AddIndex(
                new[] { schoolId, date });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links EnrollmentId to the principal's Id key. It is required and cascades, so deleting
        /// an enrollment also deletes its attendance records. FindProperty("EnrollmentId") depends
        /// on Create having run first.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EnrollmentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The Enrollment navigation sits on the dependent side (onDependent: true) and is
            // backed by the auto-property's compiler-named field.
            declaringEntityType.AddNavigation("Enrollment", runtimeForeignKey, onDependent: true, typeof(global::RalleTo.Domain.Entities.Enrollment), propertyInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("Enrollment", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<Enrollment>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolId to the principal's Id as a required, cascading key. No navigation is
        /// added, so the school is reached only through the SchoolId value.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TermId to the principal's Id with Restrict, so deleting a term that still has
        /// attendance records is refused instead of cascading. The key is required, so every record
        /// must reference a term.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TermId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);

            // The Term navigation is declared on AttendanceRecord. It is the second of the two
            // navigations counted in Create.
            declaringEntityType.AddNavigation("Term", runtimeForeignKey, onDependent: true, typeof(global::RalleTo.Domain.Entities.Term), propertyInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetProperty("Term", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::RalleTo.Domain.Entities.AttendanceRecord).GetField("<Term>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the type. Call it on the entity type that Create
        /// returned.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view mean the type is mapped only to a table. A
            // null schema leaves the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name used in SQL. Changing it here alone points queries at a different
            // table than the one the database holds.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AttendanceRecords");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
