/*
 * Describes the SchoolUser entity to Entity Framework Core as a prebuilt runtime model for a
 * PostgreSQL database used through Npgsql, so the model does not have to be rebuilt from
 * configuration at startup. Create registers the entity's seventeen properties, its primary key
 * and its two unique indexes on the shared RuntimeModel, and returns the RuntimeEntityType that
 * the other methods take. CreateForeignKey1 and CreateForeignKey2 look up properties by name, so
 * they need Create to have run first, and each needs its principal entity type to already have a
 * key on its Id. CreateAnnotations maps the entity to the SchoolUsers table.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// EF Core uses this attribute to mark internal API, which may change between EF releases
    /// without notice.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SchoolUserEntityType
    {
        /// <summary>
        /// Callers that pass no base type get an entity with no inheritance parent. Every property,
        /// key and index added below hangs off the returned runtimeEntityType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // These counts size the entity's internal collections up front and match what this
            // method and the two foreign key methods add. There are 17 AddProperty calls, one
            // navigation (Staff), two foreign keys, two indexes and one key. If you add or remove
            // a member, change the matching count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.SchoolUser",
                typeof(global::RalleTo.Domain.Entities.SchoolUser),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 17,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on BaseEntity, so both the property and its auto-property backing
            // field are looked up on that type. DeclaredOnly would not find them on SchoolUser.
            // With OnAdd, EF supplies a value on insert when Id still equals the sentinel. Throw
            // makes EF reject any change to Id after the row is saved. PreferField makes EF read
            // and write the backing field directly and skip the property accessors.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // A strategy of None means no PostgreSQL identity or serial column is used for this
            // property. The same annotation repeats on every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt has no value generation, so the value the application puts in the entity
            // is written as is. Nothing here fills it in.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0, 0, 0, 0, 0)),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Email is required, because it is not marked nullable, and is limited to 256
            // characters.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<Email>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 256,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            email.AddAnnotation("Relational:ColumnType", "citext");

            // providerPropertyType string stores the enum as its text, not its number, in a column
            // of at most 20 characters. Any new InvitationStatus member name must fit in that
            // length.
            var invitationStatus = runtimeEntityType.AddProperty(
                "InvitationStatus",
                typeof(global::RalleTo.Domain.Enums.InvitationStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("InvitationStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<InvitationStatus>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The sentinel is given as the stored text. The enum value that converts to "Pending"
            // is the one EF treats as unset for this property.
            invitationStatus.SetSentinelFromProviderValue("Pending");
            invitationStatus.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsActive is a required bool, and false is the value EF treats as unset.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            isActive.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // LastSeenActivityAt is optional. A null in the entity is stored as SQL NULL.
            var lastSeenActivityAt = runtimeEntityType.AddProperty(
                "LastSeenActivityAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("LastSeenActivityAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<LastSeenActivityAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: null,
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            lastSeenActivityAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Name is required and capped at 200 characters.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 200,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            name.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A string array is mapped here as a primitive collection in a single column, not as a
            // separate table.
            var onboardingToursSeen = runtimeEntityType.AddProperty(
                "OnboardingToursSeen",
                typeof(string[]),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("OnboardingToursSeen", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<OnboardingToursSeen>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // SetElementType records that each element is a string, so the provider can map the
            // element values. Npgsql stores such collections as PostgreSQL arrays.
            onboardingToursSeen.SetElementType(typeof(string));
            onboardingToursSeen.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            var passwordChangeRequired = runtimeEntityType.AddProperty(
                "PasswordChangeRequired",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("PasswordChangeRequired", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<PasswordChangeRequired>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            passwordChangeRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PasswordHash is required and has no maxLength, so its length is not limited by this
            // model.
            var passwordHash = runtimeEntityType.AddProperty(
                "PasswordHash",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("PasswordHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<PasswordHash>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            passwordHash.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Permissions is a required string array mapped the same way as OnboardingToursSeen.
            var permissions = runtimeEntityType.AddProperty(
                "Permissions",
                typeof(string[]),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("Permissions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<Permissions>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // As with OnboardingToursSeen, the element type is declared so the provider can map
            // each entry.
            permissions.SetElementType(typeof(string));
            permissions.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PermissionsUpdatedAt is an optional timestamp, stored as NULL when unset.
            var permissionsUpdatedAt = runtimeEntityType.AddProperty(
                "PermissionsUpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("PermissionsUpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<PermissionsUpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: null,
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            permissionsUpdatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PhoneNumber is the only optional string on this entity. It has no length limit.
            var phoneNumber = runtimeEntityType.AddProperty(
                "PhoneNumber",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("PhoneNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<PhoneNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: null,
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            phoneNumber.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Role is stored as text in the same way as InvitationStatus, with the same
            // 20-character limit on enum member names.
            var role = runtimeEntityType.AddProperty(
                "Role",
                typeof(global::RalleTo.Domain.Enums.SchoolUserRole),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("Role", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<Role>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 20,
                providerPropertyType: typeof(string),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The enum value that converts to "SchoolAdmin" is treated by EF as unset for Role.
            role.SetSentinelFromProviderValue("SchoolAdmin");
            role.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolId is required and has no value generation, so the caller must set it before
            // saving. CreateForeignKey1 turns it into the foreign key to the principal entity.
            var schoolId = runtimeEntityType.AddProperty(
                "SchoolId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("SchoolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<SchoolId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            schoolId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // StaffId is optional, and CreateForeignKey2 makes it a foreign key that can be
            // cleared. A SchoolUser with a null StaffId has no linked Staff.
            var staffId = runtimeEntityType.AddProperty(
                "StaffId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("StaffId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<StaffId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: null,
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            staffId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity, like Id and CreatedAt, and is nullable, so a row
            // that has never been updated can hold NULL.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: null,
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // SetPrimaryKey makes this key the one that FindKey and the foreign keys of other
            // entities can target.
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index on StaffId means one staff id can belong to at most one
            // SchoolUser.
            var index = runtimeEntityType.AddIndex(
                new[] { staffId },
                unique: true);
            // The filter limits the index to rows whose StaffId is not null. Two users with a null
            // StaffId are both accepted, while two users with the same non-null StaffId are
            // rejected.
            index.AddAnnotation("Relational:Filter", "\"StaffId\" IS NOT NULL");

            // Emails are unique per school, not across the table. The same address may appear once
            // in each school, and because of citext the check ignores case.
            var index0 = runtimeEntityType.AddIndex(
                new[] { schoolId, email },
                unique: true);

            // The caller keeps this instance and later passes it as declaringEntityType to the two
            // foreign key methods and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links SchoolId to the Id key of principalEntityType. FindProperty and FindKey work by
        /// name, so Create must already have added SchoolId here, and the principal must already
        /// have its key on Id. Restrict refuses to delete a principal row that still has
        /// SchoolUsers instead of deleting them with it. Because required is true, every SchoolUser
        /// must point at an existing principal. No navigation is added for this relation.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SchoolId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StaffId to the Id key of principalEntityType. The relation is optional, since
        /// required is left at its default and StaffId is nullable. SetNull clears StaffId on the
        /// dependent SchoolUser when its principal is deleted, so the user survives without the
        /// link.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StaffId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // Adds the Staff navigation on SchoolUser, the dependent side, as onDependent shows.
            // Its target type is Staff, so the principalEntityType passed in is expected to be the
            // Staff entity. Like the scalar properties, it is read and written through its backing
            // field. This is the one navigation counted in Create.
            var staff = declaringEntityType.AddNavigation("Staff",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.Staff),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetProperty("Staff", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.SchoolUser).GetField("<Staff>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The caller receives the foreign key. The navigation is already attached to
            // declaringEntityType through AddNavigation.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the entity. The null schema means the connection's
        /// default schema is used.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows live in the table "SchoolUsers". Because the view, function and SQL query
            // annotations are null, the entity is mapped only to that table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SchoolUsers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
