/*
 * Describes the Certificate entity to EF Core as ready-built runtime metadata instead of a model
 * built from configuration at startup. Create adds the entity type to a shared RuntimeModel with
 * its thirty scalar properties, its primary key and seven indexes. The four CreateForeignKey
 * methods then link it to principal entity types supplied by the caller, and CreateAnnotations
 * maps it to the Certificates table. The foreign key methods look properties and keys up by name,
 * so Create must already have run for this type and for each principal. The disabled warnings
 * cover index locals that are assigned but never read, and uses of obsolete members.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute marks the class as EF Core internal surface, meaning application code is not
    /// meant to call it directly and its shape follows what the runtime model expects.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class CertificateEntityType
    {
        /// <summary>
        /// Returns the entity type it registers on model, so the caller can pass it to the foreign
        /// key and annotation methods later. baseEntityType stays null unless a parent type is
        /// supplied, in which case Certificate is registered as derived from it. The locals holding
        /// each property are reused at the end for the key and the indexes, so renaming or removing
        /// a property means updating those references too.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity's collections up front and match what this method and the
            // foreign key methods add: thirty properties, three navigations (AcademicYear,
            // Student, Term), four foreign keys, seven unnamed indexes and one key. Keep them in
            // step when members are added or removed.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Certificate",
                typeof(global::RalleTo.Domain.Entities.Certificate),
                baseEntityType,
                propertyCount: 30,
                navigationCount: 3,
                foreignKeyCount: 4,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Id is declared on BaseEntity, and DeclaredOnly limits reflection to members declared
            // on the type searched, so the lookup has to use BaseEntity; searching Certificate
            // would return null. With OnAdd and an empty-Guid sentinel, a new Certificate added
            // with Id equal to Guid.Empty gets a generated key, while any other Guid is kept as
            // given. Throw makes SaveChanges fail if a tracked entity's Id is changed after it has
            // been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            // With no Npgsql strategy the column is not an identity or serial column, so the OnAdd
            // Guid is produced on the EF side when the entity is added, not by a database
            // sequence.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AcademicYearId is a required Guid with no value generation, so the application must
            // set it before saving; the empty Guid serves only as the unset marker. It is the
            // dependent column of the required foreign key built in CreateForeignKey1, and it gets
            // its own index below.
            var academicYearId = runtimeEntityType.AddProperty(
                "AcademicYearId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("AcademicYearId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<AcademicYearId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            // Every property in this method carries the same None annotation, which keeps Npgsql
            // from attaching any database-side value generation to its column.
            academicYearId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AchievementText is required because nullable is not passed, so the column is NOT
            // NULL; with maxLength 1000 Npgsql maps it to character varying(1000), and a longer
            // string is rejected by the database on save. PreferField makes EF read and write the
            // auto-property backing field directly, bypassing any setter logic.
            var achievementText = runtimeEntityType.AddProperty(
                "AchievementText",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("AchievementText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<AchievementText>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 1000);
            achievementText.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ApprovedAt is a nullable DateTimeOffset, so the column allows NULL and stays empty
            // until a value is assigned.
            var approvedAt = runtimeEntityType.AddProperty(
                "ApprovedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("ApprovedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<ApprovedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            approvedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ApprovedBy is an optional string capped at 256 characters, the same cap used for
            // CreatedBy and SubmittedBy.
            var approvedBy = runtimeEntityType.AddProperty(
                "ApprovedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("ApprovedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<ApprovedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 256);
            approvedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BatchId is an optional Guid. None of the four foreign keys uses it, so it is a plain
            // column with no referential constraint; it is only indexed for lookups.
            var batchId = runtimeEntityType.AddProperty(
                "BatchId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("BatchId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<BatchId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            batchId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CertificateNumber is optional and capped at 50 characters. Its uniqueness is
            // enforced by the filtered unique index below, which covers only rows where the number
            // is set.
            var certificateNumber = runtimeEntityType.AddProperty(
                "CertificateNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("CertificateNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<CertificateNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            certificateNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt comes from BaseEntity and is a required DateTimeOffset. Its sentinel (year
            // 1, zero offset) equals default(DateTimeOffset), so an instance whose CreatedAt was
            // never set holds exactly that value. It has no value generation here, so nothing in
            // this model fills it in.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.DateTimeOffset(new System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Unlike CreatedAt, CreatedBy is found on Certificate, not on BaseEntity, because
            // DeclaredOnly only finds it on the type that declares it. It is a required string of
            // at most 256 characters.
            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<CreatedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 256);
            createdBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // FileUrl is optional and has no maxLength, so Npgsql maps it to an unbounded text
            // column rather than character varying(n).
            var fileUrl = runtimeEntityType.AddProperty(
                "FileUrl",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("FileUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<FileUrl>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            fileUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaperSize is an enum whose provider type is string, so the column holds text of at
            // most 10 characters instead of the enum's numeric value, and the conversion between
            // the two runs on every read and write.
            var paperSize = runtimeEntityType.AddProperty(
                "PaperSize",
                typeof(global::RalleTo.Domain.Enums.CertificatePaperSize),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("PaperSize", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<PaperSize>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 10,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string: "A4" is converted back through the
            // property's converter, and the resulting enum member counts as the unset value, not
            // the member whose numeric value is zero.
            paperSize.SetSentinelFromProviderValue("A4");
            // The same None annotation applies here; a string-backed enum column gets no
            // database-side default or generation from Npgsql.
            paperSize.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PrimaryColor is an optional string limited to 10 characters; a longer value fails at
            // the database on save.
            var primaryColor = runtimeEntityType.AddProperty(
                "PrimaryColor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("PrimaryColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<PrimaryColor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 10);
            primaryColor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ReturnedReason is an optional string capped at 500 characters.
            var returnedReason = runtimeEntityType.AddProperty(
                "ReturnedReason",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("ReturnedReason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<ReturnedReason>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);
            returnedReason.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is a required Guid and the dependent column of the cascading foreign key
            // built in CreateForeignKey2. It leads the composite index with Status below.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SecondaryColor has the same shape as PrimaryColor: optional, at most 10 characters.
            var secondaryColor = runtimeEntityType.AddProperty(
                "SecondaryColor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("SecondaryColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<SecondaryColor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 10);
            secondaryColor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory1Name and Signatory2Name share a 200-character cap, and the two title
            // properties share a 100-character cap, so the two signatory slots are stored with
            // identical limits.
            var signatory1Name = runtimeEntityType.AddProperty(
                "Signatory1Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory1Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory1Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 200);
            signatory1Name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory1Title is optional and at most 100 characters.
            var signatory1Title = runtimeEntityType.AddProperty(
                "Signatory1Title",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory1Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory1Title>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 100);
            signatory1Title.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory1UseElectronicSignature is a required bool, and its sentinel false equals
            // the CLR default, so an unset flag and an explicit false look the same to EF.
            var signatory1UseElectronicSignature = runtimeEntityType.AddProperty(
                "Signatory1UseElectronicSignature",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory1UseElectronicSignature", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory1UseElectronicSignature>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: false);
            signatory1UseElectronicSignature.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory2Name matches Signatory1Name: optional, at most 200 characters.
            var signatory2Name = runtimeEntityType.AddProperty(
                "Signatory2Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory2Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory2Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 200);
            signatory2Name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory2Title matches Signatory1Title: optional, at most 100 characters.
            var signatory2Title = runtimeEntityType.AddProperty(
                "Signatory2Title",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory2Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory2Title>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 100);
            signatory2Title.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Signatory2UseElectronicSignature mirrors the first signatory's flag: required, with
            // false as its sentinel.
            var signatory2UseElectronicSignature = runtimeEntityType.AddProperty(
                "Signatory2UseElectronicSignature",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Signatory2UseElectronicSignature", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Signatory2UseElectronicSignature>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: false);
            signatory2UseElectronicSignature.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Status is an ApprovalStatus enum stored as text of at most 20 characters. It is the
            // second column of the composite index with SchoolId.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.ApprovalStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The enum member whose stored string is "Draft" is treated as the unset value of
            // Status.
            status.SetSentinelFromProviderValue("Draft");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // StudentId is a required Guid and the dependent column of the cascading foreign key
            // with the Student navigation built in CreateForeignKey3.
            var studentId = runtimeEntityType.AddProperty(
                "StudentId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("StudentId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<StudentId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            studentId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubmittedAt is nullable, like ApprovedAt, and stays NULL until a value is assigned.
            var submittedAt = runtimeEntityType.AddProperty(
                "SubmittedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("SubmittedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<SubmittedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            submittedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubmittedBy is an optional string of at most 256 characters.
            var submittedBy = runtimeEntityType.AddProperty(
                "SubmittedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("SubmittedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<SubmittedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 256);
            submittedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // TermId is a nullable Guid, which is what makes the foreign key in CreateForeignKey4
            // optional: a certificate with a null TermId is not linked to any term.
            var termId = runtimeEntityType.AddProperty(
                "TermId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("TermId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<TermId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            termId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Title is required and capped at 200 characters; nullable is not passed, so the
            // column is NOT NULL.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Title>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 200);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Type is a CertificateType enum stored as text of at most 30 characters.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::RalleTo.Domain.Enums.CertificateType),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Type>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 30,
                providerPropertyType: typeof(string));
            // The enum member whose stored string is "Graduation" serves as the unset value of
            // Type.
            type.SetSentinelFromProviderValue("Graduation");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is declared on BaseEntity, so it is found there, and it is nullable, so a
            // row never updated can keep NULL.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // VerificationToken is optional and capped at 32 characters. The filtered unique index
            // below lets one token identify at most one certificate.
            var verificationToken = runtimeEntityType.AddProperty(
                "VerificationToken",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("VerificationToken", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<VerificationToken>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 32);
            verificationToken.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key consists of Id alone. Each foreign key method below looks for a key on the
            // principal's Id property in the same way, so every link is a single Guid column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Setting the key as primary is what lets the runtime identify and track certificates
            // by Id. Without it the entity would have a key but no primary key.
            runtimeEntityType.SetPrimaryKey(key);

            // The index on AcademicYearId lets rows that reference a given academic year be found
            // without a full scan, for example when a Restrict delete checks for referencing rows.
            var index = runtimeEntityType.AddIndex(
                new[] { academicYearId });

            // This index on BatchId is the only database support for that column, because it has
            // no foreign key constraint.
            var index0 = runtimeEntityType.AddIndex(
                new[] { batchId });

            // The unique index on CertificateNumber rejects a second row that has the same
            // non-null number.
            var index1 = runtimeEntityType.AddIndex(
                new[] { certificateNumber },
                unique: true);
            // The filter leaves rows with a null number out of the index, so any number of
            // unnumbered certificates can exist. The column name is quoted because PostgreSQL
            // folds unquoted identifiers to lower case and would not match the mixed-case column.
            index1.AddAnnotation("Relational:Filter", "\"CertificateNumber\" IS NOT NULL");

            // Indexes StudentId, the column of the cascading foreign key to Student, so deleting a
            // student can find its certificates quickly.
            var index2 = runtimeEntityType.AddIndex(
                new[] { studentId });

            // Indexes TermId. Rows with a null TermId are still included, since this index has no
            // filter.
            var index3 = runtimeEntityType.AddIndex(
                new[] { termId });

            // The unique index on VerificationToken guarantees that a token lookup matches at most
            // one row.
            var index4 = runtimeEntityType.AddIndex(
                new[] { verificationToken },
                unique: true);
            // As with CertificateNumber, only rows with a token are indexed, so certificates with
            // no token do not conflict with each other.
            index4.AddAnnotation("Relational:Filter", "\"VerificationToken\" IS NOT NULL");

            // Column order matters in this composite index: it serves filters on SchoolId alone or
            // on SchoolId and Status together, but not on Status alone.
            var index5 = runtimeEntityType.AddIndex(
                new[] { schoolId, status });

            // At this point the entity has no relationships and no table mapping; the caller still
            // has to run the foreign key methods and CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType is the Certificate entity returned by Create, and
        /// principalEntityType is whatever type the caller passes as the academic year side. The
        /// key is looked up on that principal's Id property.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey resolve by name on already-built metadata, so this call
            // works only after Create has run for both types. Restrict with required true means
            // AcademicYearId must reference an existing row, and deleting a referenced academic
            // year is refused instead of removing its certificates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AcademicYearId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);

            // onDependent true puts the AcademicYear navigation on Certificate, pointing to the
            // principal. Its backing field is resolved the same way as the scalar properties.
            declaringEntityType.AddNavigation("AcademicYear",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AcademicYear),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("AcademicYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<AcademicYear>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The returned key lets the caller attach an inverse navigation on the principal side,
            // if it has one.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolId to the principal's Id. Unlike the other three methods, this one adds no
        /// navigation, so Certificate reaches the school only through the scalar SchoolId.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a school also deletes all of its certificates, both for
            // entities EF is tracking and through the database constraint.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The key is returned so the caller can still attach an inverse navigation on the
            // principal side.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StudentId to the principal's Id and adds the Student navigation on Certificate.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade with required true: every certificate needs an existing student, and
            // deleting a student removes that student's certificates as well.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StudentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The navigation lives on the dependent side, so loading a certificate can include its
            // Student through this property.
            declaringEntityType.AddNavigation("Student",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Student),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Student", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Student>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TermId to the principal's Id. required is not passed, so this relationship is
        /// optional, which matches the nullable TermId.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Restrict here means a term that certificates still reference cannot be deleted;
            // certificates with a null TermId do not hold any term back.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TermId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // Adds the Term navigation on Certificate. It stays null when TermId is null.
            declaringEntityType.AddNavigation("Term",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Term),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetProperty("Term", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Certificate).GetField("<Term>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The key is returned to the caller, as in the other foreign key methods.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational annotations that map the entity to exactly one table and to no view,
        /// function or SQL query. This must run on the same entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not read through a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table uses the model's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the entity is not mapped to a raw query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All of the property columns and indexes above belong to the Certificates table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Certificates");
            // A null view name means the entity is not mapped to a view for reads.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A null view schema goes with the null view name, since no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
