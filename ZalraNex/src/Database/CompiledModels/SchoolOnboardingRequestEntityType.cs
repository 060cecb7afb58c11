#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The class declares no fields. Its two static methods only write into the RuntimeModel or
    /// RuntimeEntityType they are given, and Create's return value is the natural input for
    /// CreateAnnotations.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SchoolOnboardingRequestEntityType
    {
        /// <summary>
        /// Builds the entity type step by step: register the type, add each property, then add and
        /// promote the key. baseEntityType is handed unchanged to AddEntityType and defaults to
        /// null. A property can only be keyed after it exists, so the key is added after all the
        /// properties and never before them.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The name string and CLR type identify the entity in the model. The counts match what
            // the method adds below: 38 AddProperty calls and one AddKey. If a property or key is
            // added or removed, the matching number must be changed too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolOnboardingRequest",
                typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest),
                baseEntityType,
                propertyCount: 38,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity rather than on
            // SchoolOnboardingRequest. DeclaredOnly makes GetProperty ignore inherited members, so
            // a lookup on the derived type would find nothing. OnAdd lets EF Core supply a value
            // when an entity is added with Id still at its sentinel. Throw makes SaveChanges fail
            // if Id is changed after the row has been saved. The trailing ! has no effect at run
            // time, so a renamed property yields null here and raises no error at this line.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Every property in this method gets this same annotation with strategy None. It tells
            // the Npgsql provider not to treat the column as an identity or serial column, and
            // that matters most for the key.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // After Id, the properties follow the alphabetical order of their names. Address
            // passes no nullable argument, so the property is required, and its maxLength of 500
            // limits the stored text. Nothing in this metadata shortens a longer value.
            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Address", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Address>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 500);
            address.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AdminEmail is required and capped at 256 characters. Email further down has the same
            // cap but accepts null.
            var adminEmail = runtimeEntityType.AddProperty(
                "AdminEmail",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("AdminEmail", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<AdminEmail>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 256);
            adminEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AdminPhone is optional and capped at 50 characters. This is the same pair of
            // settings that Phone uses below.
            var adminPhone = runtimeEntityType.AddProperty(
                "AdminPhone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("AdminPhone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<AdminPhone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 50);
            adminPhone.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CodeHash is a required string of at most 64 characters. This method adds no key or
            // index on it.
            var codeHash = runtimeEntityType.AddProperty(
                "CodeHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("CodeHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<CodeHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 64);
            codeHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CompletedAt is a Nullable<DateTimeOffset>, so null is already its unset value and no
            // sentinel is passed. The same holds for every other nullable timestamp in this
            // method.
            var completedAt = runtimeEntityType.AddProperty(
                "CompletedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("CompletedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<CompletedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            completedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is inherited from BaseEntity and is a non-nullable DateTimeOffset. No
            // valueGenerated setting is given, so nothing in this metadata fills it in. The
            // sentinel only names the value EF Core treats as unset, and here it equals
            // default(DateTimeOffset): 1 January of year 1 at offset zero.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CustomDomainEnabledOverride is a Nullable<bool>, so its column holds three states:
            // true, false or null. Six properties in this method follow this pattern: the
            // CustomDomain, ExpenseTracking, FeeManagement, InventoryManagement, ParentPortal and
            // Payroll EnabledOverride properties.
            var customDomainEnabledOverride = runtimeEntityType.AddProperty(
                "CustomDomainEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("CustomDomainEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<CustomDomainEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            customDomainEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Domain is optional and has no maxLength, so this metadata puts no limit on its
            // length. Slug, by contrast, is capped at 63.
            var domain = runtimeEntityType.AddProperty(
                "Domain",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Domain", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Domain>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            domain.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Email is optional with a 256-character cap. Compared with AdminEmail, only
            // nullability differs.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpenseTrackingEnabledOverride uses the same three-state Nullable<bool> setup as the
            // other EnabledOverride properties.
            var expenseTrackingEnabledOverride = runtimeEntityType.AddProperty(
                "ExpenseTrackingEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("ExpenseTrackingEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<ExpenseTrackingEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            expenseTrackingEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is a required DateTimeOffset with the same sentinel as CreatedAt. Unlike
            // CreatedAt, it is declared on SchoolOnboardingRequest itself, so its lookups use that
            // type.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("ExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<ExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // FeeManagementEnabledOverride is a nullable flag like the others, and null is a
            // storable value distinct from false.
            var feeManagementEnabledOverride = runtimeEntityType.AddProperty(
                "FeeManagementEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("FeeManagementEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<FeeManagementEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            feeManagementEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InventoryManagementEnabledOverride follows the same Nullable<bool> pattern and is
            // optional.
            var inventoryManagementEnabledOverride = runtimeEntityType.AddProperty(
                "InventoryManagementEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InventoryManagementEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InventoryManagementEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            inventoryManagementEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoiceAmountMinor is a Nullable<long>. It holds whole numbers in the signed 64-bit
            // range or null, so it stores no fractional part.
            var invoiceAmountMinor = runtimeEntityType.AddProperty(
                "InvoiceAmountMinor",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoiceAmountMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoiceAmountMinor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceAmountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoiceDueAt is an optional timestamp with offset, with null as its unset value.
            var invoiceDueAt = runtimeEntityType.AddProperty(
                "InvoiceDueAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoiceDueAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoiceDueAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceDueAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoicePaymentUrl is one of five Invoice string properties, together with PdfUrl,
            // Provider, Reference and RequestCode. All five are optional and none has a maxLength.
            var invoicePaymentUrl = runtimeEntityType.AddProperty(
                "InvoicePaymentUrl",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoicePaymentUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoicePaymentUrl>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoicePaymentUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoicePdfUrl is optional with no length cap, set up the same way as the other
            // Invoice strings.
            var invoicePdfUrl = runtimeEntityType.AddProperty(
                "InvoicePdfUrl",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoicePdfUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoicePdfUrl>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoicePdfUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoiceProvider is an optional string with no maxLength.
            var invoiceProvider = runtimeEntityType.AddProperty(
                "InvoiceProvider",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoiceProvider", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoiceProvider>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceProvider.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoiceReference is optional and unbounded here. This method adds no key or index on
            // it, so it has no uniqueness rule at this level.
            var invoiceReference = runtimeEntityType.AddProperty(
                "InvoiceReference",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoiceReference", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoiceReference>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceReference.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // InvoiceRequestCode is optional with no length cap, and this method puts no index on
            // it.
            var invoiceRequestCode = runtimeEntityType.AddProperty(
                "InvoiceRequestCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("InvoiceRequestCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<InvoiceRequestCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            invoiceRequestCode.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // LastReminderSentAt is an optional timestamp, kept separate from the required
            // ReminderCount counter further down.
            var lastReminderSentAt = runtimeEntityType.AddProperty(
                "LastReminderSentAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("LastReminderSentAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<LastReminderSentAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            lastReminderSentAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MaxActiveStudentsOverride is a Nullable<int>, like MaxStaffOverride and
            // RecordRetentionYearsOverride. Each holds a 32-bit signed value or null.
            var maxActiveStudentsOverride = runtimeEntityType.AddProperty(
                "MaxActiveStudentsOverride",
                typeof(global::System.Nullable<int>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("MaxActiveStudentsOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<MaxActiveStudentsOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            maxActiveStudentsOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MaxStaffOverride is an optional 32-bit integer, and nothing in this metadata limits
            // its range.
            var maxStaffOverride = runtimeEntityType.AddProperty(
                "MaxStaffOverride",
                typeof(global::System.Nullable<int>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("MaxStaffOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<MaxStaffOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            maxStaffOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Motto is optional and capped at 255 characters, one less than the 256 used for the
            // email properties.
            var motto = runtimeEntityType.AddProperty(
                "Motto",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Motto", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Motto>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 255);
            motto.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Name is required and capped at 200 characters.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaidAt is an optional timestamp with offset.
            var paidAt = runtimeEntityType.AddProperty(
                "PaidAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("PaidAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<PaidAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            paidAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ParentPortalEnabledOverride is a three-state nullable flag.
            var parentPortalEnabledOverride = runtimeEntityType.AddProperty(
                "ParentPortalEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("ParentPortalEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<ParentPortalEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            parentPortalEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PayrollEnabledOverride is a three-state nullable flag, the last of the six
            // EnabledOverride properties.
            var payrollEnabledOverride = runtimeEntityType.AddProperty(
                "PayrollEnabledOverride",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("PayrollEnabledOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<PayrollEnabledOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            payrollEnabledOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Phone is optional and capped at 50 characters, matching AdminPhone.
            var phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Phone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Phone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 50);
            phone.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PlanId is a Nullable<Guid> stored as a plain column. This method adds no foreign
            // key, navigation or index over it, so it keys only Id.
            var planId = runtimeEntityType.AddProperty(
                "PlanId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("PlanId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<PlanId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            planId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RecordRetentionYearsOverride is an optional 32-bit integer, and no range is enforced
            // in this metadata.
            var recordRetentionYearsOverride = runtimeEntityType.AddProperty(
                "RecordRetentionYearsOverride",
                typeof(global::System.Nullable<int>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("RecordRetentionYearsOverride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<RecordRetentionYearsOverride>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            recordRetentionYearsOverride.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ReminderCount is a plain int with nullable false stated explicitly. Its sentinel 0
            // is also default(int), so a fresh entity counts as unset until the value changes.
            var reminderCount = runtimeEntityType.AddProperty(
                "ReminderCount",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("ReminderCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<ReminderCount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: 0);
            reminderCount.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Slug is a required string capped at 63 characters. This method adds no unique key on
            // it, so only Id is keyed.
            var slug = runtimeEntityType.AddProperty(
                "Slug",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("Slug", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<Slug>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 63);
            slug.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubscriptionEndsAt is an optional timestamp with offset.
            var subscriptionEndsAt = runtimeEntityType.AddProperty(
                "SubscriptionEndsAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("SubscriptionEndsAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<SubscriptionEndsAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            subscriptionEndsAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SubscriptionStatus is stored as a CLR string and is required. It is the only
            // required string here with no maxLength; the others are Address, AdminEmail,
            // CodeHash, Name and Slug.
            var subscriptionStatus = runtimeEntityType.AddProperty(
                "SubscriptionStatus",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("SubscriptionStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<SubscriptionStatus>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            subscriptionStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity like Id and CreatedAt, so its lookups use
            // BaseEntity. It is nullable, so a row can have no update time.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // VerifiedAt is optional and is the last property in alphabetical order. It brings the
            // total to the 38 declared in AddEntityType.
            var verifiedAt = runtimeEntityType.AddProperty(
                "VerifiedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetProperty("VerifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolOnboardingRequest).GetField("<VerifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            verifiedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built from an array holding only id, which makes it a single-column key.
            // This is the one key announced by keyCount.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // AddKey alone only registers the key. This call promotes it to the primary key, and
            // it has to follow AddKey because it takes the key object that call returned.
            runtimeEntityType.SetPrimaryKey(key);

            // The returned entity type already holds every property and the primary key, but no
            // relational annotations. Those are added by CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping to an entity type such as the one Create returns. Each
        /// name is written explicitly, and null marks a kind of mapping the entity does not use.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not read from a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // No schema is named here, so the table lives in whatever default schema applies to
            // the model.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means rows come from the table itself and not from a custom query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This sets the table name. Renaming the table means changing this string and the
            // database to match.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolOnboardingRequests");
            // A null view name means the entity is not mapped to a view, only to the table above.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A null view schema goes with the null view name above, since no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
