/*
 * Describes the AssessBookingAnswer entity to Entity Framework Core's runtime model for the Npgsql
 * PostgreSQL provider. Create registers the entity type with its seven scalar properties, a
 * primary key on Id and a non-unique index on BookingId, and returns the RuntimeEntityType.
 * CreateForeignKey1 then ties BookingId to AssessBooking's Id key and adds a navigation on each
 * side, and CreateAnnotations maps the type to its table. Create must have run for both this type
 * and AssessBooking before CreateForeignKey1, because that method finds properties and keys by
 * name on the instances it is given. Id, CreatedAt and UpdatedAt are reached through BaseEntity's
 * members, and the other four properties through AssessBookingAnswer's own.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The EntityFrameworkInternal attribute marks the class as EF Core internal API rather than a
    /// contract for application code to call.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessBookingAnswerEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for AssessBookingAnswer: seven mapped properties, the Id
        /// primary key and the BookingId index. The foreign key and navigations are added
        /// separately in CreateForeignKey1 once the AssessBooking entity type exists.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here must match the properties, navigations, keys, foreign keys
            // and indexes added below and in CreateForeignKey1; they size internal storage for the
            // runtime model.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessBookingAnswer",
                typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 7,
                navigationCount: 1,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id's property and backing field are looked up on BaseEntity, because DeclaredOnly
            // ignores inherited members and the same lookup on AssessBookingAnswer would find
            // nothing. PreferField makes EF read and write the backing field directly, skipping
            // any setter logic. With ValueGenerated.OnAdd, an added entity whose Id equals the
            // sentinel is treated as having no key yet and gets a value; a non-sentinel Id is
            // kept. afterSaveBehavior Throw makes EF raise an error if Id is changed on an entity
            // that has already been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Strategy None means PostgreSQL supplies no identity or serial value here; the key
            // comes only from the client side.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BookingId is never generated and stays writable after save, so an answer can be
            // moved to another booking by changing this value.
            var bookingId = runtimeEntityType.AddProperty(
                "BookingId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetProperty("BookingId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetField("<BookingId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // BookingId gets the same None strategy as Id, so PostgreSQL never fills this column
            // itself either.
            bookingId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is declared on BaseEntity and marked Never, so EF does not stamp it.
            // Whatever the entity holds when it is saved is stored, including the default
            // DateTimeOffset given here as the sentinel. It stays writable after save, like
            // BookingId.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            // The None strategy is repeated on every property, so no column in this table relies
            // on a PostgreSQL identity or serial default.
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Label has no local variable because nothing later refers to it, so its annotation is
            // chained onto the call. No nullable flag is passed, which makes it a required string.
            // maxLength 100 is the length recorded for the column, and this metadata does not trim
            // longer text.
            runtimeEntityType.AddProperty(
                "Label",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetField("<Label>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 100,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SortOrder's sentinel of 0 is the default int. Because the property is marked Never,
            // a 0 is stored as given and is not replaced by a generated value.
            runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetProperty("SortOrder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetField("<SortOrder>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only property of the seven passed nullable: true, so a row may hold
            // null here. It is declared on BaseEntity and marked Never, so EF does not set it on
            // update; the entity must supply it. No sentinel is passed for it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The provider annotation is added through the local rather than chained, with the
            // same None strategy as the other columns.
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Value is a required string like Label, but with a maxLength of 2000 recorded for its
            // column.
            runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetField("<Value>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 2000,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save).AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key consists of the single Id column, so two answers are the same entity only if
            // their Id values match.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // AddKey only registers the key. SetPrimaryKey makes it the identity EF uses to track
            // instances and the key other relationships target.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on BookingId supports loading all answers of a booking and the
            // cascade delete lookup; many rows per booking are expected.
            var index = runtimeEntityType.AddIndex(
                new[] { bookingId },
                unique: false);

            // The caller passes this instance on to CreateForeignKey1 as declaringEntityType and
            // to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Called with this entity type as dependent and AssessBooking as principal; the principal
        /// must already have its Id key registered, since FindKey looks it up.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The foreign key is required and cascades, so deleting an AssessBooking deletes every
            // answer row pointing at it; unique: false lets one booking own many answers. Changing
            // deleteBehavior changes what a booking delete does at the database level.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BookingId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false,
                required: true,
                requiredDependent: false);

            // Booking is the reference navigation on the answer side of the foreign key.
            // eagerLoaded false means queries for answers leave it unloaded unless they ask for it
            // explicitly, for example with Include.
            var booking = declaringEntityType.AddNavigation("Booking",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessBooking),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetProperty("Booking", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingAnswer).GetField("<Booking>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // Answers on AssessBooking is the inverse side of the same foreign key; it must stay
            // attached to runtimeForeignKey so both ends track one relationship.
            var answers = principalEntityType.AddNavigation("Answers",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::RalleTo.Domain.Entities.AssessBookingAnswer>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBooking).GetProperty("Answers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBooking).GetField("<Answers>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The caller receives the relationship that both navigations were attached to.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the AssessBookingAnswers table in the default schema; null function,
        /// SQL query and view annotations mean it is read from and written to the table directly.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // With no schema set, the table name is resolved in whatever default schema the
            // connection uses.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means reads come from the table itself, not from a user-supplied
            // query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name must match the actual PostgreSQL table; changing it here without
            // changing the database makes every read and write against this entity fail.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessBookingAnswers");
            // A null view name keeps reads on the table rather than on a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // The view schema is null because no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
