#pragma warning disable 219, 612, 618
#nullable enable

namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class HubtelSavedRecipientEntityType
    {
        /// <summary>
        /// Passing null for baseEntityType makes this a root entity type with no inheritance
        /// parent. The returned RuntimeEntityType is the object CreateForeignKey1 and
        /// CreateAnnotations later operate on.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts declare how many properties, navigations, foreign keys, unnamed indexes
            // and keys this type will hold across Create and CreateForeignKey1: eleven AddProperty
            // calls, one navigation, one foreign key, one index and one key. Adding or removing a
            // member means keeping these numbers in step.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.HubtelSavedRecipient",
                typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient),
                baseEntityType,
                propertyCount: 11,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id is declared on BaseEntity, so both the property and its auto-property backing
            // field are looked up on that class with DeclaredOnly. OnAdd means a value is produced
            // when the row is first added. Throw means SaveChanges fails if Id is modified after
            // the entity has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // A strategy of None means Npgsql sets up no identity or serial column for this
            // property, so the key value does not come from a database sequence.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AccountName is the only string property marked nullable. Every other string here,
            // such as AccountNumber, is a required column, and each is capped by its maxLength
            // (200 characters here).
            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("AccountName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<AccountName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            accountName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var accountNumber = runtimeEntityType.AddProperty(
                "AccountNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("AccountNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<AccountNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 50);
            accountNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Channel is limited to 30 characters and ChannelName to 100. Values longer than these
            // fit the CLR string but not the column.
            var channel = runtimeEntityType.AddProperty(
                "Channel",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("Channel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<Channel>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 30);
            channel.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var channelName = runtimeEntityType.AddProperty(
                "ChannelName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("ChannelName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<ChannelName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 100);
            channelName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is a non-nullable DateTimeOffset inherited from BaseEntity. Its sentinel
            // is the default DateTimeOffset (year 1, zero offset), so a property left at default
            // is treated as unset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedByActor is required and may hold up to 256 characters.
            var createdByActor = runtimeEntityType.AddProperty(
                "CreatedByActor",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("CreatedByActor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<CreatedByActor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 256);
            createdByActor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Kind is an enum stored through a string provider type, so the column holds the
            // member name rather than a number, in at most 20 characters. A member name longer
            // than 20 would not fit.
            var kind = runtimeEntityType.AddProperty(
                "Kind",
                typeof(global::RalleTo.Domain.Enums.HubtelRecipientKind),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<Kind>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in stored string form and converted back through the same
            // value conversion. A Kind whose stored text is MobileMoney therefore counts as the
            // unset value when EF decides whether the property was set.
            kind.SetSentinelFromProviderValue("MobileMoney");
            kind.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var label = runtimeEntityType.AddProperty(
                "Label",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<Label>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 100);
            label.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is a required Guid and serves as the foreign key that CreateForeignKey1
            // looks up by this exact name. Renaming it here without changing that lookup would
            // break the relationship setup.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is the one nullable value-type column. It stays null until a value is
            // assigned, while CreatedAt always holds a value.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key consists of Id alone. It is created as a key object first and then
            // promoted, since SetPrimaryKey takes an existing key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique composite index on (SchoolId, Kind), in that column order. It serves
            // queries filtering by school alone or by school and kind together, for example
            // listing one school's recipients of a single kind, but not queries on Kind alone.
            // This is the single unnamed index counted in AddEntityType.
            var index = runtimeEntityType.AddIndex(
                new[] { schoolId, kind });

            return runtimeEntityType;
        }

        /// <summary>
        /// Called after Create has run for both entity types. The ! operators only silence
        /// nullability warnings: if SchoolId or the principal's Id key were missing, the nulls
        /// would be passed on rather than caught here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Required and not unique, so each recipient belongs to exactly one school and a
            // school can have many recipients. Cascade means deleting a School also deletes its
            // saved recipients.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false,
                required: true);

            // The navigation lives on the dependent side (onDependent: true) and gives
            // HubtelSavedRecipient a School reference backed by its auto-property field. No
            // inverse collection is added on School here. Because eagerLoaded is false, queries
            // load School only when it is explicitly included.
            var school = declaringEntityType.AddNavigation("School",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.School),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetProperty("School", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.HubtelSavedRecipient).GetField("<School>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations mean the entity uses the default schema and is not mapped to a
        /// view, a table-valued function or a raw SQL query. Only the table name carries a value.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and migrations for this entity target this table name. The name is
            // independent of the CLR type name registered in Create.
            runtimeEntityType.AddAnnotation("Relational:TableName", "HubtelSavedRecipients");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
