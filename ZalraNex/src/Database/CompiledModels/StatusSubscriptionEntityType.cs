/*
 * Builds the Entity Framework Core runtime metadata for the StatusSubscription entity so the model
 * can be used without building it from configuration at startup. Create registers four properties,
 * a primary key on Id and a unique index on SchoolUserId. CreateForeignKey1 must run after Create,
 * and after the principal entity has a key on Id, because it looks both up by name.
 * CreateAnnotations then maps the entity to the StatusSubscriptions table and ends by calling the
 * Customize hook.
 */
namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class StatusSubscriptionEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts presize the entity's metadata and must stay in step with what is added.
            // That is four AddProperty calls, one AddKey, one unnamed AddIndex, and the single
            // foreign key added later in CreateForeignKey1.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.StatusSubscription",
                typeof(global::RalleTo.Domain.Entities.StatusSubscription),
                baseEntityType,
                propertyCount: 4,
                namedIndexCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);
            // Id is declared on BaseEntity, and DeclaredOnly limits the reflection lookup to that
            // class, so it must target BaseEntity rather than StatusSubscription. The backing
            // field name is the one C# gives an auto-property. OnAdd means the key gets a value on
            // insert. Throw makes any change to Id after the row is saved raise an exception.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // A strategy of None keeps Npgsql from making the column a serial or identity column.
            iD.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is never generated by the store, so the application has to set it. Both
            // save behaviors are Save, so its value is written on insert and again on every
            // update.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Unlike the other three properties, SchoolUserId is declared on StatusSubscription
            // itself. It passes no save behaviors, so the library defaults apply.
            var schoolUserId = runtimeEntityType.AddProperty(
                "SchoolUserId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.StatusSubscription).GetProperty("SchoolUserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.StatusSubscription).GetField("<SchoolUserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // With nullable set to true, the UpdatedAt column accepts NULL, and a null UpdatedAt
            // is stored as such.
            var property = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            property.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built on the Id property from above and then made primary. Without
            // SetPrimaryKey it would only be an alternate key.
            var key = runtimeEntityType.AddKey(
                new[] { iD });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index allows at most one subscription row per SchoolUserId. Together
            // with unique: true on the foreign key, it makes the relationship one-to-one.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolUserId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// The null-forgiving operators only silence nullability warnings. If either property or
        /// the principal key is missing, null is passed into AddForeignKey. Cascade deletes a
        /// subscription when its principal row is deleted. Required means SchoolUserId must always
        /// refer to an existing principal.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolUserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view annotations leave the entity mapped
            // only to the table named below. With a null schema, the table lives in the database's
            // default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", (string?)null);
            runtimeEntityType.AddAnnotation("Relational:Schema", (string?)null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", (string?)null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StatusSubscriptions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", (string?)null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", (string?)null);
            // Customize is a partial method. If no other part of this class gives it a body, the
            // call is removed and does nothing. Otherwise it runs last, so it can override any
            // annotation set here.
            Customize(runtimeEntityType);
        }

        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
