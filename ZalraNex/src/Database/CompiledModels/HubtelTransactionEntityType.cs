/*
 * Describes to Entity Framework Core, in ready-built runtime form, how the HubtelTransaction
 * entity maps to a PostgreSQL table through Npgsql: its 21 columns, primary key, three indexes,
 * two foreign keys and table name. Create must run first, because it registers the entity type and
 * every property on the shared RuntimeModel. CreateForeignKey1 and CreateForeignKey2 then look
 * those properties up by name and attach the PayslipLine and School relationships, which also need
 * the principal entity types to already exist with an Id key. CreateAnnotations adds the
 * relational table mapping to the type Create returned. The class keeps no state of its own, and
 * everything is written into the model objects passed in.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute marks the class as Entity Framework Core internal surface. The class has only
    /// static methods and no instance state.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class HubtelTransactionEntityType
    {
        /// <summary>
        /// Registers HubtelTransaction on the model and returns the new RuntimeEntityType, which
        /// the foreign-key and annotation methods below take as input. baseEntityType defaults to
        /// null, so unless a caller passes one the type is added with no EF Core inheritance
        /// parent. Some of its CLR properties are still declared on BaseEntity.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // These counts size the entity's collections up front and match what is added: 21
            // AddProperty calls, one key and three indexes here, plus the two foreign keys and two
            // navigations that CreateForeignKey1 and CreateForeignKey2 add later. The entity is
            // registered under the name RalleTo.Domain.Entities.HubtelTransaction.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.HubtelTransaction",
                typeof(global::RalleTo.Domain.Entities.HubtelTransaction),
                baseEntityType,
                propertyCount: 21,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are resolved on BaseEntity rather than HubtelTransaction
            // because DeclaredOnly only finds members declared on the exact type; asking
            // HubtelTransaction for an inherited member returns null. PreferField makes EF Core
            // read and write the auto-property backing field directly, skipping any accessor code.
            // OnAdd means a value is supplied when the entity is first added while the property
            // still holds its sentinel. Throw makes SaveChanges fail if Id is changed on a row
            // that already exists.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None tells Npgsql not to use an identity or serial column for Id, so no
            // database-side numbering applies to this key. The same None annotation is repeated on
            // every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A required 64-bit integer with sentinel 0L, so an amount of 0 is exactly the value
            // EF Core treats as unset for this property.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("AmountMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<AmountMinor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, as nullable: true lets the column hold null, and capped at 50 characters;
            // a longer string exceeds the column length the model declares.
            var bankAccountNumber = runtimeEntityType.AddProperty(
                "BankAccountNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("BankAccountNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<BankAccountNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            bankAccountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, capped at 20 characters.
            var bankCode = runtimeEntityType.AddProperty(
                "BankCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("BankCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<BankCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20);
            bankCode.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required and capped at 36 characters. It carries the only unique index on this type,
            // further down, so the database rejects a second row with the same value and
            // SaveChanges fails instead of storing a duplicate.
            var clientReference = runtimeEntityType.AddProperty(
                "ClientReference",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("ClientReference", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<ClientReference>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 36);
            clientReference.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A nullable DateTimeOffset with no explicit sentinel, so for this property the unset
            // value is null and rows can be saved without it.
            var completedAt = runtimeEntityType.AddProperty(
                "CompletedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("CompletedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<CompletedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            completedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Also declared on BaseEntity. Its sentinel is year 1 at midnight with zero offset,
            // the default DateTimeOffset, and this model configures no value generation for it.
            // The value has to be set before saving, or that default is what gets written.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.Zero));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required, up to 500 characters; null is not accepted, unlike FailureReason, which
            // shares the same length limit.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 500);
            description.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, capped at 50 characters like BankAccountNumber.
            var destinationAccountNumber = runtimeEntityType.AddProperty(
                "DestinationAccountNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("DestinationAccountNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<DestinationAccountNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            destinationAccountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional text of up to 500 characters.
            var failureReason = runtimeEntityType.AddProperty(
                "FailureReason",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("FailureReason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<FailureReason>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);
            failureReason.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional and capped at 100 characters. Unlike ClientReference, this model gives it
            // no index and no uniqueness rule.
            var hubtelTransactionId = runtimeEntityType.AddProperty(
                "HubtelTransactionId",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("HubtelTransactionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<HubtelTransactionId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 100);
            hubtelTransactionId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required and capped at 256 characters; its companion InitiatedByActorName below is
            // optional.
            var initiatedByActor = runtimeEntityType.AddProperty(
                "InitiatedByActor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("InitiatedByActor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<InitiatedByActor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 256);
            initiatedByActor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable with no maxLength, so this model sets no length limit. With Npgsql a string
            // without a maximum length maps to the unbounded text type.
            var initiatedByActorName = runtimeEntityType.AddProperty(
                "InitiatedByActorName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("InitiatedByActorName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<InitiatedByActorName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            initiatedByActorName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // providerPropertyType string means the enum is stored as text through a value
            // conversion rather than as a number. maxLength 20 limits that stored string, so an
            // enum member whose stored text is longer than 20 characters would not fit the column.
            var kind = runtimeEntityType.AddProperty(
                "Kind",
                typeof(global::RalleTo.Domain.Enums.HubtelTransactionKind),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<Kind>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and converted back to the enum. As a
            // result, the member stored as BalanceTransfer is the value EF Core treats as unset
            // for Kind.
            kind.SetSentinelFromProviderValue("BalanceTransfer");
            kind.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, capped at 30 characters.
            var momoNetwork = runtimeEntityType.AddProperty(
                "MomoNetwork",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("MomoNetwork", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<MomoNetwork>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 30);
            momoNetwork.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable Guid that CreateForeignKey1 turns into the foreign key to PayslipLine. Null
            // means the row links to no payslip line, and the column is indexed below.
            var payslipLineId = runtimeEntityType.AddProperty(
                "PayslipLineId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("PayslipLineId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<PayslipLineId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            payslipLineId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, capped at 20 characters.
            var recipientMsisdn = runtimeEntityType.AddProperty(
                "RecipientMsisdn",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("RecipientMsisdn", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<RecipientMsisdn>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20);
            recipientMsisdn.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, capped at 200 characters.
            var recipientName = runtimeEntityType.AddProperty(
                "RecipientName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("RecipientName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<RecipientName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 200);
            recipientName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required Guid that CreateForeignKey2 turns into the mandatory foreign key to School.
            // Its sentinel is the default Guid, and it is the leading column of the composite
            // index below.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Stored as text in the same way as Kind, with at most 20 characters of stored enum
            // text.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.HubtelTransactionStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The member stored as Pending becomes the sentinel, so EF Core reads that status as
            // this property's unset value.
            status.SetSentinelFromProviderValue("Pending");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Declared on BaseEntity; nullable, so a row that has never been updated can keep null
            // here.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is Id alone. AddKey creates the key object and SetPrimaryKey
            // promotes it, which is the same key that FindKey on Id returns, as the two
            // foreign-key methods do on their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique index on ClientReference. It is how the database enforces the
            // one-row-per-value rule noted on that property.
            var index = runtimeEntityType.AddIndex(
                new[] { clientReference },
                unique: true);

            // Non-unique index on PayslipLineId, so several transactions may point at the same
            // payslip line. Rows with a given value can be found without a full scan, including
            // when the SetNull rule from CreateForeignKey1 clears them.
            var index0 = runtimeEntityType.AddIndex(
                new[] { payslipLineId });

            // Composite index ordered by SchoolId, then CreatedAt. A query filtering on SchoolId,
            // alone or together with a CreatedAt range or sort, can use it. A filter on CreatedAt
            // alone cannot use it as a leading column.
            var index1 = runtimeEntityType.AddIndex(
                new[] { schoolId, createdAt });

            // The caller must keep this instance and pass it to CreateForeignKey1,
            // CreateForeignKey2 and CreateAnnotations, which all expect this same registered type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links HubtelTransaction, passed as declaringEntityType, to the PayslipLine type passed
        /// as principalEntityType, and returns the new foreign key. Both types must already hold
        /// their properties, so Create for each of them runs first.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The null-forgiving operators assume that PayslipLineId exists on this type and that
            // Id with its key exists on the principal. required is not passed, so the link is
            // optional. SetNull means that deleting a payslip line clears PayslipLineId on its
            // transactions instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PayslipLineId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // Adds the PayslipLine reference navigation on the transaction side only; onDependent:
            // true places it on the entity holding the foreign key. Like the properties, it is
            // read and written through its backing field.
            declaringEntityType.AddNavigation("PayslipLine",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.PayslipLine),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("PayslipLine", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<PayslipLine>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links HubtelTransaction to the School type passed as principalEntityType, with the same
        /// precondition as CreateForeignKey1 that both types and their Id key already exist.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // required: true makes every transaction belong to a school, matching the non-nullable
            // SchoolId. Cascade means that deleting a school also deletes all of its transactions,
            // which differs from the SetNull rule used for PayslipLine.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Adds the School reference navigation on the dependent side and maps it to the
            // <School>k__BackingField field.
            declaringEntityType.AddNavigation("School",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.School),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetProperty("School", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelTransaction).GetField("<School>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Puts the relational mapping on the entity type returned by Create. It is the only place
        /// the table name is set.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null for the function, SQL query and view annotations means the entity maps to none
            // of those, so reads and writes go to the table named below.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema rather than a named
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows of this entity are stored in and read from the HubtelTransactions table;
            // renaming it here without the matching database table makes queries target a table
            // that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "HubtelTransactions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
