/*
 * Builds the runtime metadata Entity Framework Core uses to map the PlatformAdmin entity onto a
 * PostgreSQL table. Create registers the entity type on the given RuntimeModel, adds its thirteen
 * properties, makes Id the primary key, adds a unique index on Email and returns the type.
 * CreateAnnotations takes a RuntimeEntityType such as the one Create returns and attaches the
 * relational mapping that names its table. The two methods share no state beyond the
 * RuntimeEntityType passed between them.
 */
using System;
using System.Dynamic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class PlatformAdminEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts match what the method adds below: thirteen AddProperty calls, no
            // foreign keys, the single AddIndex on Email and the single key on Id. Adding or
            // removing a property below means changing propertyCount as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.PlatformAdmin",
                typeof(PlatformAdmin),
                baseEntityType,
                propertyCount: 13,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id, CreatedAt and UpdatedAt are declared on BaseEntity. With
            // BindingFlags.DeclaredOnly, a lookup on PlatformAdmin would return null for them, so
            // they are reflected from BaseEntity. The field names are the ones C# gives
            // auto-property backing fields.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // ValueGenerationStrategy None, set on every property, keeps the column from being an
            // identity or serial column. A new Id therefore comes from EF Core's OnAdd generation
            // when Id still equals the empty-Guid sentinel. afterSaveBehavior Throw makes any
            // later change to a saved Id throw.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // No ValueGenerated option is set here, so nothing in this metadata fills CreatedAt. A
            // value left at default(DateTimeOffset) is written as is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Email is capped at 256 characters and is the only column of the unique index below,
            // so two admins with the same Email cannot both be stored.
            var email = runtimeEntityType.AddProperty("Email", typeof(string), propertyInfo: typeof(PlatformAdmin).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), maxLength: 256);
            email.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            runtimeEntityType.AddProperty("IsActive", typeof(bool), propertyInfo: typeof(PlatformAdmin).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), sentinel: false).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // IsOwner pairs ValueGenerated.OnAdd with sentinel false and a database default of
            // false. On insert, a value equal to the sentinel is left out and the column default
            // applies, so IsOwner = false is stored by the database default, while true is sent
            // explicitly.
            var isOwner = runtimeEntityType.AddProperty("IsOwner", typeof(bool), propertyInfo: typeof(PlatformAdmin).GetProperty("IsOwner", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<IsOwner>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), valueGenerated: ValueGenerated.OnAdd, sentinel: false);
            isOwner.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            isOwner.AddAnnotation("Relational:DefaultValue", false);

            runtimeEntityType.AddProperty("LastSeenNotificationsAt", typeof(DateTimeOffset?), propertyInfo: typeof(PlatformAdmin).GetProperty("LastSeenNotificationsAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<LastSeenNotificationsAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), nullable: true).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            runtimeEntityType.AddProperty("Name", typeof(string), propertyInfo: typeof(PlatformAdmin).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), maxLength: 200).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            runtimeEntityType.AddProperty("PasswordChangeRequired", typeof(bool), propertyInfo: typeof(PlatformAdmin).GetProperty("PasswordChangeRequired", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<PasswordChangeRequired>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), sentinel: false).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            runtimeEntityType.AddProperty("PasswordHash", typeof(string), propertyInfo: typeof(PlatformAdmin).GetProperty("PasswordHash", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<PasswordHash>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var permissions = runtimeEntityType.AddProperty("Permissions", typeof(string[]), propertyInfo: typeof(PlatformAdmin).GetProperty("Permissions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<Permissions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // SetElementType records string as the element type of the string[] property, so
            // Permissions is mapped as a collection of string values rather than as a navigation.
            permissions.SetElementType(typeof(string));
            permissions.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Role holds the PlatformAdminRole enum but is stored as text of at most 20
            // characters, because providerPropertyType is string.
            var role = runtimeEntityType.AddProperty("Role", typeof(PlatformAdminRole), propertyInfo: typeof(PlatformAdmin).GetProperty("Role", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<Role>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), maxLength: 20, providerPropertyType: typeof(string));
            // The sentinel is given in stored form, as the text "PlatformAdmin", and is converted
            // back to the matching enum value to serve as the property's sentinel.
            role.SetSentinelFromProviderValue("PlatformAdmin");
            role.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Worked case: the sentinel and database default are both true. A new admin with
            // TwoFactorRequired = true has the column left out, and the database writes true. One
            // with false differs from the sentinel, so false is written explicitly. A sentinel of
            // false here would make an explicit false indistinguishable from unset.
            var twoFactorRequired = runtimeEntityType.AddProperty("TwoFactorRequired", typeof(bool), propertyInfo: typeof(PlatformAdmin).GetProperty("TwoFactorRequired", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(PlatformAdmin).GetField("<TwoFactorRequired>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), valueGenerated: ValueGenerated.OnAdd, sentinel: true);
            twoFactorRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);
            twoFactorRequired.AddAnnotation("Relational:DefaultValue", true);

            runtimeEntityType.AddProperty("UpdatedAt", typeof(DateTimeOffset?), propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), nullable: true).AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key holds Id alone. SetPrimaryKey then makes it the entity's primary key, the
            // only key counted by keyCount above.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is the one unnamed index counted by unnamedIndexCount. unique: true is what
            // makes a duplicate Email fail on save.
            var index = runtimeEntityType.AddIndex(
                new[] { email },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// The null function name, SQL query and view entries leave the entity mapped to a plain
        /// table. The null schema leaves that table in the database's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name differs from the entity name, so SQL against this entity uses
            // PlatformUsers rather than PlatformAdmin.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PlatformUsers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
