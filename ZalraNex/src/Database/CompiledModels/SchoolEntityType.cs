/*
 * Registers the School entity in an EF Core runtime model instead of building it by convention.
 * Create adds Id first and then the other scalar properties in ascending name order, each bound to
 * its public property and auto-property backing field, then the Guid primary key and five indexes,
 * and returns the entity type. CreateForeignKey1 and CreateForeignKey2 take that type as the
 * dependent side and look up PlanId and SchoolGroupId by name, so Create must already have run for
 * School and for the principal type passed in. CreateAnnotations maps the type to its table. The
 * methods are static and keep no state of their own; everything they build lives in the
 * RuntimeModel handed to Create.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Runtime metadata for the School entity, read in place of building the model by convention at
    /// startup. Every name, length, nullability and index here has to match the EF configuration
    /// and the database schema, or queries and saves will disagree with the real table.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SchoolEntityType
    {
        /// <summary>
        /// Builds the School entity type with its 57 scalar properties, primary key and five
        /// indexes. The counts passed to AddEntityType size internal storage and must stay equal to
        /// what is added below; the two foreign keys and navigations are attached separately by
        /// CreateForeignKey1 and CreateForeignKey2.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The string name and the typeof argument must name the same CLR type. baseEntityType
            // defaults to null, which makes School a root type, so the members it inherits from
            // BaseEntity (Id, CreatedAt and UpdatedAt) are added below as School's own properties.
            // Each capacity argument has to track the additions by count. For example, adding a
            // 58th scalar property means raising propertyCount to 58, and a sixth index means
            // unnamedIndexCount: 6.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.School",
                typeof(global::RalleTo.Domain.Entities.School),
                baseEntityType,
                propertyCount: 57,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is inherited from BaseEntity, so reflection looks on BaseEntity with
            // DeclaredOnly; looking on School would find nothing. It is generated on add, so an
            // all-zero Guid (the sentinel) marks a new row, and changing it after save throws.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                maxLength: null,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd);
            // No Npgsql identity or serial strategy applies, which fits a Guid key that EF creates
            // on the client side.
            iD.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // GetProperty and GetField search only members declared on School itself: the public
            // instance property and the non-public field named <Address>k__BackingField.
            // PreferField makes EF read and write that field directly, so any logic in the
            // property's setter is bypassed when rows are loaded. If Address became a property
            // backed by a field with another name, the GetField lookup would stop matching.
            // Address is required and capped at 500 characters, so a null Address is refused by
            // the NOT NULL column on save. An empty string satisfies the nullability rule.
            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Address", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Address>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 500);
            // The None strategy only records that Npgsql must not treat this column as an identity
            // or serial column. It has no effect on the text that is stored.
            address.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The local named key holds the AdminEmail property, not key metadata; the primary key
            // is built later from iD as key1. AdminEmail is optional and shares its 256-character
            // cap with Email and NotificationEmail.
            var key = runtimeEntityType.AddProperty(
                "AdminEmail",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AdminEmail", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AdminEmail>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 256);
            key.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // key0 likewise holds a plain string property, AdminPhone. It is optional, so null and
            // an empty string are two different stored values, and code that checks for a missing
            // phone has to test for both.
            var key0 = runtimeEntityType.AddProperty(
                "AdminPhone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AdminPhone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AdminPhone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            key0.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AdmissionFormFee is a long with sentinel 0, so a fee of 0 cannot be told apart from
            // "not set" when a row is inserted.
            var admissionFormFee = runtimeEntityType.AddProperty(
                "AdmissionFormFee",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AdmissionFormFee", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AdmissionFormFee>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: 0L);
            // The fee column is not an identity column and has no default here, so the value
            // inserted is the one held in the entity's backing field, not one drawn from a
            // database sequence.
            admissionFormFee.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with no value generation and no column default in this
            // metadata, so EF includes it in every INSERT with the value the entity holds. Its
            // sentinel false is the C# default of bool.
            var admissionFormFeePassToParent = runtimeEntityType.AddProperty(
                "AdmissionFormFeePassToParent",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AdmissionFormFeePassToParent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AdmissionFormFeePassToParent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            admissionFormFeePassToParent.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The flags enum is stored as text up to 150 characters, so a combination of several
            // flag names has to fit within that length.
            var property = runtimeEntityType.AddProperty(
                "AdmissionOptionalFields",
                typeof(global::RalleTo.Domain.Enums.AdmissionOptionalField),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AdmissionOptionalFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AdmissionOptionalFields>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 150,
                providerPropertyType: typeof(string));
            // The sentinel is given in provider form, so "None" is the stored text for the CLR
            // default and counts as unset on insert.
            property.SetSentinelFromProviderValue("None");
            property.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A nullable bool stores three states: null, true and false. Code reading it has to
            // handle null separately, for example with a null check or a ?? fallback, rather than
            // treat it as a plain bool.
            var property0 = runtimeEntityType.AddProperty(
                "AiDraftingEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AiDraftingEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AiDraftingEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property0.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This has the same three-state shape as AiDraftingEnabledOverride. Null is stored as
            // SQL NULL, so a query filtering on AssessEnabledOverride == false does not return
            // rows that hold null.
            var property1 = runtimeEntityType.AddProperty(
                "AssessEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AssessEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AssessEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property1.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This property has a database default of true and sentinel true. EF leaves the column
            // out of the INSERT when the value equals the sentinel, so an explicit true falls to
            // the default, which is also true. A false is sent as written.
            var property2 = runtimeEntityType.AddProperty(
                "AttendanceAbsentPushEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AttendanceAbsentPushEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AttendanceAbsentPushEnabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: true);
            property2.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // This default must stay equal to the sentinel above. If they differed, inserting the
            // sentinel value would silently store the database default instead.
            property2.AddAnnotation("Relational:DefaultValue", true);

            // This has the same pattern with false: a value of false is left out of the INSERT and
            // the database default of false applies.
            var property3 = runtimeEntityType.AddProperty(
                "AttendanceAbsentSmsEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("AttendanceAbsentSmsEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<AttendanceAbsentSmsEnabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: false);
            // Strategy None still applies alongside OnAdd. The value comes from the column default
            // declared on the next line, not from an identity sequence.
            property3.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // With both default and sentinel at false, an explicit false and an untouched property
            // give the same stored result. For example, a School inserted with true differs from
            // the sentinel, so true is sent in the INSERT and stored.
            property3.AddAnnotation("Relational:DefaultValue", false);

            // Unlike the two attendance flags above, this bool has no OnAdd value generation and
            // no column default. EF therefore writes the entity's value on insert, including
            // false, and the database has nothing to substitute.
            var property4 = runtimeEntityType.AddProperty(
                "ClassReminderPushEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ClassReminderPushEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ClassReminderPushEnabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property4.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is required and shaped like ClassReminderPushEnabled. There is no column
            // default, so the value in the backing field at SaveChanges is what reaches the table.
            var property5 = runtimeEntityType.AddProperty(
                "ClassReminderSmsEnabled",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ClassReminderSmsEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ClassReminderSmsEnabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property5.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with no default in this metadata, and its sentinel false
            // equals the C# default of bool. Nothing here ties CollectFees to AdmissionFormFee or
            // any other column, so keeping them consistent is up to the code that sets them.
            var property6 = runtimeEntityType.AddProperty(
                "CollectFees",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("CollectFees", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<CollectFees>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property6.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is inherited from BaseEntity like Id. It has no value generation here, so
            // the code that creates the row must set it, or the sentinel, year 1 at zero offset,
            // is stored.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            // No database default is declared for CreatedAt here. The only source of its value is
            // the entity, as the comment above the property says.
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is another nullable bool override. A null, a false and a true are three
            // distinct stored values; a default of null leaves the column empty for new rows
            // unless code assigns it.
            var property7 = runtimeEntityType.AddProperty(
                "CustomDomainEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("CustomDomainEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<CustomDomainEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property7.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Domain is optional, capped at 255 characters, and is the column of the first unique
            // index added after the key. Uniqueness is checked by the database when the row is
            // saved, not by EF beforehand. A second School with an identical Domain string
            // therefore fails only at SaveChanges.
            var domain = runtimeEntityType.AddProperty(
                "Domain",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Domain", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Domain>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 255);
            domain.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Email is optional and capped at 256 characters. Unlike Domain, Name and Slug, it is
            // in none of the five indexes, so several Schools may hold the same Email.
            var property8 = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 256);
            property8.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This nullable bool override is stored as SQL NULL when unset. No default is declared
            // for it, so a new row keeps whatever the entity holds, null included.
            var property9 = runtimeEntityType.AddProperty(
                "ExpenseTrackingEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ExpenseTrackingEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ExpenseTrackingEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property9.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This follows the same three-state override pattern; equality filters on true or
            // false skip rows holding null.
            var property10 = runtimeEntityType.AddProperty(
                "FeeManagementEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("FeeManagementEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<FeeManagementEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property10.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a nullable bool override like the others in this group, with no sentinel
            // argument, because it is nullable and has no value generation.
            var property11 = runtimeEntityType.AddProperty(
                "InventoryManagementEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("InventoryManagementEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<InventoryManagementEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property11.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsActive is required and has no column default in this metadata, so its insert value
            // is the entity's. It is in none of the indexes below, so a filter on it is not backed
            // by an index.
            var property12 = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property12.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with sentinel false, written from the entity on insert and
            // update like IsActive.
            var property13 = runtimeEntityType.AddProperty(
                "IsDemo",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("IsDemo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<IsDemo>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property13.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is an optional timestamp with no value generation or default, so it stays null
            // until code assigns it, and EF does not fill it in on save.
            var property14 = runtimeEntityType.AddProperty(
                "LastHubtelCommissionInvoicedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("LastHubtelCommissionInvoicedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<LastHubtelCommissionInvoicedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property14.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // LogoUrl is optional with a 500-character cap, the same limit as Address. A
            // 501-character value exceeds the column length.
            var property15 = runtimeEntityType.AddProperty(
                "LogoUrl",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("LogoUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<LogoUrl>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);
            property15.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with sentinel false. It has no column default, so every
            // insert carries the value from the entity.
            var property16 = runtimeEntityType.AddProperty(
                "ManageSubscriptionManually",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ManageSubscriptionManually", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ManageSubscriptionManually>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property16.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // For the nullable *Override columns, null means no value is set at the school level.
            // Zero or false are real values and are not the same as null.
            var property17 = runtimeEntityType.AddProperty(
                "MaxActiveStudentsOverride",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("MaxActiveStudentsOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<MaxActiveStudentsOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // Npgsql can apply identity generation to integer columns; strategy None keeps this
            // int? an ordinary nullable column whose value comes only from the entity.
            property17.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This has the same nullable-int shape as MaxActiveStudentsOverride. A stored 0 is
            // read back as 0, not as null, so 0 and no override remain distinct.
            var property18 = runtimeEntityType.AddProperty(
                "MaxStaffOverride",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("MaxStaffOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<MaxStaffOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property18.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Motto is optional and capped at 255 characters, the same limit as Domain.
            var property19 = runtimeEntityType.AddProperty(
                "Motto",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Motto", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Motto>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 255);
            property19.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Name is required and capped at 200 characters, lower than Address's 500. It is the
            // column of the second unique index below, so a 200-character name fits but must still
            // differ from every existing School's name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 200);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is optional with a 256-character cap, like Email and AdminEmail. It has no
            // index, so duplicates across Schools are allowed.
            var property20 = runtimeEntityType.AddProperty(
                "NotificationEmail",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("NotificationEmail", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<NotificationEmail>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 256);
            property20.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // NotificationPhone allows only 10 characters, while Phone and AdminPhone allow 50.
            // Longer numbers will fail when saved.
            var property21 = runtimeEntityType.AddProperty(
                "NotificationPhone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("NotificationPhone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<NotificationPhone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 10);
            property21.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ParentDomain, PaystackCustomerCode and PaystackCustomerId have no maxLength, so they
            // map to unbounded text.
            var property22 = runtimeEntityType.AddProperty(
                "ParentDomain",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ParentDomain", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ParentDomain>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // ParentDomain has no unique index, unlike Domain, so two Schools may hold the same
            // ParentDomain value.
            property22.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a nullable bool override; null is stored as SQL NULL and is neither true nor
            // false in queries.
            var property23 = runtimeEntityType.AddProperty(
                "ParentPortalEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ParentPortalEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ParentPortalEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property23.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var paymentProvider = runtimeEntityType.AddProperty(
                "PaymentProvider",
                typeof(global::RalleTo.Domain.Enums.PaymentProvider),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PaymentProvider", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PaymentProvider>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false);
            // The sentinel is given as provider value 0, so this enum is stored by its numeric
            // value, not its name.
            paymentProvider.SetSentinelFromProviderValue(0);
            // There is no maxLength and no string provider type here, unlike
            // AdmissionOptionalFields and SubscriptionStatus, which are stored as text and carry
            // length caps.
            paymentProvider.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a nullable bool override with no default. New rows hold whatever the entity
            // has, null included.
            var property24 = runtimeEntityType.AddProperty(
                "PayrollEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PayrollEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PayrollEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property24.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaystackCustomerCode is optional and in none of the indexes, so looking up a School
            // by this value is not backed by an index, and two Schools could hold the same code.
            var property25 = runtimeEntityType.AddProperty(
                "PaystackCustomerCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PaystackCustomerCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PaystackCustomerCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property25.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is kept as a string, so the text assigned is stored as given without numeric
            // conversion. It is optional, unbounded in length, and not unique.
            var property26 = runtimeEntityType.AddProperty(
                "PaystackCustomerId",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PaystackCustomerId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PaystackCustomerId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property26.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with sentinel false and no column default, so EF writes the
            // entity's value on every insert.
            var property27 = runtimeEntityType.AddProperty(
                "PaystackPassFeesToParent",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PaystackPassFeesToParent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PaystackPassFeesToParent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property27.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Phone is optional and capped at 50 characters, the same as AdminPhone.
            var property28 = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Phone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Phone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            property28.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PlanId is the column CreateForeignKey1 looks up by name to build the link to Plan's
            // Id. It is Guid? so that the SetNull delete rule can store null here. The non-unique
            // index on it is added below as index1.
            var planId = runtimeEntityType.AddProperty(
                "PlanId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PlanId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PlanId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            planId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Both colour fields are capped at 9 characters.
            var property29 = runtimeEntityType.AddProperty(
                "PrimaryColor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PrimaryColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PrimaryColor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 9);
            property29.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The model sets no range on this int?, so any int value, including 0, is stored as
            // given, and null stands for no override.
            var property30 = runtimeEntityType.AddProperty(
                "RecordRetentionYearsOverride",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("RecordRetentionYearsOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<RecordRetentionYearsOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property30.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolGroupId is the column CreateForeignKey2 finds by name for the link to
            // SchoolGroup's Id. It is nullable for the same SetNull reason as PlanId, and index2
            // below covers it.
            var schoolGroupId = runtimeEntityType.AddProperty(
                "SchoolGroupId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SchoolGroupId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SchoolGroupId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            schoolGroupId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolSMSBalance is a required int with no value generation or default, so the
            // stored balance is whatever the entity holds when SaveChanges runs. The database does
            // not compute or adjust it. Its sentinel 0 equals the C# default of int.
            var property31 = runtimeEntityType.AddProperty(
                "SchoolSMSBalance",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SchoolSMSBalance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SchoolSMSBalance>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: 0);
            property31.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var property32 = runtimeEntityType.AddProperty(
                "SecondaryColor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SecondaryColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SecondaryColor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 9);
            property32.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with sentinel false and no column default in this metadata.
            var property33 = runtimeEntityType.AddProperty(
                "SelfRegistered",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SelfRegistered", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SelfRegistered>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property33.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is an optional timestamp. It is null until code assigns it, and no default or
            // value generation fills it in.
            var property34 = runtimeEntityType.AddProperty(
                "SetupCompletedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SetupCompletedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SetupCompletedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property34.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This follows the pattern of AttendanceAbsentPushEnabled: OnAdd with sentinel true,
            // paired with a column default of true two statements below.
            var property35 = runtimeEntityType.AddProperty(
                "ShowPositionOnReportCard",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("ShowPositionOnReportCard", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<ShowPositionOnReportCard>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: true);
            property35.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Default and sentinel are both true. A School inserted with false sends false, and
            // one inserted with true leaves the column out and lets the default of true apply.
            // Either way, the stored value matches the entity.
            property35.AddAnnotation("Relational:DefaultValue", true);

            // Slug is required and capped at 63 characters, and index3 makes it unique.
            var property36 = runtimeEntityType.AddProperty(
                "Slug",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("Slug", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<Slug>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 63);
            property36.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is a required bool with sentinel false and no default. Its value is stored
            // independently of SmsLowBalanceAlertThreshold and SchoolSMSBalance, and nothing in
            // this metadata links them.
            var property37 = runtimeEntityType.AddProperty(
                "SmsLowBalanceAlertSent",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SmsLowBalanceAlertSent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SmsLowBalanceAlertSent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            property37.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is an optional int; null means no threshold is stored for the School, while 0
            // is a real stored threshold.
            var property38 = runtimeEntityType.AddProperty(
                "SmsLowBalanceAlertThreshold",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SmsLowBalanceAlertThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SmsLowBalanceAlertThreshold>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property38.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This is an optional timestamp with no default or value generation. A null
            // SubscriptionEndsAt means no end time is stored.
            var property39 = runtimeEntityType.AddProperty(
                "SubscriptionEndsAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SubscriptionEndsAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SubscriptionEndsAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property39.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // This decimal has no precision set here, so the column type comes from provider
            // defaults.
            var property40 = runtimeEntityType.AddProperty(
                "SubscriptionPriceOverrideMajor",
                typeof(decimal?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SubscriptionPriceOverrideMajor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SubscriptionPriceOverrideMajor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // decimal? keeps full .NET decimal precision in memory. How much of it survives a
            // round trip depends on the numeric column type chosen by the provider, since no
            // precision or scale is given.
            property40.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubscriptionStatus is stored as its name, up to 20 characters. Renaming an enum
            // member breaks reading existing rows.
            var property41 = runtimeEntityType.AddProperty(
                "SubscriptionStatus",
                typeof(global::RalleTo.Domain.Enums.SubscriptionStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SubscriptionStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SubscriptionStatus>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // "Trial" is the stored text of the CLR default value of this enum, so a new row left
            // at that value is treated as unset when inserted.
            property41.SetSentinelFromProviderValue("Trial");
            // The 20-character cap bounds the longest enum member name that can be stored. A
            // member name of 21 characters would not fit the column.
            property41.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is inherited from BaseEntity like CreatedAt, but it is nullable and has no
            // value generation or default. It stays null until code sets it, and nothing in this
            // metadata updates it on save.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // WhatsAppNotificationsEnabledOverride is the 57th and last property added, which is
            // the total that propertyCount: 57 declares.
            var property42 = runtimeEntityType.AddProperty(
                "WhatsAppNotificationsEnabledOverride",
                typeof(bool?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("WhatsAppNotificationsEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<WhatsAppNotificationsEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            property42.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // key1 is the only key, over Id alone, matching keyCount: 1. The variables key and
            // key0 above hold string properties and are unrelated to it.
            var key1 = runtimeEntityType.AddKey(
                new[] { iD });
            // With Id as the primary key, EF identifies tracked School instances by Id. Two
            // different instances with the same Id cannot both be tracked in one context.
            runtimeEntityType.SetPrimaryKey(key1);

            // The unique index on Domain allows many rows with a null Domain, because PostgreSQL
            // does not count nulls as duplicates.
            var index = runtimeEntityType.AddIndex(
                new[] { domain },
                unique: true);

            // School names must be unique. A duplicate name fails on save with a unique-constraint
            // error from the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // Non-unique indexes back the two foreign key columns, PlanId and SchoolGroupId.
            var index1 = runtimeEntityType.AddIndex(
                new[] { planId });

            // index2 on SchoolGroupId mirrors index1 on PlanId. Neither is unique, so many Schools
            // can share one plan or one group.
            var index2 = runtimeEntityType.AddIndex(
                new[] { schoolGroupId });

            // This fifth index, over Slug, matches unnamedIndexCount: 5. With Domain and Name it
            // is one of three unique indexes, and each is enforced separately, so a new School
            // must clash with none of them.
            var index3 = runtimeEntityType.AddIndex(
                new[] { property36 },
                unique: true);

            // The returned entity type already holds every scalar property, the key and the
            // indexes. It is the School argument that CreateForeignKey1, CreateForeignKey2 and
            // CreateAnnotations take.
            return runtimeEntityType;
        }

        /// <summary>
        /// PlanId is optional. Deleting a Plan sets PlanId to null on its schools instead of
        /// deleting them; EF does this for tracked rows and the database constraint does it for the
        /// rest.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty("PlanId") finds the Guid? property added in Create. FindKey looks up
            // the principal's key over its own Id property, so both types must already have been
            // built. required: false matches the nullable column, and SetNull is only possible
            // because PlanId can hold null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PlanId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // The navigation lives on School only and is not loaded eagerly, so PlanRef stays null
            // unless it is included in the query or loaded.
            var planRef = declaringEntityType.AddNavigation("PlanRef",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Plan),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("PlanRef", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<PlanRef>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            // The foreign key returned here already has the PlanRef navigation attached on the
            // School side.
            return runtimeForeignKey;
        }

        /// <summary>
        /// This has the same optional set-null rule as the plan link: removing a SchoolGroup
        /// detaches its schools without deleting them.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // This uses the same lookup as CreateForeignKey1, but on SchoolGroupId. The principal
            // type passed in must expose an Id property with a key over it. required: false and
            // SetNull again rely on the column being nullable.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolGroupId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // The lookup includes non-public members, so the SchoolGroup navigation property does
            // not need to be public. Like PlanRef, it is not eager-loaded and stays null on a
            // School unless the query includes it or it is loaded explicitly.
            var schoolGroup = declaringEntityType.AddNavigation("SchoolGroup",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.SchoolGroup),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.School).GetProperty("SchoolGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.School).GetField("<SchoolGroup>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            // This returns the foreign key with the SchoolGroup navigation attached.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The entity maps to table "Schools" in the default schema. The null view, function and
        /// SQL query annotations mean it is never mapped to anything except that table.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table is resolved through the connection's default schema,
            // which PostgreSQL takes from its search_path.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name Schools differs from the class name School. Changing this string
            // without renaming the table, or the reverse, makes every query and save target a
            // table that does not match.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Schools");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
