/*
 * Describes the AssessBookingField entity to Entity Framework Core as a finished runtime model,
 * with no model building from attributes or configuration at startup. Create registers the entity
 * type with its ten properties, its primary key and one index. CreateAnnotations then takes the
 * entity type that Create returned and maps it to a relational table. Create must therefore run
 * first. Id, CreatedAt and UpdatedAt are declared on BaseEntity, so their reflection lookups
 * target that class, yet they are registered as columns of this entity.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessBookingFieldEntityType
    {
        /// <summary>
        /// Passing a null baseEntityType makes this entity the root of its own hierarchy, so
        /// BaseEntity contributes only inherited CLR members and is not mapped as a separate entity
        /// type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the type's storage and have to match what follows: ten
            // AddProperty calls, one AddKey and one unnamed AddIndex. Adding or removing a
            // property below means changing propertyCount too.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessBookingField",
                typeof(global::RalleTo.Domain.Entities.AssessBookingField),
                baseEntityType,
                propertyCount: 10,
                unnamedIndexCount: 1,
                keyCount: 1);

            // PreferField makes EF read and write the compiler backing field directly, bypassing
            // any setter logic on BaseEntity. OnAdd means a value is generated when the entity is
            // inserted and the Id still equals the sentinel. With afterSaveBehavior Throw,
            // SaveChanges raises an exception if the Id of a saved entity is changed.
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
            // Strategy None tells Npgsql not to make the column an identity or serial column, so
            // the key value does not come from a database sequence. The same annotation is
            // repeated on every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // There is no value generation and no nullable flag, so CreatedAt is a required column
            // that the application itself must fill in. The sentinel is default(DateTimeOffset),
            // which has a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // HelpText is the only string here marked nullable, and it is capped at 300
            // characters.
            var helpText = runtimeEntityType.AddProperty(
                "HelpText",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("HelpText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<HelpText>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 300);
            helpText.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsRequired is an ordinary boolean column on the domain object. It does not control
            // whether EF treats any column as required.
            var isRequired = runtimeEntityType.AddProperty(
                "IsRequired",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("IsRequired", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<IsRequired>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false);
            isRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Label has no nullable argument, so it is a non-null column capped at 100 characters,
            // shorter than HelpText.
            var label = runtimeEntityType.AddProperty(
                "Label",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<Label>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 100);
            label.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Options also has no nullable argument and is therefore non-null. An empty array is
            // the way to store no options.
            var options = runtimeEntityType.AddProperty(
                "Options",
                typeof(string[]),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("Options", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<Options>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // Giving the property an element type marks it as a primitive collection of strings.
            // Npgsql stores such a collection in a single PostgreSQL array column, not in a child
            // table.
            options.SetElementType(typeof(string));
            options.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OrganizationId is a plain Guid column with no relationship set up in this file. Its
            // role here is to be the leading column of the index built below.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("OrganizationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<OrganizationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SortOrder keeps its position within the organization, and together with
            // OrganizationId it forms the index below.
            var sortOrder = runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("SortOrder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<SortOrder>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0);
            sortOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Setting providerPropertyType to string stores the AssessFieldType enum as text
            // instead of a number. The maxLength of 20 limits the length of any enum member name
            // that is stored.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::RalleTo.Domain.Enums.AssessFieldType),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessBookingField).GetField("<Type>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string, not as an enum member. The member that
            // converts to "Text" is the value EF takes to mean "not set" for this property.
            type.SetSentinelFromProviderValue("Text");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the only nullable value-type column. It stays null until the
            // application assigns it, because no value generation is declared.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key uses Id alone, which agrees with keyCount 1 above.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is composite and not unique, with OrganizationId first. It supports
            // queries that filter by organization and then order by SortOrder. Two fields in the
            // same organization may share a SortOrder value without any database error.
            var index = runtimeEntityType.AddIndex(
                new[] { organizationId, sortOrder });

            // The caller gets back the populated entity type, ready to be passed to
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// The null FunctionName, SqlQuery, ViewName and ViewSchema entries record that the entity
        /// is mapped to neither a function, a raw query nor a view. A null Schema leaves the table
        /// in the connection's default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the AssessBookingFields table, whose name is fixed
            // here and not derived from the CLR type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessBookingFields");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
