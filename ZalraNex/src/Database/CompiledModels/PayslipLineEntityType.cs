/*
 * Describes to Entity Framework Core how the PayslipLine entity maps onto a PostgreSQL table at
 * run time, so the model does not have to be built by convention. Create registers the entity's 29
 * scalar properties, its primary key and three indexes on the RuntimeModel. CreateForeignKey1 and
 * CreateForeignKey2 then link it to PayrollRun and Staff by looking up, by name, properties that
 * Create added. CreateAnnotations names the table. The methods share no state beyond the
 * RuntimeEntityType passed between them, so a caller must run Create for this type and for both
 * principal types before either foreign-key method, and each principal type must already hold a
 * key on Id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as part of EF Core's internal API surface, so EF's analyzer warns when
    /// application code refers to it.
    /// </summary>
    [EntityFrameworkInternal]
    public class PayslipLineEntityType
    {
        /// <summary>
        /// Builds the runtime entity type for PayslipLine and returns it, so the caller can pass it
        /// to the foreign-key and annotation methods. baseEntityType is forwarded unchanged; when
        /// it is null the entity has no base type in the model, and the BaseEntity members below
        /// are mapped as ordinary properties of this type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity type's storage ahead of time. 29 matches the AddProperty
            // calls below, the 2 navigations and 2 foreign keys match the two CreateForeignKey
            // methods, 3 matches the AddIndex calls and 1 matches the primary key. Mirror any
            // added or removed member here.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.PayslipLine",
                typeof(PayslipLine),
                baseEntityType,
                propertyCount: 29,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on BaseEntity, so its PropertyInfo and backing field are fetched from
            // that type, because DeclaredOnly would not find inherited members through
            // typeof(PayslipLine). PreferField makes EF read and write the auto-property's backing
            // field directly rather than go through its accessors. With Throw as the after-save
            // behaviour, SaveChanges fails if a stored entity's key is changed. OnAdd marks the
            // value as generated when the entity is added.
            var baseEntityType_Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy means no PostgreSQL identity or serial column backs this property.
            // The same annotation is repeated on every property below, so none of them becomes a
            // database-side counter.
            baseEntityType_Id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The value is held as a plain string on the entity. With no nullable flag, the column
            // is created NOT NULL, so saving a null value is rejected by the database.
            var allowancesJson = runtimeEntityType.AddProperty(
                "AllowancesJson",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("AllowancesJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<AllowancesJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            allowancesJson.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            // The jsonb column type makes PostgreSQL parse the text when it is written, so text
            // that is not valid JSON fails at save time rather than at read time. The CLR side
            // still sees only a string and does no parsing of its own.
            allowancesJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // This is optional text capped at 50 characters. With no explicit column type, Npgsql
            // maps the maximum length to character varying(50), and a longer value makes the
            // insert or update fail in PostgreSQL.
            var bankAccountNumberSnapshot = runtimeEntityType.AddProperty(
                "BankAccountNumberSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("BankAccountNumberSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<BankAccountNumberSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 50);
            bankAccountNumberSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This uses the same optional varchar mapping as the property above, with a
            // 20-character cap.
            var bankCodeSnapshot = runtimeEntityType.AddProperty(
                "BankCodeSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("BankCodeSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<BankCodeSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20);
            bankCodeSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Amounts on this entity are longs stored as bigint and are required. The 0L sentinel
            // is the value EF compares against when deciding whether the property was set, and it
            // equals the type's default.
            var basicSalaryMinor = runtimeEntityType.AddProperty(
                "BasicSalaryMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("BasicSalaryMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<BasicSalaryMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            basicSalaryMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is another BaseEntity member, looked up on that type for the same DeclaredOnly
            // reason as Id. Nothing in this mapping marks it as generated. If it is never
            // assigned, the DateTimeOffset default is stored, and that default is exactly what the
            // sentinel matches.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is mapped like AllowancesJson: required, and stored as jsonb by the annotation
            // two lines below.
            var deductionsJson = runtimeEntityType.AddProperty(
                "DeductionsJson",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("DeductionsJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<DeductionsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            deductionsJson.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            deductionsJson.AddAnnotation("Relational:ColumnType", "jsonb");

            // This is optional text of up to 36 characters. It is the only column of the first
            // index added after the key, so lookups by this value can use that index. The index is
            // not unique, so several lines may share a value or leave it null.
            var disbursementClientReference = runtimeEntityType.AddProperty(
                "DisbursementClientReference",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("DisbursementClientReference", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<DisbursementClientReference>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 36);
            disbursementClientReference.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is optional text with the largest cap on the entity, 500 characters. Longer
            // text fails on save rather than being cut short.
            var disbursementFailureReason = runtimeEntityType.AddProperty(
                "DisbursementFailureReason",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("DisbursementFailureReason", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<DisbursementFailureReason>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);
            disbursementFailureReason.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored through a value converter as text (providerPropertyType string)
            // in a column of at most 20 characters. A member whose name is longer than 20
            // characters could therefore not be saved, and renaming a member leaves existing rows
            // holding text that no longer converts back.
            var disbursementStatus = runtimeEntityType.AddProperty(
                "DisbursementStatus",
                typeof(PayslipDisbursementStatus),
                propertyInfo: typeof(PayslipLine).GetProperty("DisbursementStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<DisbursementStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as stored text and turned into the enum through the converter,
            // so NotStarted is the member EF compares with when deciding whether the status was
            // set. The property is not nullable, so every row carries a status.
            disbursementStatus.SetSentinelFromProviderValue("NotStarted");
            disbursementStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This property is required, unlike the other snapshot strings except
            // StaffNameSnapshot, and is capped at 50 characters.
            var employeeNumberSnapshot = runtimeEntityType.AddProperty(
                "EmployeeNumberSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("EmployeeNumberSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<EmployeeNumberSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 50);
            employeeNumberSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a non-nullable long, so every line has a value, which is 0 when it was never
            // assigned.
            var grossMinor = runtimeEntityType.AddProperty(
                "GrossMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("GrossMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<GrossMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            grossMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is optional text of up to 100 characters with no index of its own, so a query
            // that filters on it alone cannot use any index declared in this mapping.
            var hubtelTransactionId = runtimeEntityType.AddProperty(
                "HubtelTransactionId",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("HubtelTransactionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<HubtelTransactionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 100);
            hubtelTransactionId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is optional text of up to 30 characters.
            var momoNetworkSnapshot = runtimeEntityType.AddProperty(
                "MomoNetworkSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("MomoNetworkSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<MomoNetworkSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 30);
            momoNetworkSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is optional text of up to 20 characters, the same cap as the bank code.
            var momoNumberSnapshot = runtimeEntityType.AddProperty(
                "MomoNumberSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("MomoNumberSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<MomoNumberSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20);
            momoNumberSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a required bigint with the 0L sentinel, like the other amount properties.
            var netPayMinor = runtimeEntityType.AddProperty(
                "NetPayMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("NetPayMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<NetPayMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            netPayMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a nullable timestamp: an unset value is stored as NULL, so no sentinel is
            // needed.
            var paidAt = runtimeEntityType.AddProperty(
                "PaidAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(PayslipLine).GetProperty("PaidAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PaidAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            paidAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a required bigint amount with the 0L sentinel.
            var payeMinor = runtimeEntityType.AddProperty(
                "PayeMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("PayeMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PayeMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            payeMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This nullable enum is converted to text of at most 20 characters. A null value is
            // not passed to the converter and is stored as NULL, so no sentinel is set, because
            // null already marks the unset case.
            var paymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(PayslipPaymentMethod?),
                propertyInfo: typeof(PayslipLine).GetProperty("PaymentMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PaymentMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20,
                providerPropertyType: typeof(string));
            paymentMethod.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This uses the same nullable enum-as-text mapping as PaymentMethod, here for the
            // PayoutChannel enum, with the same 20-character limit on member names.
            var payoutChannelSnapshot = runtimeEntityType.AddProperty(
                "PayoutChannelSnapshot",
                typeof(PayoutChannel?),
                propertyInfo: typeof(PayslipLine).GetProperty("PayoutChannelSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PayoutChannelSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 20,
                providerPropertyType: typeof(string));
            payoutChannelSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is the foreign key column for the relationship built in CreateForeignKey1,
            // which finds it by the literal name "PayrollRunId". Renaming the property here
            // without changing that string leaves that lookup with no property to bind.
            var payrollRunId = runtimeEntityType.AddProperty(
                "PayrollRunId",
                typeof(Guid),
                propertyInfo: typeof(PayslipLine).GetProperty("PayrollRunId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PayrollRunId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            payrollRunId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a nullable timestamp mapped like PaidAt; NULL means no value was recorded.
            var payslipSentAt = runtimeEntityType.AddProperty(
                "PayslipSentAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(PayslipLine).GetProperty("PayslipSentAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PayslipSentAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            payslipSentAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is optional text of up to 200 characters, the same cap as StaffNameSnapshot,
            // but nullable.
            var resolvedAccountNameSnapshot = runtimeEntityType.AddProperty(
                "ResolvedAccountNameSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("ResolvedAccountNameSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<ResolvedAccountNameSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 200);
            resolvedAccountNameSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a required bigint amount with the 0L sentinel.
            var ssnitEmployeeTier1Minor = runtimeEntityType.AddProperty(
                "SsnitEmployeeTier1Minor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("SsnitEmployeeTier1Minor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<SsnitEmployeeTier1Minor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            ssnitEmployeeTier1Minor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a required bigint amount with the 0L sentinel.
            var ssnitEmployerMinor = runtimeEntityType.AddProperty(
                "SsnitEmployerMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("SsnitEmployerMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<SsnitEmployerMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            ssnitEmployerMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is the foreign key column for CreateForeignKey2, which also finds it by name.
            // It appears in two of the indexes below, so renaming it affects both the relationship
            // and those indexes.
            var staffId = runtimeEntityType.AddProperty(
                "StaffId",
                typeof(Guid),
                propertyInfo: typeof(PayslipLine).GetProperty("StaffId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<StaffId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            staffId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is required and capped at 200 characters, so a missing name fails on save
            // rather than being stored as NULL.
            var staffNameSnapshot = runtimeEntityType.AddProperty(
                "StaffNameSnapshot",
                typeof(string),
                propertyInfo: typeof(PayslipLine).GetProperty("StaffNameSnapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<StaffNameSnapshot>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 200);
            staffNameSnapshot.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a required bigint amount with the 0L sentinel.
            var tier2EmployeeMinor = runtimeEntityType.AddProperty(
                "Tier2EmployeeMinor",
                typeof(long),
                propertyInfo: typeof(PayslipLine).GetProperty("Tier2EmployeeMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<Tier2EmployeeMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0L);
            tier2EmployeeMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // This is a nullable BaseEntity timestamp, looked up on BaseEntity like Id and
            // CreatedAt. Nothing here marks it as generated or as a concurrency token, so this
            // mapping never fills it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key over Id alone is registered first and then promoted to primary key. The
            // principal sides used in the foreign-key methods are expected to follow the same
            // shape, because those methods look up each principal's key by its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { baseEntityType_Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique index over the client reference alone. Its variable is never
            // read, like the other index variables below.
            var index = runtimeEntityType.AddIndex(
                new[] { disbursementClientReference });

            // This index serves queries for every line of one staff member across runs. The
            // composite index below cannot serve those queries, because StaffId is its second
            // column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { staffId });

            // This index is unique over the pair, so a payroll run holds at most one line per
            // staff member, and inserting a second line with the same PayrollRunId and StaffId
            // fails. Because PayrollRunId leads, the index also serves lookups by run alone, so no
            // separate index on that column is declared.
            var index1 = runtimeEntityType.AddIndex(
                new[] { payrollRunId, staffId },
                unique: true);

            // The type is returned without foreign keys or table annotations. Those are added by
            // the separate methods once every entity type they refer to exists.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links each line to its PayrollRun. required: true means PayrollRunId must refer to an
        /// existing run. Cascade means deleting a run removes all of its lines, both among tracked
        /// entities and through the database constraint.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PayrollRunId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // onDependent: true places the PayrollRun reference on PayslipLine itself, the side
            // that holds the PayrollRunId column.
            declaringEntityType.AddNavigation("PayrollRun",
                runtimeForeignKey,
                onDependent: true,
                typeof(PayrollRun),
                propertyInfo: typeof(PayslipLine).GetProperty("PayrollRun", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<PayrollRun>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse collection Lines lives on PayrollRun, typed as ICollection<PayslipLine>,
            // so EF can fix up that collection when lines and their run are loaded together. It is
            // registered on the principal type, which is why this type's navigation count is 2
            // even though three navigations take part in the two relationships.
            principalEntityType.AddNavigation("Lines",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<PayslipLine>),
                propertyInfo: typeof(PayrollRun).GetProperty("Lines", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollRun).GetField("<Lines>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links each line to its Staff with the same required, cascading rule: deleting a staff
        /// record deletes every payslip line that refers to it, across all runs.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StaffId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Only this dependent-side reference is registered; no collection on Staff points
            // back. The relationship can therefore be navigated from a line to its staff member
            // but not from Staff to its lines.
            declaringEntityType.AddNavigation("Staff",
                runtimeForeignKey,
                onDependent: true,
                typeof(Staff),
                propertyInfo: typeof(PayslipLine).GetProperty("Staff", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayslipLine).GetField("<Staff>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping after the type is built: rows live in the PayslipLines
        /// table. The null function, SQL query and view annotations mean the entity is mapped to
        /// none of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the model's default schema rather than a named
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayslipLines");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
