/*
 * Builds the read-only Entity Framework Core metadata for the TimetablePeriod entity and maps it
 * to a PostgreSQL table through the Npgsql provider. Create registers the entity type with its ten
 * properties, its primary key and its two indexes. CreateForeignKey1 and CreateForeignKey2 then
 * link it to its two principal types by finding properties and keys by name on both sides, so both
 * entity types must already exist in the model. CreateForeignKey2 also adds the pair of
 * navigations between a period and its group. CreateAnnotations attaches the relational table
 * mapping.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods and no state. Each method receives the runtime model or entity
    /// types it works on, then changes them or returns the new metadata.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class TimetablePeriodEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, fills in its properties, key and indexes, and returns
        /// it so the caller can pass it to the foreign-key methods. The counts given to
        /// AddEntityType match what this class adds: ten properties, one key and two indexes here,
        /// two foreign keys across the two foreign-key methods, and one navigation in
        /// CreateForeignKey2.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.TimetablePeriod",
                typeof(global::RalleTo.Domain.Entities.TimetablePeriod),
                baseEntityType,
                propertyCount: 10,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are looked up on BaseEntity rather than on
            // TimetablePeriod, because DeclaredOnly finds only members declared on the type
            // searched. GetProperty is asserted non-null, so a renamed property fails here when
            // the model loads, while GetField may yield null. Id is generated on add while it
            // still equals its sentinel. PropertySaveBehavior.Throw makes any change to Id after
            // saving raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None gives the column no identity or serial generation in PostgreSQL. The
            // same annotation is set on every property of this type.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no value generation, so whatever value the entity holds is written as
            // it is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // StartTime and EndTime are TimeOnly values with no generation. Nothing in this
            // metadata requires StartTime to come before EndTime.
            var endTime = runtimeEntityType.AddProperty(
                "EndTime",
                typeof(global::System.TimeOnly),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("EndTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<EndTime>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.TimeOnly(0L));
            endTime.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsTeachingPeriod pairs a database default of true with a sentinel of true. A value
            // equal to the sentinel is left out of the INSERT and the database fills in true.
            // False differs from the sentinel, so it is sent explicitly. Either way the stored
            // value matches what the entity held.
            var isTeachingPeriod = runtimeEntityType.AddProperty(
                "IsTeachingPeriod",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("IsTeachingPeriod", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<IsTeachingPeriod>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: true);
            isTeachingPeriod.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            isTeachingPeriod.AddAnnotation("Relational:DefaultValue", true);

            // Name is limited to 50 characters and, unlike UpdatedAt, is not marked nullable.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 50);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Order uses the same default-and-sentinel pattern with 0. An Order of 0 is left out
            // of the INSERT and the database default 0 fills it, while an Order of 3 is sent as 3.
            var order = runtimeEntityType.AddProperty(
                "Order",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("Order", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<Order>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0);
            order.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            order.AddAnnotation("Relational:DefaultValue", 0);

            // SchoolId has no value generation, so it must be set before saving. It becomes the
            // foreign key in CreateForeignKey1.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var startTime = runtimeEntityType.AddProperty(
                "StartTime",
                typeof(global::System.TimeOnly),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("StartTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<StartTime>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.TimeOnly(0L));
            startTime.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // TimetablePeriodGroupId likewise has no generation. It is both the foreign key in
            // CreateForeignKey2 and the leading column of the composite index.
            var timetablePeriodGroupId = runtimeEntityType.AddProperty(
                "TimetablePeriodGroupId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("TimetablePeriodGroupId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<TimetablePeriodGroupId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            timetablePeriodGroupId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable property, so a period that has never been updated can
            // hold no value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built on Id alone and then made primary. The foreign-key methods find
            // keys of this kind on the principal side by calling FindKey over the Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A single-column index on SchoolId supports finding the periods of one school.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId });

            // Composite index with TimetablePeriodGroupId first and Order second, so it serves
            // lookups by group alone and reading a group's periods by Order. It is not declared
            // unique, so this index does not stop two periods in one group from sharing an Order.
            var index0 = runtimeEntityType.AddIndex(
                new[] { timetablePeriodGroupId, order });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links SchoolId to the principal's Id key and returns the foreign key. The null-forgiving
        /// lookups require Create to have run for this type, and require the principal to already
        /// have an Id property with a key on it; otherwise a null reaches AddForeignKey. Required
        /// with cascade delete means each period must reference an existing principal row and is
        /// removed when that row is deleted. Unique false allows many periods per principal. No
        /// navigation is added for this relationship.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true,
                ownership: false,
                unique: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Has the same shape and preconditions as CreateForeignKey1, but on
        /// TimetablePeriodGroupId: required, cascade delete, and many periods per group.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TimetablePeriodGroupId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true,
                ownership: false,
                unique: false);

            // The reference navigation sits on the dependent side, so a period can reach its
            // group. Its property lookup also includes NonPublic members, unlike the scalar
            // properties in Create.
            var timetablePeriodGroup = declaringEntityType.AddNavigation("TimetablePeriodGroup",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.TimetablePeriodGroup),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetProperty("TimetablePeriodGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriod).GetField("<TimetablePeriodGroup>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection is added to the principal type, not to this one, which is why
            // this type's navigation count is one. Both navigations share the same foreign key, so
            // change tracking keeps the group reference, TimetablePeriodGroupId and the group's
            // Periods collection consistent.
            var periods = principalEntityType.AddNavigation("Periods",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::RalleTo.Domain.Entities.TimetablePeriod>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriodGroup).GetProperty("Periods", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.TimetablePeriodGroup).GetField("<Periods>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a table named TimetablePeriods. The null function, SQL query and view
        /// annotations mean it is not mapped to any of those, and the null schema leaves the table
        /// in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TimetablePeriods");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
