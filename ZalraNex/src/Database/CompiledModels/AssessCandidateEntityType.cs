/*
 * Builds Entity Framework Core's runtime metadata for the AssessCandidate entity and maps it to
 * the AssessCandidates table in PostgreSQL through Npgsql. Create registers ten scalar properties,
 * including three read by reflection from BaseEntity. It also adds the Id primary key and two
 * unique indexes, and returns the entity type that the other two methods extend. CreateForeignKey1
 * has to run after both this type and AssessSitting exist, because it finds SittingId and the
 * sitting's Id key by name, then links the two with a required cascading foreign key and
 * navigations on both sides. CreateAnnotations then adds the table-level relational annotations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class AssessCandidateEntityType
    {
        /// <summary>
        /// The counts given to AddEntityType state how many members will be added, and they match
        /// this file: ten properties, one key, two indexes, one foreign key, and one navigation on
        /// this type, since the Candidates navigation belongs to AssessSitting.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessCandidate",
                typeof(global::RalleTo.Domain.Entities.AssessCandidate),
                baseEntityType,
                propertyCount: 10,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Every lookup uses DeclaredOnly, so it only finds members declared on the named type.
            // GetProperty or GetField returns null if a property is renamed, moved between
            // BaseEntity and AssessCandidate, or stops being an auto-property with a
            // compiler-named backing field. AfterSaveBehavior Throw makes SaveChanges fail if a
            // saved entity's Id is changed.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Setting the strategy to None means Npgsql applies no identity or serial column
            // strategy to this column; every property here repeats this annotation.
            Id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No value generation is configured, so the application must set CreatedAt itself.
            // BeforeSaveBehavior Save writes whatever value is present on insert, including the
            // default DateTimeOffset.
            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            CreatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Email is optional and declared with a maximum length of 256.
            var Email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 256);
            Email.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Save on both sides means IsRevoked is written on insert and on later updates. False
            // is the value EF treats as unset.
            var IsRevoked = runtimeEntityType.AddProperty(
                "IsRevoked",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("IsRevoked", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<IsRevoked>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            IsRevoked.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Name is optional and declared with a maximum length of 200.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            Name.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // PaymentId is optional. The filtered unique index below uses it so that at most one
            // candidate refers to each payment.
            var PaymentId = runtimeEntityType.AddProperty(
                "PaymentId",
                typeof(Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("PaymentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<PaymentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            PaymentId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Phone is optional and declared with a maximum length of 20.
            var Phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 20);
            Phone.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Unlike the other strings, SeatCode has no nullable flag, so it is required. Its
            // maximum length is 12, and it forms the second column of the composite unique index
            // below.
            var SeatCode = runtimeEntityType.AddProperty(
                "SeatCode",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("SeatCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<SeatCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 12);
            SeatCode.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SittingId is the required foreign key column. CreateForeignKey1 finds it by this
            // exact name.
            var SittingId = runtimeEntityType.AddProperty(
                "SittingId",
                typeof(Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("SittingId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<SittingId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            SittingId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is optional and has no save behavior set.
            var UpdatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            UpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Passing a null name leaves the index name to EF's conventions.
            var index = runtimeEntityType.AddIndex(
                new[] { PaymentId },
                name: null,
                unique: true);
            // The filter is raw SQL with the quoted column name, so renaming the column means
            // updating this string too. Because rows where PaymentId is null are excluded, any
            // number of candidates can have no payment. Two candidates with the same non-null
            // PaymentId would violate the index.
            index.AddAnnotation("Relational:Filter", "\"PaymentId\" IS NOT NULL");

            // Seat codes only have to be unique within a sitting. For example, two candidates in
            // one sitting cannot both have seat code A1, but candidates in different sittings can.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SittingId, SeatCode },
                name: null,
                unique: true);

            // The returned type is what the caller later passes to CreateForeignKey1 and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// FindProperty and FindKey look up metadata by name, so Create for this type and for
        /// AssessSitting must already have run. Otherwise they return null. Cascade means deleting
        /// a sitting also deletes its candidates. Required means every candidate must belong to a
        /// sitting.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SittingId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // OnDependent true places the Sitting reference navigation on AssessCandidate, the
            // side that holds the foreign key.
            var sitting = declaringEntityType.AddNavigation("Sitting",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessSitting),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetProperty("Sitting", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessCandidate).GetField("<Sitting>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse navigation is added to AssessSitting as an ICollection of candidates.
            // Both navigations share one foreign key, so EF keeps them consistent as a single
            // relationship.
            var candidates = principalEntityType.AddNavigation("Candidates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::RalleTo.Domain.Entities.AssessCandidate>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessSitting).GetProperty("Candidates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessSitting).GetField("<Candidates>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The caller gets the foreign key that the two navigations now share.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set. The null values record that there is no explicit schema, and
        /// that the type is not mapped to a view, a table-valued function or a raw SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessCandidates");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
