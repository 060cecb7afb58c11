/*
 * Builds the Entity Framework Core runtime metadata that maps the school census supplement entity
 * onto a PostgreSQL table through the Npgsql provider. Create registers the entity type with its
 * thirteen scalar properties, its primary key and its two indexes, and it must run first, because
 * CreateForeignKey1 and CreateForeignKey2 look up the AcademicYearId, SchoolId and Id properties
 * by name on entity types that must already exist. The two foreign key methods tie each row to an
 * academic year and to a school, with cascade delete on both, and only the academic year link gets
 * a navigation. CreateAnnotations then binds the type to its table and passes it to the partial
 * Customize hook.
 */
namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public partial class SchoolCensusSupplementEntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it, so the caller can attach the foreign
        /// keys and annotations to the same instance afterwards. baseEntityType stays null unless a
        /// caller passes one. Each property is bound by reflection to its public auto-property and
        /// that property's &lt;Name&gt;k__BackingField. BindingFlags.DeclaredOnly restricts each
        /// lookup to the exact type named, which is why Id, CreatedAt and UpdatedAt are looked up
        /// on BaseEntity while the rest are looked up on the entity class itself.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the type's internal collections and match the calls below: 13
            // AddProperty calls, 1 navigation, 2 foreign keys, 2 unnamed indexes and 1 key. Adding
            // or removing a property, index, key or relationship means updating the matching count
            // here as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolCensusSupplement",
                typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement),
                baseEntityType,
                propertyCount: 13,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // With PreferField, EF reads and writes the backing field directly instead of going
            // through the property accessors. The null-forgiving lookups depend on the
            // auto-property names staying exactly as written: a rename in the entity class leaves
            // a null here and breaks the model. Because valueGenerated is OnAdd, an Id still equal
            // to its sentinel is treated as unset and gets a value when the row is added.
            // afterSaveBehavior Throw makes any change to Id after the first save raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // With the None strategy, the key gets no PostgreSQL identity or serial column
            // behaviour. Every other property below carries the same annotation for the same
            // reason.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Foreign key column for the academic year link set up in CreateForeignKey1, which
            // finds this property by the name "AcademicYearId". It is never generated, so the
            // value has to be on the entity before saving. It also appears in both indexes built
            // at the end of Create.
            var academicYearId = runtimeEntityType.AddProperty(
                "AcademicYearId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("AcademicYearId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<AcademicYearId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            academicYearId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // As an int? with nullable true and no sentinel, this column accepts null, and null is
            // stored separately from 0.
            var classroomCount = runtimeEntityType.AddProperty(
                "ClassroomCount",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("ClassroomCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<ClassroomCount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            classroomCount.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The property is declared on BaseEntity, so its reflection lookups target that class.
            // Because valueGenerated is Never, nothing in this metadata fills the timestamp:
            // whatever value the entity holds is written. The sentinel is default(DateTimeOffset),
            // which is year 1, January 1, midnight, with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The flag is a non-nullable bool, so the column always holds a value. The sentinel is
            // false, the CLR default. The same setup repeats for HasElectricity, HasLibrary and
            // HasPotableWaterSource below.
            var hasComputerLab = runtimeEntityType.AddProperty(
                "HasComputerLab",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("HasComputerLab", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<HasComputerLab>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            hasComputerLab.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            var hasElectricity = runtimeEntityType.AddProperty(
                "HasElectricity",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("HasElectricity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<HasElectricity>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            hasElectricity.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            var hasLibrary = runtimeEntityType.AddProperty(
                "HasLibrary",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("HasLibrary", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<HasLibrary>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            hasLibrary.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The last of the four bool flags. Like the other three, it is saved both before and
            // after the first insert, so updates to it are written back.
            var hasPotableWaterSource = runtimeEntityType.AddProperty(
                "HasPotableWaterSource",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("HasPotableWaterSource", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<HasPotableWaterSource>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            hasPotableWaterSource.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Foreign key column for the school link set up in CreateForeignKey2, which finds this
            // property by the name "SchoolId". It is never generated, so it must be set before
            // saving. It leads the unique composite index at the end of Create.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The two toilet counts follow the same nullable int pattern as ClassroomCount, so
            // either one can be stored as null independently of the other.
            var toiletCountBoys = runtimeEntityType.AddProperty(
                "ToiletCountBoys",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("ToiletCountBoys", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<ToiletCountBoys>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            toiletCountBoys.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            var toiletCountGirls = runtimeEntityType.AddProperty(
                "ToiletCountGirls",
                typeof(int?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("ToiletCountGirls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<ToiletCountGirls>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            toiletCountGirls.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Declared on BaseEntity as a nullable DateTimeOffset. A row can therefore be saved
            // with no update time. Since valueGenerated is Never, the value written is whatever
            // the entity carries.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Unlike the two timestamps, this property is declared on the entity class itself.
            // nullable is false, so it maps to a required column. maxLength 256 caps the column
            // length, so longer strings are not accepted by the column.
            var updatedBy = runtimeEntityType.AddProperty(
                "UpdatedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<UpdatedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 256);
            updatedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is made of the single Id property. CreateForeignKey1 and
            // CreateForeignKey2 resolve their principal keys the same way, through FindKey on an
            // Id property, on the other entity types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on AcademicYearId alone. The composite index below leads with
            // SchoolId, so a filter on the academic year by itself is served by this index.
            var index = runtimeEntityType.AddIndex(
                new[] { academicYearId });

            // Unique over the pair (SchoolId, AcademicYearId), so a school can have at most one
            // supplement row per academic year. Inserting a second row for the same pair fails at
            // the database, while the same school in a different year, or a different school in
            // the same year, is accepted.
            var index0 = runtimeEntityType.AddIndex(
                new[] { schoolId, academicYearId },
                unique: true);

            // The returned type still has no foreign keys or table mapping. Those come from
            // CreateForeignKey1, CreateForeignKey2 and CreateAnnotations, each called with this
            // instance.
            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType must be the type returned by Create, and principalEntityType must
        /// already have a key on its Id property. Otherwise one of the null-forgiving FindProperty
        /// or FindKey results is null. required true means every row needs a valid academic year
        /// reference.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting an academic year deletes its census rows with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AcademicYearId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Adds the AcademicYear reference on the dependent side, bound to its auto-property
            // backing field through PreferField. This is the only navigation counted in Create.
            // eagerLoaded is false, so queries fill it only when it is requested, for example with
            // Include.
            var academicYear = declaringEntityType.AddNavigation("AcademicYear",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AcademicYear),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetProperty("AcademicYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolCensusSupplement).GetField("<AcademicYear>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SchoolId to the school principal's Id in the same way that CreateForeignKey1 links
        /// the academic year. No navigation is added here, so the entity has no reference property
        /// for the school in this metadata.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete with required true means that deleting a school also deletes all of
            // its supplement rows across every academic year.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Runs after Create. It sets the relational annotations that decide where the entity lives
        /// in the database, then gives Customize the last chance to change the type.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The function, schema, SQL query, view name and view schema annotations are all null.
            // The entity therefore maps only to a plain table with no explicit schema, not to a
            // view, a database function or a raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Table name used for every query and update against this entity. Renaming the
            // physical table requires changing this string to match.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolCensusSupplements");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Called last, so any change made in Customize overrides the annotations set above.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// A partial method with no body here. A separate declaration of this partial class can
        /// implement it to adjust the finished entity type; if no declaration implements it, the
        /// call in CreateAnnotations has no effect.
        /// </summary>
        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
