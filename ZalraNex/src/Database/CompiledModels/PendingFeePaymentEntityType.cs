/*
 * Describes to Entity Framework Core at runtime how the PendingFeePayment entity maps to a
 * PostgreSQL table. Create registers the entity type on the supplied RuntimeModel, together with
 * its nine properties and the Id primary key. CreateAnnotations then attaches the relational table
 * mapping to the entity type that Create returned, so Create has to run first. Each property is
 * bound to its auto-property backing field, and each one carries an Npgsql annotation with the
 * value generation strategy set to None.
 */
namespace ZalraNex.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PendingFeePaymentEntityType
    {
        /// <summary>
        /// Builds the entity type and returns it so the caller can pass it on to CreateAnnotations.
        /// Nothing here touches the database; it only fills in model metadata.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The name string has to match the CLR type's full name. The counts must agree with
            // what follows: nine AddProperty calls, one AddKey call, and zero derived types.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.PendingFeePayment",
                typeof(global::RalleTo.Domain.Entities.PendingFeePayment),
                baseEntityType,
                derivedTypesCount: 0,
                propertyCount: 9,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity, so they are looked up on
            // that type. With DeclaredOnly, a lookup on PendingFeePayment would not find them.
            // PreferField makes EF read and write the backing field directly rather than go
            // through the property. Throw after save means changing Id on a tracked, saved entity
            // raises an exception. OnAdd with the sentinel means an Id still equal to the sentinel
            // at insert is treated as unset and gets a value generated.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // A strategy of None tells Npgsql not to set up an identity or serial column for this
            // property.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AmountMinor is a non-nullable long with no generation. EF writes whatever value the
            // entity holds, including 0, on every insert.
            var amountMinor = runtimeEntityType.AddProperty(
                "AmountMinor",
                typeof(long),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("AmountMinor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<AmountMinor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0L);
            amountMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Because of nullable: true, ConsumedAt maps to a nullable column. Null is a legal
            // stored value here, distinct from any timestamp.
            var consumedAt = runtimeEntityType.AddProperty(
                "ConsumedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("ConsumedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<ConsumedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            consumedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ValueGenerated.Never means neither EF nor the database fills CreatedAt. A CreatedAt
            // left at its default is saved as year 1 with a zero offset. The sentinel written here
            // is that same default value.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Provider is typed as the PaymentProvider enum. No sentinel is passed in this call;
            // it is set on the next line instead.
            var provider = runtimeEntityType.AddProperty(
                "Provider",
                typeof(global::RalleTo.Domain.Enums.PaymentProvider),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("Provider", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<Provider>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            // The sentinel is given as the provider-side value 0 rather than as an enum member.
            // The property's mapping converts it back to the PaymentProvider value that
            // corresponds to 0.
            provider.SetSentinelFromProviderValue(0);
            provider.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // No nullable argument is passed, so AddProperty's default of false applies.
            // ReferenceNo is therefore mapped as a required column, and saving a null ReferenceNo
            // fails.
            var referenceNo = runtimeEntityType.AddProperty(
                "ReferenceNo",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("ReferenceNo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<ReferenceNo>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            referenceNo.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is a plain Guid column with no generation. No foreign key or navigation is
            // declared in this file, so the model enforces no relationship here.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // StudentBillId follows the same pattern as SchoolId: a required Guid with no
            // generation and no relationship declared in this method.
            var studentBillId = runtimeEntityType.AddProperty(
                "StudentBillId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetProperty("StudentBillId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PendingFeePayment).GetField("<StudentBillId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            studentBillId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt is inherited from BaseEntity and nullable. It stays null until application
            // code sets it, because nothing here generates it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A key can only become the primary key after it has been added to the entity type.
            // That is why AddKey comes before SetPrimaryKey.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // This makes Id the sole primary key. Identity tracking, and the Throw-after-save rule
            // on Id, both depend on it.
            runtimeEntityType.SetPrimaryKey(key);

            // The returned instance is the one CreateAnnotations expects. Passing a different
            // entity type would annotate the wrong mapping.
            return runtimeEntityType;
        }

        /// <summary>
        /// Supplies the relational mapping for the entity type. A non-null value is given only for
        /// the table name.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SqlQuery and ViewName below, means the
            // entity is mapped to a table. It is not mapped to a function, a raw SQL query or a
            // view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default PostgreSQL schema rather
            // than a named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the table PendingFeePayments. Renaming the table
            // requires changing this string to match.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PendingFeePayments");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // ViewSchema only matters when a view name is set. Since ViewName is null above, this
            // value has no effect on mapping.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
