/*
 * Builds the Entity Framework Core runtime metadata for the AssessAiUsage entity and maps it to a
 * PostgreSQL table through Npgsql annotations. Create registers the entity type with nine scalar
 * properties, a primary key on Id and one unnamed composite index. CreateForeignKey1 then links
 * OrganizationId to the principal organization's Id key and adds the Organization navigation.
 * CreateAnnotations sets the table mapping. CreateForeignKey1 looks up properties and keys by
 * name, so it works only after Create has added OrganizationId and the principal type already has
 * its Id key.
 */
namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class AssessAiUsageEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType must match what is added afterwards: nine AddProperty
        /// calls and one key and one index here, plus the one foreign key and one navigation from
        /// CreateForeignKey1. Adding or removing a member on one side without the other puts them
        /// out of step.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessAiUsage",
                typeof(global::RalleTo.Domain.Entities.AssessAiUsage),
                baseEntityType,
                propertyCount: 9,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are reflected from BaseEntity with DeclaredOnly, because
            // that flag finds only members declared on the named type itself. Id gets a value on
            // add and then throws if it is modified after saving.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Each property gets the None strategy, so Npgsql applies no identity or serial column
            // generation to any column of this table.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no ValueGenerated setting here, so nothing in this metadata fills it;
            // its sentinel is the default DateTimeOffset with zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.FromTicks(0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Credits is a non-nullable int whose sentinel is 0.
            var credits = runtimeEntityType.AddProperty(
                "Credits",
                typeof(int),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("Credits", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<Credits>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0);
            credits.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Feature is not marked nullable, and its column length is capped at 40 characters.
            var feature = runtimeEntityType.AddProperty(
                "Feature",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("Feature", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<Feature>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 40);
            feature.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OrganizationId is both the foreign-key column wired up in CreateForeignKey1 and the
            // leading column of the composite index.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("OrganizationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<OrganizationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RefundedAt and UpdatedAt are nullable DateTimeOffset values, so the model allows
            // null for both columns.
            var refundedAt = runtimeEntityType.AddProperty(
                "RefundedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("RefundedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<RefundedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            refundedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Source is an enum that is stored through a string provider type with a maximum of 10
            // characters. The text stored for each enum member has to fit within that length.
            var source = runtimeEntityType.AddProperty(
                "Source",
                typeof(global::RalleTo.Domain.Entities.AssessAiCreditSource),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<Source>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 10,
                providerPropertyType: typeof(string));
            // The sentinel is given as the provider string, so the unset marker is the enum member
            // that converts to "Plan", not the CLR default of the enum.
            source.SetSentinelFromProviderValue("Plan");
            source.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UserId is a nullable Guid, and this type configures no key or relationship for it.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            userId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built from the single Id property and then made primary.
            // CreateForeignKey1 relies on the principal type having an equivalent Id key that
            // FindKey can locate.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order matters in this index: OrganizationId comes first and CreatedAt second.
            // It therefore serves filters on an organization combined with ranges or ordering on
            // CreatedAt, and it also covers lookups on OrganizationId alone for the foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { organizationId, createdAt });

            return runtimeEntityType;
        }

        /// <summary>
        /// The relationship is declared on the usage side, with OrganizationId pointing at the
        /// principal's Id key. Because it is required, every usage row must reference an existing
        /// organization. Because of the cascade rule, deleting that organization also deletes its
        /// usage rows. If either FindProperty or FindKey returns nothing, the relationship cannot
        /// be built.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The navigation is added on the dependent side only (onDependent: true). No inverse
            // collection is registered on the organization here. Like the properties, the
            // navigation is bound to the auto-property and its backing field.
            var organization = declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessOrganization),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetProperty("Organization", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAiUsage).GetField("<Organization>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The foreign key is returned so the caller can keep building the model with it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Table-level mapping: rows live in the table "AssessAiUsages" with no explicit schema, so
        /// the connection's default schema applies. The null function, SQL query and view
        /// annotations state that the entity maps to none of these.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessAiUsages");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // The table annotations are applied first, and then the partial hook runs. If no other
            // part of the class implements the hook, the call has no effect.
            AdditionalAnnotations(
                runtimeEntityType);
        }

        /// <summary>
        /// This partial method returns void and has no access modifier, so C# allows it to have no
        /// implementation, and calls to it are then dropped.
        /// </summary>
        static partial void AdditionalAnnotations(
            global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
