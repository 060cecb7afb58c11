/*
 * Describes how the LiteLicence entity maps to the database as Entity Framework Core runtime
 * metadata, so the model can be used without being rebuilt from configuration at startup. Create
 * registers the entity type on the supplied RuntimeModel and adds its eighteen properties, its
 * primary key on Id and three indexes. It returns the entity type, which is then handed to
 * CreateAnnotations. CreateAnnotations maps that type to the LiteLicences table. Every property is
 * bound to the backing field of its auto-property, and the Npgsql annotations turn off
 * database-side value generation column by column.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute flags the class as EF Core internal infrastructure, so EF's analyzer warns
    /// when application code calls it directly instead of going through the model.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class LiteLicenceEntityType
    {
        /// <summary>
        /// A null baseEntityType registers LiteLicence as a root type with no inheritance parent.
        /// The returned RuntimeEntityType is the handle that later steps, such as
        /// CreateAnnotations, attach their metadata to.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts presize the entity's collections and match the calls that follow:
            // eighteen AddProperty calls, one AddKey and three AddIndex calls without names. Keep
            // these numbers in step whenever a property, key or index is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.LiteLicence",
                typeof(global::RalleTo.Domain.Entities.LiteLicence),
                baseEntityType,
                propertyCount: 18,
                keyCount: 1,
                unnamedIndexCount: 3);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so their reflection lookups
            // target BaseEntity. DeclaredOnly would not find inherited members on LiteLicence.
            // PreferField makes EF read and write the compiler backing field rather than the
            // property setter. Throw forbids changing the key after the row is saved. OnAdd,
            // together with the sentinel, means an Id still equal to the sentinel on insert is
            // treated as unset and gets a value supplied.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy keeps Npgsql from creating an identity or serial column, so the
            // database never generates Id itself. The same annotation appears on every property
            // below with the same effect.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AmountMinor is a non-nullable long with no value generation, so whatever the entity
            // holds, zero included, is written as is.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("AmountMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<AmountMinor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BuyerName has no nullable flag, so the column is NOT NULL. It is capped at 200
            // characters.
            var buyerName = runtimeEntityType.AddProperty(
                "BuyerName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("BuyerName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<BuyerName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            buyerName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is a non-nullable DateTimeOffset with no value generation here. Its
            // sentinel is default(DateTimeOffset), expressed as year 1 at zero offset, and nothing
            // in this metadata fills the column automatically.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Currency is required and limited to 3 characters. A longer value is rejected by the
            // column length rather than cut short.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Currency>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 3,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            currency.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Email is required, holds up to 256 characters and is covered by the non-unique index
            // created near the end of Create.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 256,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ExpiresAt is nullable, so a row may have no expiry value at all.
            var expiresAt = runtimeEntityType.AddProperty(
                "ExpiresAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("ExpiresAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<ExpiresAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            expiresAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IssuedBy is optional and capped at 200 characters.
            var issuedBy = runtimeEntityType.AddProperty(
                "IssuedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("IssuedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<IssuedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            issuedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // KeyEmailedAt is an optional timestamp with no default, so it stays NULL until the
            // application sets it.
            var keyEmailedAt = runtimeEntityType.AddProperty(
                "KeyEmailedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("KeyEmailedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<KeyEmailedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            keyEmailedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // LicenceKey is nullable with a 40-character limit and a unique index. PostgreSQL
            // treats NULLs as distinct in a unique index by default, so many rows can lack a key
            // while any assigned key must be unique.
            var licenceKey = runtimeEntityType.AddProperty(
                "LicenceKey",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("LicenceKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<LicenceKey>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 40,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            licenceKey.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Note is optional free text up to 500 characters.
            var note = runtimeEntityType.AddProperty(
                "Note",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Note", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Note>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            note.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaidAt is optional and has no default, so an unpaid row simply leaves it NULL.
            var paidAt = runtimeEntityType.AddProperty(
                "PaidAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("PaidAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<PaidAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            paidAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Phone is optional and limited to 32 characters.
            var phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Phone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Phone>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 32,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            phone.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Reference is required, capped at 64 characters and unique. Every row must therefore
            // carry a distinct value.
            var reference = runtimeEntityType.AddProperty(
                "Reference",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Reference", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Reference>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 64,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            reference.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolName is required and limited to 200 characters.
            var schoolName = runtimeEntityType.AddProperty(
                "SchoolName",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("SchoolName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<SchoolName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            schoolName.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Source is an enum stored through a value converter as a string of at most 16
            // characters, because the provider type is string. OnAdd marks it as a column whose
            // value the database can supply on insert.
            var source = runtimeEntityType.AddProperty(
                "Source",
                typeof(global::RalleTo.Domain.Enums.LiteLicenceSource),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Source>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                maxLength: 16,
                providerPropertyType: typeof(string),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The sentinel is given as the stored string and converted back to the enum, so
            // LiteLicenceSource.Purchase counts as unset. For example, a new licence with Source
            // left at Purchase has the column omitted from the INSERT and the database default
            // fills it. A licence with any other Source has that value sent explicitly.
            source.SetSentinelFromProviderValue("Purchase");
            source.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // The column default is Purchase, the same value as the sentinel. An omitted Source
            // therefore ends up stored as Purchase either way.
            source.AddAnnotation("Relational:DefaultValue", global::RalleTo.Domain.Enums.LiteLicenceSource.Purchase);

            // Status is also an enum stored as a string of at most 16 characters, and it is a
            // concurrency token. Updates and deletes include the originally loaded Status in their
            // WHERE clause. If another writer changed it in the meantime, no row matches and
            // SaveChanges raises a concurrency exception instead of overwriting.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.LiteLicenceStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.LiteLicence).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                concurrencyToken: true,
                maxLength: 16,
                providerPropertyType: typeof(string),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The sentinel is converted from the stored string "Pending". Unlike Source, Status
            // has no value generation or column default here, so Pending is still written
            // explicitly on insert.
            status.SetSentinelFromProviderValue("Pending");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity like Id and CreatedAt. It is nullable, so a row can
            // exist with no update time recorded.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key consists of Id alone and is then promoted to the primary key, which identity
            // tracking and the afterSaveBehavior rule on Id rely on.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The Email index is not unique, so several licences may share one address while
            // lookups by email still use the index.
            var index = runtimeEntityType.AddIndex(
                new[] { email });

            // The unique LicenceKey index rejects a second row with the same non-null key at save
            // time with a database error.
            var index0 = runtimeEntityType.AddIndex(
                new[] { licenceKey },
                unique: true);

            // Reference is required, so this unique index enforces a distinct reference on every
            // row, not only on filled ones.
            var index1 = runtimeEntityType.AddIndex(
                new[] { reference },
                unique: true);

            // The entity type is returned with properties, key and indexes in place but without
            // its table mapping, which CreateAnnotations adds afterwards.
            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping to the entity type that Create returned, and so expects
        /// that instance rather than a fresh one.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view annotations state that the entity maps
            // to none of these. The null schema leaves the table in the connection's default
            // schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // LiteLicences is the only concrete mapping, so all reads and writes for the entity go
            // to this table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "LiteLicences");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
