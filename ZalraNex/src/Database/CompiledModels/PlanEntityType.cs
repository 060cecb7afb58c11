#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as EF Core internal API, so referencing it directly from application code
    /// draws EF Core's internal-API analyzer warning.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class PlanEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for the Plan entity, which is mapped from
        /// RalleTo.Domain.Entities.Plan into this ZalraNex model. This file must stay in step with
        /// the model configuration it was generated from. A column type, length or index that
        /// differs from the live configuration makes queries and saves behave differently from
        /// migrations, so regenerate the compiled model rather than editing these values by hand.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here match what the method adds below: 22 AddProperty calls, one
            // key and one index created without a name, so adding or removing a property means
            // changing propertyCount too. The entity is named by the CLR type's full name. Id,
            // CreatedAt and UpdatedAt are read from BaseEntity but are added as properties of this
            // entity type, so they are columns of the same table and not inherited through an EF
            // base type.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.Plan",
                typeof(global::RalleTo.Domain.Entities.Plan),
                baseEntityType,
                propertyCount: 22,
                unnamedIndexCount: 1,
                keyCount: 1);

            // DeclaredOnly finds Id only where BaseEntity itself declares it, and the field name
            // is that of an auto-property backing field, so moving Id to another class or giving
            // it an explicit field makes these lookups return null. PropertySaveBehavior.Throw
            // makes SaveChanges throw if Id changes on an entity that is already saved.
            // ValueGenerated.OnAdd means a Plan added while its Id still equals the sentinel gets
            // a generated key instead of that value.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None keeps Npgsql from treating this Guid key as an identity or serial
            // column.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A non-nullable bool becomes a NOT NULL column. ValueGenerated.Never makes EF send
            // the CLR value on every insert, false included, rather than leaving the column to a
            // database default.
            var aiDraftingEnabled = runtimeEntityType.AddProperty(
                "AiDraftingEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("AiDraftingEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<AiDraftingEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            aiDraftingEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Precision 10 and scale 2 give a numeric(10,2) column: at most eight digits before
            // the decimal point, so 99999999.99 is the largest value. PostgreSQL rounds extra
            // decimals to the scale when storing, so 1234.567 is saved and read back as 1234.57,
            // and a value of 100000000 or more fails the save with a numeric overflow.
            var amountMajor = runtimeEntityType.AddProperty(
                "AmountMajor",
                typeof(decimal),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("AmountMajor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<AmountMajor>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                precision: 10,
                scale: 2,
                sentinel: 0.0m);
            amountMajor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var assessEnabled = runtimeEntityType.AddProperty(
                "AssessEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("AssessEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<AssessEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            assessEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A nullable string, so a C# null is stored as SQL NULL, which is distinct from the
            // JSON text null held as a jsonb value.
            var availableFeaturesJson = runtimeEntityType.AddProperty(
                "AvailableFeaturesJson",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("AvailableFeaturesJson", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<AvailableFeaturesJson>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            availableFeaturesJson.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Because the column is jsonb, PostgreSQL parses the string on write and rejects text
            // that is not valid JSON, failing the whole save. jsonb keeps no insignificant
            // whitespace or key order and keeps only the last value of a duplicated key, so the
            // string read back can differ from the one written, and callers should compare parsed
            // JSON rather than raw text.
            availableFeaturesJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // No nullable argument is given, so Code is required and its column is NOT NULL.
            // maxLength 20 sets the column length limit: a 21-character code is rejected by
            // PostgreSQL when saved, not truncated.
            var code = runtimeEntityType.AddProperty(
                "Code",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("Code", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<Code>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            code.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means neither EF nor the database fills CreatedAt. A Plan saved
            // without setting it stores the type's default value as-is, not NULL and not the
            // current time.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Like the other feature flags, this is a required bool that EF writes on every
            // insert.
            var customDomainEnabled = runtimeEntityType.AddProperty(
                "CustomDomainEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("CustomDomainEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<CustomDomainEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            customDomainEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The explicit boolean column type here and on several other flags names the same type
            // Npgsql picks for a CLR bool, so flags without this annotation, such as
            // AiDraftingEnabled and IsActive, map to boolean columns just the same.
            customDomainEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            var expenseTrackingEnabled = runtimeEntityType.AddProperty(
                "ExpenseTrackingEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("ExpenseTrackingEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<ExpenseTrackingEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            expenseTrackingEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            expenseTrackingEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            var feeBillingEnabled = runtimeEntityType.AddProperty(
                "FeeBillingEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("FeeBillingEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<FeeBillingEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            feeBillingEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            feeBillingEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            var inventoryManagementEnabled = runtimeEntityType.AddProperty(
                "InventoryManagementEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("InventoryManagementEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<InventoryManagementEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            inventoryManagementEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            inventoryManagementEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            // A required bool with no value generation. A new Plan is saved with whatever IsActive
            // holds, so one left at false is stored as inactive.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required, limited to 50 characters, and not indexed, so unlike Code two plans may
            // share a Name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 50);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Mapped exactly like AvailableFeaturesJson: a nullable jsonb column. Nothing in this
            // mapping keeps the two lists disjoint, so a feature can appear in both or in neither.
            var notAvailableFeaturesJson = runtimeEntityType.AddProperty(
                "NotAvailableFeaturesJson",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("NotAvailableFeaturesJson", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<NotAvailableFeaturesJson>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            notAvailableFeaturesJson.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The same jsonb rules apply here: invalid JSON fails the save, and the text read back
            // may differ in spacing and key order from the text written.
            notAvailableFeaturesJson.AddAnnotation("Relational:ColumnType", "jsonb");

            var parentPortalEnabled = runtimeEntityType.AddProperty(
                "ParentPortalEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("ParentPortalEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<ParentPortalEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            parentPortalEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            parentPortalEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            var payrollEnabled = runtimeEntityType.AddProperty(
                "PayrollEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("PayrollEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<PayrollEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            payrollEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            payrollEnabled.AddAnnotation("Relational:ColumnType", "boolean");

            // A 32-bit int on an integer column, so every C# int value fits. No check constraint
            // is declared, so zero and negative values are stored as given.
            var recordYears = runtimeEntityType.AddProperty(
                "RecordYears",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("RecordYears", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<RecordYears>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);
            recordYears.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // integer is Npgsql's default type for a CLR int, so this annotation does not change
            // the column type; it spells it out.
            recordYears.AddAnnotation("Relational:ColumnType", "integer");

            // A required integer column with a sentinel of 0. ValueGenerated.Never means 0 is
            // written like any other value rather than treated as unset.
            var smsCredit = runtimeEntityType.AddProperty(
                "SmsCredit",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("SmsCredit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<SmsCredit>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);
            smsCredit.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            smsCredit.AddAnnotation("Relational:ColumnType", "integer");

            // A required 32-bit integer column; no limit or range check is declared in this
            // mapping.
            var staffCount = runtimeEntityType.AddProperty(
                "StaffCount",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("StaffCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<StaffCount>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);
            staffCount.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            staffCount.AddAnnotation("Relational:ColumnType", "integer");

            // A required 32-bit integer column like StaffCount. This mapping ties it to no other
            // column.
            var studentCount = runtimeEntityType.AddProperty(
                "StudentCount",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("StudentCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<StudentCount>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);
            studentCount.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            studentCount.AddAnnotation("Relational:ColumnType", "integer");

            // The nullable DateTimeOffset maps to a nullable column, so a Plan whose UpdatedAt is
            // null stores SQL NULL. No value generation is declared, so EF writes the entity's
            // value as it stands.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A required bool without an explicit column type; it still maps to boolean through
            // Npgsql's default for bool.
            var whatsAppNotificationsEnabled = runtimeEntityType.AddProperty(
                "WhatsAppNotificationsEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetProperty("WhatsAppNotificationsEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.Plan).GetField("<WhatsAppNotificationsEnabled>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            whatsAppNotificationsEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built from the Id property object created above, so it must belong to
            // this entity type. AddKey has to come first because SetPrimaryKey takes a key that is
            // already on the entity.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // This makes Id the key EF uses for identity tracking, lookups by key and the table's
            // primary key constraint.
            runtimeEntityType.SetPrimaryKey(key);

            // A unique index on Code alone: saving a second Plan with a Code already present fails
            // with a unique-violation error from PostgreSQL. Under PostgreSQL's default
            // deterministic collations, "basic" and "BASIC" are different values and can both be
            // stored. The index has no name, so it is the one counted by unnamedIndexCount.
            var index = runtimeEntityType.AddIndex(
                new[] { code },
                unique: true);

            // Returns the entity type so the caller can add more metadata to it, such as the
            // annotations set in CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational mapping annotations to the entity type that Create produced. It
        /// changes the instance passed in and returns nothing, so it must be given the same object
        /// Create returned.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SQL query and view entries below,
            // records that Plan maps only to a table and not to a function, raw SQL query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // With no schema set for this entity, the table name is used without one here. The
            // model's default schema, if one is set, or else the connection's search_path decides
            // which schema holds the table.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // EF quotes this name, so in PostgreSQL the table is "Plans" with a capital P. Raw SQL
            // must write it quoted, because an unquoted Plans is folded to plans and names a
            // different table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Plans");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
