#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attributes mark the class as Entity Framework Core infrastructure rather than
    /// application API, and they silence the CA1810 analyzer rule about static field
    /// initialization.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SchoolPaystackSubaccountEntityType
    {
        /// <summary>
        /// Returns the registered entity so it can be passed to CreateForeignKey1 as the declaring
        /// type and to CreateAnnotations. With the default null baseEntityType, no base entity is
        /// registered, so Id, CreatedAt and UpdatedAt, which are declared on BaseEntity, are mapped
        /// as this entity's own columns.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts state up front how many members the calls below add: sixteen AddProperty
            // calls, one navigation, one foreign key, one unnamed index and one key. Adding or
            // removing a member here means updating its count as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolPaystackSubaccount",
                typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount),
                baseEntityType,
                propertyCount: 16,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Inherited members are looked up on BaseEntity because DeclaredOnly only finds
            // members declared on the searched type, so a lookup on the subclass would return
            // null. Throw makes a change to the Id of an already saved entity fail instead of
            // rewriting the key. OnAdd with the sentinel means an added entity whose Id still
            // equals the Guid default gets a value from EF, while any other Id is kept as given.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy tells Npgsql not to back this Guid key with an identity or serial
            // column. Every property below carries the same annotation.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // maxLength caps the column, so AccountName maps to varchar(200) under Npgsql.
            // PostgreSQL rejects a longer value when the row is written, and EF itself does not
            // check the length before saving.
            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("AccountName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<AccountName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200);
            accountName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AccountNumber is held as a string of up to 50 characters, so leading zeros and
            // non-digit characters survive storage unchanged.
            var accountNumber = runtimeEntityType.AddProperty(
                "AccountNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("AccountNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<AccountNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 50);
            accountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AccountType allows only 10 characters. An 11-character value reaches the database
            // and fails there on insert or update.
            var accountType = runtimeEntityType.AddProperty(
                "AccountType",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("AccountType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<AccountType>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 10);
            accountType.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AddedBy allows up to 256 characters.
            var addedBy = runtimeEntityType.AddProperty(
                "AddedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("AddedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<AddedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 256);
            addedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BankCode is limited to 20 characters and, like the account number, is stored as text
            // rather than as a number.
            var bankCode = runtimeEntityType.AddProperty(
                "BankCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("BankCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<BankCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20);
            bankCode.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var bankName = runtimeEntityType.AddProperty(
                "BankName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("BankName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<BankName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200);
            bankName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no value generation in this mapping, so whatever the code sets before
            // saving is stored as it is. Its sentinel equals default(DateTimeOffset): year 1 with
            // a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new System.DateTimeOffset(new System.DateTime(1, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified), new System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsActive is a non-nullable column. With no value generation set, false is written as
            // an ordinary value like true.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsVerified follows the same rules as IsActive: a required bool with false as its
            // sentinel.
            var isVerified = runtimeEntityType.AddProperty(
                "IsVerified",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("IsVerified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<IsVerified>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            isVerified.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PercentageCharge is a required decimal. No precision or scale is set here, so the
            // column takes Npgsql's default numeric mapping for decimal.
            var percentageCharge = runtimeEntityType.AddProperty(
                "PercentageCharge",
                typeof(decimal),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("PercentageCharge", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<PercentageCharge>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: 0m);
            percentageCharge.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PrimaryContactEmail and PrimaryContactName are the only string properties explicitly
            // marked nullable in this method. A null value is stored as SQL NULL, still under the
            // stated length cap.
            var primaryContactEmail = runtimeEntityType.AddProperty(
                "PrimaryContactEmail",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("PrimaryContactEmail", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<PrimaryContactEmail>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            primaryContactEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var primaryContactName = runtimeEntityType.AddProperty(
                "PrimaryContactName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("PrimaryContactName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<PrimaryContactName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            primaryContactName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is the column that CreateForeignKey1 later finds by name to build the
            // foreign key. It has no value generation, so it must be set to an existing school's
            // Id before saving.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubaccountCode allows up to 100 characters.
            var subaccountCode = runtimeEntityType.AddProperty(
                "SubaccountCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("SubaccountCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<SubaccountCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 100);
            subaccountCode.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable value-type property here, so it stays null until the
            // code assigns it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key uses Id alone. Together with the Throw save behavior above, a row's
            // key cannot change after it is first saved.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The unique index allows at most one row per school. For example, inserting a second
            // subaccount with the same SchoolId fails with a unique-constraint error from
            // PostgreSQL.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Requires a declaring entity that already has a SchoolId property, which Create provides,
        /// and a principal whose Id key exists. Otherwise FindProperty or FindKey returns null.
        /// Being unique and required makes the relationship one-to-one: each subaccount must
        /// reference a school, and each school has at most one subaccount. Cascade means deleting
        /// the school also deletes its subaccount.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true);

            // onDependent places the School navigation on the subaccount side and binds it to the
            // School property and its auto-property backing field. This call adds no inverse
            // navigation on the principal.
            var school = declaringEntityType.AddNavigation("School",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.School),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetProperty("School", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolPaystackSubaccount).GetField("<School>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The created foreign key is returned so that model assembly can keep a reference to
            // the relationship.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Must be given the entity returned by Create, because it only annotates that entity's
        /// relational mapping.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view settings map the entity to a plain
            // table in the connection's default schema, not to a view, function or raw query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Reads and writes target the table SchoolPaystackSubaccounts under exactly this name,
            // which differs from the entity's type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolPaystackSubaccounts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
