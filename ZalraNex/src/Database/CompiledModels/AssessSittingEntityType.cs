/*
 * Builds the Entity Framework Core runtime metadata for the AssessSitting entity: 53 scalar
 * properties, a primary key, five indexes, two required foreign keys with their navigations, and
 * the relational table mapping. Create registers the entity type on a RuntimeModel and returns it.
 * CreateForeignKey1 and CreateForeignKey2 then find OrganizationId, PaperId and each principal's
 * Id key by name, so they can only run after Create has run for this type and for the principal
 * types. CreateAnnotations maps the type to the AssessSittings table. Every property is bound to
 * its auto-property backing field with PreferField access and carries Npgsql's None
 * value-generation strategy, and every enum property is stored as a length-limited string.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using AppDomain = RalleTo.Domain;

#pragma warning disable 219, 612, 618
#nullable disable annotations

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// The attribute marks this class as EF Core infrastructure rather than application API, and EF
    /// Core's analyzer warns when such types are referenced from ordinary application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssessSittingEntityType
    {
        /// <summary>
        /// Adds AssessSitting to model and returns the new entity type, which the foreign-key
        /// methods below need as declaringEntityType. baseEntityType is passed straight to
        /// AddEntityType, and the default null makes AssessSitting a root type. Properties are
        /// added first because AddKey and AddIndex at the end take the property objects returned
        /// here, so a key or index cannot name a property before its AddProperty call.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The entity type is registered under the full CLR name string and the CLR type
            // itself. The counts line up with this file's code: 53 AddProperty calls, 2 foreign
            // keys from CreateForeignKey1 and CreateForeignKey2, 5 AddIndex calls and 1 key.
            // Adding or removing any of these means updating the matching count.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessSitting",
                typeof(AppDomain.Entities.AssessSitting),
                baseEntityType,
                propertyCount: 53,
                navigationCount: 5,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is looked up on BaseEntity, not AssessSitting, because BindingFlags.DeclaredOnly
            // finds only members declared on the type being searched. ValueGenerated.OnAdd tells
            // EF Core to supply a value when Id still equals the sentinel at insert.
            // PropertySaveBehavior.Throw makes SaveChanges fail if Id is changed after the row has
            // been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                typeof(AppDomain.Entities.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The None strategy stops Npgsql from treating this column as an identity or serial
            // column. The same annotation appears on every property below, so none of them gets a
            // database-side generation strategy from Npgsql.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The enum is stored with a string provider type and a 20-character limit. The longest
            // stored name of any AssessAccessMode member must fit in that limit. No value
            // generation is configured, so EF Core writes whatever value the entity holds.
            var accessMode = runtimeEntityType.AddProperty(
                "AccessMode",
                typeof(AppDomain.Enums.AssessAccessMode),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("AccessMode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<AccessMode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given in stored form and converted back through the property's
            // string conversion, so EF Core's unset value is the enum member stored as
            // "SeatCodes". Renaming that enum member without changing this string would leave the
            // sentinel unconvertible.
            accessMode.SetSentinelFromProviderValue("SeatCodes");
            // As on Id, this keeps Npgsql from applying any generation strategy to the AccessMode
            // column.
            accessMode.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Because bool is a non-nullable value type and nullable is left at its default, the
            // column is required. The false sentinel equals the type's default value, so a freshly
            // constructed entity holds the unset value.
            var allowContact = runtimeEntityType.AddProperty(
                "AllowContact",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("AllowContact", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<AllowContact>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            // Annotated like every other property, so Npgsql generates nothing for AllowContact
            // and the value always comes from the entity.
            allowContact.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PreferField means EF Core reads and writes the backing field directly when it loads
            // or saves the entity, so any logic placed in the AllowResultPrint setter is skipped.
            var allowResultPrint = runtimeEntityType.AddProperty(
                "AllowResultPrint",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("AllowResultPrint", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<AllowResultPrint>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            allowResultPrint.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The field lookup uses the auto-property's backing-field name. If AllowResume is
            // renamed or given a hand-written body, that field no longer exists by this name and
            // GetField returns null, which the ! operator only hides from the compiler's null
            // checks.
            var allowResume = runtimeEntityType.AddProperty(
                "AllowResume",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("AllowResume", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<AllowResume>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            allowResume.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AutoSave follows the same pattern as the other flags: a required bool column,
            // PreferField access and a false sentinel.
            var autoSave = runtimeEntityType.AddProperty(
                "AutoSave",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("AutoSave", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<AutoSave>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            autoSave.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // BlockCopyPaste is a required flag. The metadata gives it no database default, so
            // inserts write the entity's current value, false unless the code set it.
            var blockCopyPaste = runtimeEntityType.AddProperty(
                "BlockCopyPaste",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("BlockCopyPaste", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<BlockCopyPaste>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            blockCopyPaste.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CertificateEnabled is a required flag configured the same way as the other bool
            // properties in this method.
            var certificateEnabled = runtimeEntityType.AddProperty(
                "CertificateEnabled",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CertificateEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CertificateEnabled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            certificateEnabled.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // A nullable DateTimeOffset has no sentinel argument, because null already marks the
            // value as absent. The column accepts NULL.
            var closesAt = runtimeEntityType.AddProperty(
                "ClosesAt",
                typeof(DateTimeOffset?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ClosesAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ClosesAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            // As for every property, the None strategy means Npgsql leaves the ClosesAt value
            // untouched.
            closesAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CodeGuessLimit is a required int whose sentinel is 0. The metadata sets no range, so
            // negative or very large values pass through unchanged as far as this model is
            // concerned.
            var codeGuessLimit = runtimeEntityType.AddProperty(
                "CodeGuessLimit",
                typeof(int),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CodeGuessLimit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CodeGuessLimit>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);
            codeGuessLimit.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CodeLength is required with a 0 sentinel. Unlike the nullable ints further down,
            // this column cannot record "not set" as NULL; an unset value is stored as 0.
            var codeLength = runtimeEntityType.AddProperty(
                "CodeLength",
                typeof(int),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CodeLength", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CodeLength>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);
            codeLength.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The CodeStyle enum is stored as a string of at most 10 characters, which is tighter
            // than the 20 allowed for AccessMode. Any AssessCodeStyle member whose stored name is
            // longer than 10 characters would not fit.
            var codeStyle = runtimeEntityType.AddProperty(
                "CodeStyle",
                typeof(AppDomain.Enums.AssessCodeStyle),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CodeStyle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CodeStyle>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 10,
                providerPropertyType: typeof(string));
            // The sentinel is the member stored as "Digits". At 6 characters it fits within the
            // 10-character limit above.
            codeStyle.SetSentinelFromProviderValue("Digits");
            codeStyle.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CollectEmail is a required flag. It is independent of EmailRequired below; the model
            // keeps no rule linking the two.
            var collectEmail = runtimeEntityType.AddProperty(
                "CollectEmail",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CollectEmail", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CollectEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            collectEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CollectName is a required flag. It is likewise independent of NameRequired; no
            // constraint here ties them together.
            var collectName = runtimeEntityType.AddProperty(
                "CollectName",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CollectName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CollectName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            collectName.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CompletionMessage is an optional string. nullable: true allows NULL in the column,
            // the null sentinel marks it unset, and maxLength 1000 is the length limit carried in
            // the property metadata.
            var completionMessage = runtimeEntityType.AddProperty(
                "CompletionMessage",
                typeof(string),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CompletionMessage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CompletionMessage>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 1000,
                nullable: true,
                sentinel: null);
            completionMessage.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is declared on BaseEntity, so the lookup targets that type for the same
            // DeclaredOnly reason as Id. It is non-nullable and has no value generation here, so
            // EF Core does not fill it on insert. The sentinel passed is default(DateTimeOffset):
            // year 1 with a zero offset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                typeof(AppDomain.Entities.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0L)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedByUserId is an optional Guid. Neither foreign key in this class uses it, so
            // the model places no referential constraint on its value.
            var createdByUserId = runtimeEntityType.AddProperty(
                "CreatedByUserId",
                typeof(Guid?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("CreatedByUserId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<CreatedByUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            createdByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DeletedAt is an optional timestamp and is indexed below. A null value and a set
            // value are the only states the model distinguishes.
            var deletedAt = runtimeEntityType.AddProperty(
                "DeletedAt",
                typeof(DateTimeOffset?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("DeletedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<DeletedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            deletedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DrawPerCategory is a required flag with a false sentinel.
            var drawPerCategory = runtimeEntityType.AddProperty(
                "DrawPerCategory",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("DrawPerCategory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<DrawPerCategory>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            drawPerCategory.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // DurationMinutes is a nullable int, so NULL and 0 are stored as different values.
            // Code that reads it must handle both.
            var durationMinutes = runtimeEntityType.AddProperty(
                "DurationMinutes",
                typeof(int?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("DurationMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<DurationMinutes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            durationMinutes.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // EmailRequired is a required flag configured like the other bool properties.
            var emailRequired = runtimeEntityType.AddProperty(
                "EmailRequired",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("EmailRequired", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<EmailRequired>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            emailRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MaxResponses is a nullable int with no sentinel. NULL is the only way the column
            // marks the value as absent.
            var maxResponses = runtimeEntityType.AddProperty(
                "MaxResponses",
                typeof(int?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("MaxResponses", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<MaxResponses>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            maxResponses.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MaxTabSwitches is a nullable int. As with MaxResponses, 0 and NULL are separate
            // stored values.
            var maxTabSwitches = runtimeEntityType.AddProperty(
                "MaxTabSwitches",
                typeof(int?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("MaxTabSwitches", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<MaxTabSwitches>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            maxTabSwitches.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // NameRequired is a required flag with a false sentinel.
            var nameRequired = runtimeEntityType.AddProperty(
                "NameRequired",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("NameRequired", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<NameRequired>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            nameRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The NavigationMode enum is stored as a string of at most 20 characters. No value
            // generation is set, so the entity's value is always written.
            var navigationMode = runtimeEntityType.AddProperty(
                "NavigationMode",
                typeof(AppDomain.Enums.AssessNavigationMode),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("NavigationMode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<NavigationMode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is the member stored as "OnePage", converted through the same string
            // conversion described for AccessMode.
            navigationMode.SetSentinelFromProviderValue("OnePage");
            navigationMode.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OpensAt is an optional timestamp. The model sets no ordering rule relative to
            // ClosesAt, so any combination of the two can be stored.
            var opensAt = runtimeEntityType.AddProperty(
                "OpensAt",
                typeof(DateTimeOffset?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("OpensAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<OpensAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            opensAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OrganisationPaysFee is a required flag. Its spelling differs from OrganizationId,
            // and the lookups must use each name exactly as the entity declares it.
            var organisationPaysFee = runtimeEntityType.AddProperty(
                "OrganisationPaysFee",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("OrganisationPaysFee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<OrganisationPaysFee>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            organisationPaysFee.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // OrganizationId is a required Guid. It serves as the foreign key in
            // CreateForeignKey1, is indexed on its own, and is the leading column of the unique
            // slug index below.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(Guid),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("OrganizationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<OrganizationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            organizationId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaperId is a required Guid used as the foreign key in CreateForeignKey2 and indexed
            // below.
            var paperId = runtimeEntityType.AddProperty(
                "PaperId",
                typeof(Guid),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("PaperId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<PaperId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            paperId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PassMarkPercent is a nullable int. Despite the name, the model sets no range, so
            // values outside 0–100 are not rejected here.
            var passMarkPercent = runtimeEntityType.AddProperty(
                "PassMarkPercent",
                typeof(int?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("PassMarkPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<PassMarkPercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            passMarkPercent.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // PaymentMode is the only enum with ValueGenerated.OnAdd. Together with the database
            // default and sentinel set below, EF Core leaves the column out of the INSERT when the
            // value still equals the sentinel, and the database fills it. The stored string may be
            // up to 12 characters.
            var paymentMode = runtimeEntityType.AddProperty(
                "PaymentMode",
                typeof(AppDomain.Enums.AssessPaymentMode),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("PaymentMode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<PaymentMode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                maxLength: 12,
                providerPropertyType: typeof(string));
            paymentMode.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);
            // Relational:DefaultValue becomes the column's database default. Because it is the
            // same member the sentinel names, leaving PaymentMode unset and setting it explicitly
            // to None both end up storing None.
            paymentMode.AddAnnotation("Relational:DefaultValue", AppDomain.Enums.AssessPaymentMode.None);
            // The sentinel is set from the provider string "None". With OnAdd, this is the value
            // EF Core compares against to decide whether to send PaymentMode or leave it to the
            // database default.
            paymentMode.SetSentinelFromProviderValue("None");

            // PriceMinor is a nullable 64-bit integer. NULL and 0 stay distinct, so code must not
            // treat a missing value as zero unless it chooses to.
            var priceMinor = runtimeEntityType.AddProperty(
                "PriceMinor",
                typeof(long?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("PriceMinor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<PriceMinor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            priceMinor.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // QuestionsPerCandidate is a nullable int. The model does not check it against the
            // number of questions available.
            var questionsPerCandidate = runtimeEntityType.AddProperty(
                "QuestionsPerCandidate",
                typeof(int?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("QuestionsPerCandidate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<QuestionsPerCandidate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            questionsPerCandidate.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RequireFullscreen is a required flag configured like the other bool properties.
            var requireFullscreen = runtimeEntityType.AddProperty(
                "RequireFullscreen",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("RequireFullscreen", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<RequireFullscreen>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            requireFullscreen.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RequireSafeExamBrowser is a required flag with a false sentinel.
            var requireSafeExamBrowser = runtimeEntityType.AddProperty(
                "RequireSafeExamBrowser",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("RequireSafeExamBrowser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<RequireSafeExamBrowser>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            requireSafeExamBrowser.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // RequireSingleTab is a required flag. It has no constraint linking it to
            // MaxTabSwitches.
            var requireSingleTab = runtimeEntityType.AddProperty(
                "RequireSingleTab",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("RequireSingleTab", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<RequireSingleTab>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            requireSingleTab.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ResultsReleaseAt is an optional timestamp. The model sets no ordering against
            // OpensAt or ClosesAt.
            var resultsReleaseAt = runtimeEntityType.AddProperty(
                "ResultsReleaseAt",
                typeof(DateTimeOffset?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ResultsReleaseAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ResultsReleaseAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            resultsReleaseAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The ResultsVisibility enum is stored as a string of at most 20 characters.
            var resultsVisibility = runtimeEntityType.AddProperty(
                "ResultsVisibility",
                typeof(AppDomain.Enums.AssessResultsVisibility),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ResultsVisibility", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ResultsVisibility>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is the member stored as "Nothing". This string must match an existing
            // member for the conversion back to the enum to succeed.
            resultsVisibility.SetSentinelFromProviderValue("Nothing");
            resultsVisibility.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SchoolClassId is an optional Guid. Like CreatedByUserId, it takes part in no foreign
            // key in this class.
            var schoolClassId = runtimeEntityType.AddProperty(
                "SchoolClassId",
                typeof(Guid?),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("SchoolClassId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<SchoolClassId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            schoolClassId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SendConfirmationEmail is a required flag with a false sentinel.
            var sendConfirmationEmail = runtimeEntityType.AddProperty(
                "SendConfirmationEmail",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("SendConfirmationEmail", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<SendConfirmationEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            sendConfirmationEmail.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SharedCode is an optional string of at most 12 characters. It has no index here, so
            // the model does not enforce uniqueness on it.
            var sharedCode = runtimeEntityType.AddProperty(
                "SharedCode",
                typeof(string),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("SharedCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<SharedCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 12,
                nullable: true,
                sentinel: null);
            sharedCode.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShortId is a required string, because nullable is left at its default, and may be up
            // to 16 characters. It is covered by the filtered unique index below.
            var shortId = runtimeEntityType.AddProperty(
                "ShortId",
                typeof(string),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShortId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShortId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 16,
                sentinel: null);
            shortId.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShowMarks is a required flag with a false sentinel.
            var showMarks = runtimeEntityType.AddProperty(
                "ShowMarks",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShowMarks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShowMarks>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            showMarks.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShowProgressBar is a required flag configured like the others.
            var showProgressBar = runtimeEntityType.AddProperty(
                "ShowProgressBar",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShowProgressBar", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShowProgressBar>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            showProgressBar.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShowQuestionNumbers is a required flag with a false sentinel.
            var showQuestionNumbers = runtimeEntityType.AddProperty(
                "ShowQuestionNumbers",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShowQuestionNumbers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShowQuestionNumbers>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            showQuestionNumbers.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShowTimer is a required flag. It does not depend on DurationMinutes in this model.
            var showTimer = runtimeEntityType.AddProperty(
                "ShowTimer",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShowTimer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShowTimer>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            showTimer.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShuffleOptions is a required flag with a false sentinel.
            var shuffleOptions = runtimeEntityType.AddProperty(
                "ShuffleOptions",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShuffleOptions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShuffleOptions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            shuffleOptions.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // ShuffleQuestions is a required flag, independent of ShuffleOptions and
            // DrawPerCategory.
            var shuffleQuestions = runtimeEntityType.AddProperty(
                "ShuffleQuestions",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("ShuffleQuestions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<ShuffleQuestions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            shuffleQuestions.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Slug is a required string of at most 63 characters. Its uniqueness is enforced per
            // organization by the composite index below.
            var slug = runtimeEntityType.AddProperty(
                "Slug",
                typeof(string),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("Slug", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<Slug>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 63,
                sentinel: null);
            slug.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The Status enum is stored as a string of at most 20 characters. Unlike PaymentMode,
            // it has no database default or value generation.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(AppDomain.Enums.AssessSittingStatus),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is the member stored as "Draft", converted back through the property's
            // string conversion.
            status.SetSentinelFromProviderValue("Draft");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Title is a required string of at most 200 characters.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("Title", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                maxLength: 200,
                sentinel: null);
            title.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity, so it is looked up on that type. It is nullable and
            // has no value generation, so EF Core sets nothing here on update.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                typeof(AppDomain.Entities.BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UseShortLink is the last property added, which brings the total to the 53 declared
            // in AddEntityType.
            var useShortLink = runtimeEntityType.AddProperty(
                "UseShortLink",
                typeof(bool),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("UseShortLink", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<UseShortLink>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            useShortLink.AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key is built from the Id property object returned above, not looked up by name.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Setting it as the primary key is what lets CreateForeignKey1 and CreateForeignKey2
            // find principal keys the same way: they call FindKey on the principal's Id.
            runtimeEntityType.SetPrimaryKey(key);

            // A plain non-unique index on DeletedAt.
            var index = runtimeEntityType.AddIndex(
                new[] { deletedAt });

            // A non-unique index on OrganizationId, separate from the composite unique index that
            // also begins with this column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { organizationId });

            // A non-unique index on PaperId, the column used by the Restrict foreign key.
            var index1 = runtimeEntityType.AddIndex(
                new[] { paperId });

            // A unique index on ShortId, limited by the filter below, so the uniqueness check only
            // covers the rows that filter admits.
            var index2 = runtimeEntityType.AddIndex(
                new[] { shortId },
                unique: true);
            // The filter makes this a partial index. Rows whose ShortId is the empty string are
            // not indexed, so any number of them can coexist, while every other ShortId must be
            // unique. The column name is double-quoted, so PostgreSQL matches it case-sensitively,
            // and it must be exactly ShortId.
            index2.AddAnnotation("Relational:Filter", "\"ShortId\" <> ''");

            // A unique index on OrganizationId and Slug together, so uniqueness is per
            // organization. For example, organizations A and B can each hold a sitting with slug
            // "intro", but a second "intro" under A is rejected.
            var index3 = runtimeEntityType.AddIndex(
                new[] { organizationId, slug },
                unique: true);
            // As with ShortId, rows whose Slug is the empty string are left out of the index, so
            // one organization may hold many of them. The quoted "Slug" must match the column name
            // exactly.
            index3.AddAnnotation("Relational:Filter", "\"Slug\" <> ''");

            // The returned type is what callers pass as declaringEntityType to the two foreign-key
            // methods and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links OrganizationId to the principal's Id key. required: true forbids a sitting without
        /// an organization, unique: false allows many sittings per organization, and Cascade
        /// removes an organization's sittings when the organization is deleted. Both FindProperty
        /// and FindKey assume that this type's Create and the principal's key setup have already
        /// run.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: true,
                requiredDependent: false);

            // The Organization navigation is added on the dependent side (onDependent: true), so
            // AssessSitting exposes its organization. This method adds no navigation from the
            // organization back to its sittings.
            var organization = declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(AppDomain.Entities.AssessOrganization),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("Organization", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<Organization>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField);

            // The foreign key is returned so the caller can wire up any further metadata that
            // depends on it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PaperId to the principal's Id key. Restrict means deleting a paper that still has
        /// sittings fails instead of removing them, unlike the Cascade on the organization key. The
        /// key is required and not unique, so many sittings can share one paper.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PaperId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                unique: false,
                required: true,
                requiredDependent: false);

            // The Paper navigation is added on AssessSitting and uses the Paper auto-property's
            // backing field with PreferField access, the same pattern as the scalar properties.
            var paper = declaringEntityType.AddNavigation("Paper",
                runtimeForeignKey,
                onDependent: true,
                typeof(AppDomain.Entities.AssessPaper),
                typeof(AppDomain.Entities.AssessSitting).GetProperty("Paper", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(AppDomain.Entities.AssessSitting).GetField("<Paper>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField);

            // As in CreateForeignKey1, the key is returned for the caller to use.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping to an entity type that Create has already built: a table
        /// with no function, SQL query or view mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the entity is read from its table, not from a raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // AssessSittings is the table name that all of the column and index metadata above
            // applies to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessSittings");
            // A null view name means the entity is not mapped to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view, the view schema is left null as well.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
