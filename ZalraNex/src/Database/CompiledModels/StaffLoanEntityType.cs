/*
 * Builds the Entity Framework Core runtime metadata for StaffLoan rows without scanning the entity
 * class. Create registers the entity, its fourteen scalar properties, its primary key and two
 * indexes, and returns the entity type. CreateForeignKey1 links StaffId to a principal entity's Id
 * key and adds the Staff reference navigation. CreateAnnotations maps the entity to the StaffLoans
 * table. Create must run before CreateForeignKey1, because that method finds the StaffId property
 * and the principal's Id key by name, so both entity types must already be in the model.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as internal Entity Framework plumbing. Its members are static factories that
    /// take the model or entity types they fill as arguments and keep no state of their own.
    /// </summary>
    [EntityFrameworkInternal]
    public class StaffLoanEntityType
    {
        /// <summary>
        /// The entity name string and typeof(StaffLoan) tie this metadata to the CLR class. A null
        /// baseEntityType, the default, registers StaffLoan with no base entity in the model. The
        /// counts are sizing hints for the entity's member collections.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StaffLoan",
                typeof(StaffLoan),
                baseEntityType,
                propertyCount: 14,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are read from BaseEntity, not StaffLoan, because
            // DeclaredOnly lookups find only members declared on the type being searched.
            // PreferField makes EF read and write the backing field directly, bypassing the
            // property accessors. OnAdd marks the key as generated when the entity is added, and
            // afterSaveBehavior Throw makes EF throw if a saved entity's Id is then changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // A strategy of None gives the column no PostgreSQL identity or serial definition. A
            // key value therefore has to come from outside the database.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With ValueGenerated.Never, EF fills nothing in here. A row saved without a value set
            // by the application keeps the sentinel default date.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The enum is stored as text, because providerPropertyType is string, in a column of
            // at most 30 characters. nullable false makes the column NOT NULL.
            var deductionType = runtimeEntityType.AddProperty(
                "DeductionType",
                typeof(LoanDeductionType),
                propertyInfo: typeof(StaffLoan).GetProperty("DeductionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<DeductionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 30,
                providerPropertyType: typeof(string));
            // The sentinel is given in its stored string form. It is turned back into the matching
            // LoanDeductionType member through the property's string conversion.
            deductionType.SetSentinelFromProviderValue("FixedAmount");
            deductionType.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // precision 10 and scale 2 give numeric(10,2). That allows at most eight digits before
            // the point, so 99999999.99 fits and 100000000 does not. PostgreSQL rounds extra
            // decimals when storing, so 12.345 is saved as 12.35.
            var deductionValue = runtimeEntityType.AddProperty(
                "DeductionValue",
                typeof(decimal),
                propertyInfo: typeof(StaffLoan).GetProperty("DeductionValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<DeductionValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 10,
                scale: 2,
                sentinel: 0m);
            deductionValue.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // maxLength 500 bounds the column's size. A longer string is rejected by the database
            // when the row is saved, not when it is assigned.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(StaffLoan).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 500);
            description.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Same mapping as Description, but capped at 256 characters.
            var issuedBy = runtimeEntityType.AddProperty(
                "IssuedBy",
                typeof(string),
                propertyInfo: typeof(StaffLoan).GetProperty("IssuedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<IssuedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 256);
            issuedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // DateOnly holds a calendar date with no time or offset, unlike CreatedAt. Its
            // sentinel is DateOnly's smallest value.
            var issuedDate = runtimeEntityType.AddProperty(
                "IssuedDate",
                typeof(DateOnly),
                propertyInfo: typeof(StaffLoan).GetProperty("IssuedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<IssuedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateOnly(1, 1, 1));
            issuedDate.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A whole-number long, unlike DeductionValue, which keeps two decimal places. Any
            // scaling between the two is left to code outside this mapping.
            var principalAmountMinor = runtimeEntityType.AddProperty(
                "PrincipalAmountMinor",
                typeof(long),
                propertyInfo: typeof(StaffLoan).GetProperty("PrincipalAmountMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<PrincipalAmountMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);
            principalAmountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Mapped exactly like PrincipalAmountMinor. Nothing in this metadata ties the two
            // values together, such as requiring the balance to stay at or below the principal.
            var remainingBalanceMinor = runtimeEntityType.AddProperty(
                "RemainingBalanceMinor",
                typeof(long),
                propertyInfo: typeof(StaffLoan).GetProperty("RemainingBalanceMinor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<RemainingBalanceMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);
            remainingBalanceMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // In this mapping SchoolId gets only an index, added further down, and no foreign key.
            // The database therefore does not check that it points at an existing row.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(Guid),
                propertyInfo: typeof(StaffLoan).GetProperty("SchoolId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<SchoolId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Stored as text of at most 30 characters, like DeductionType.
            var settlementMode = runtimeEntityType.AddProperty(
                "SettlementMode",
                typeof(LoanSettlementMode),
                propertyInfo: typeof(StaffLoan).GetProperty("SettlementMode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<SettlementMode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 30,
                providerPropertyType: typeof(string));
            // As with DeductionType, the sentinel is written as the stored string and converted
            // back to the enum member.
            settlementMode.SetSentinelFromProviderValue("AutoDeductFromPayroll");
            settlementMode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // CreateForeignKey1 looks this property up by the literal name "StaffId". Renaming it
            // here means changing that lookup as well.
            var staffId = runtimeEntityType.AddProperty(
                "StaffId",
                typeof(Guid),
                propertyInfo: typeof(StaffLoan).GetProperty("StaffId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<StaffId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            staffId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The status column allows only 20 characters, fewer than the other enum columns. Any
            // stored status string longer than that fails on save.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(StaffLoanStatus),
                propertyInfo: typeof(StaffLoan).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is the stored string "Active", converted to the matching
            // StaffLoanStatus member.
            status.SetSentinelFromProviderValue("Active");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The only nullable non-string scalar, so it has no sentinel. ValueGenerated.Never
            // means EF does not set it automatically.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // AddKey only registers the key. SetPrimaryKey then makes this single-column key on Id
            // the entity's primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Both indexes are unnamed and not unique, so many loans can share one SchoolId or one
            // StaffId.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId });

            // The StaffId index backs lookups by the foreign key that CreateForeignKey1 adds. It
            // also backs the cascade delete that key triggers.
            var index0 = runtimeEntityType.AddIndex(
                new[] { staffId });

            // The returned entity type is what later calls receive as declaringEntityType or
            // runtimeEntityType.
            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType is the StaffLoan entity. StaffId becomes a required foreign key to
        /// the principal's Id key. With Cascade, deleting a principal row also deletes every loan
        /// that references it. required true means a loan cannot be saved without a StaffId
        /// matching an existing principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StaffId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // onDependent true places the Staff reference on StaffLoan, the side that holds the
            // key. It maps through the compiler-named backing field, matching the scalar
            // properties. No inverse navigation is set up in this method.
            var staff = declaringEntityType.AddNavigation("Staff",
                runtimeForeignKey,
                onDependent: true,
                typeof(Staff),
                propertyInfo: typeof(StaffLoan).GetProperty("Staff", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StaffLoan).GetField("<Staff>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // Returned so the caller can keep the foreign key for further model setup.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations say the entity is not mapped to a function, view or raw SQL query
        /// and has no explicit schema. That leaves the plain table StaffLoans as its only store
        /// mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StaffLoans");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
