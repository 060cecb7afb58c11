/*
 * Builds the EF Core runtime metadata for the PracticeQuestion entity so the model does not have
 * to be discovered by reflection and conventions at startup. Create registers sixteen scalar
 * properties, each bound to a public property and its auto-property backing field; the Id,
 * CreatedAt and UpdatedAt ones are looked up on BaseEntity. It then adds a primary key on Id and
 * one composite index on Status, Subject and Level. CreateAnnotations then takes an entity type
 * such as the one Create returns and maps it to the PracticeQuestions table. The three enum
 * properties are stored as bounded strings, and Options is a list of strings kept in a single
 * property.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Static holder with no instance state. Its two methods add PracticeQuestion to a
    /// RuntimeModel: Create builds the entity type, and CreateAnnotations sets its relational
    /// mapping.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PracticeQuestionEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, then adds the properties, key and index in that
        /// order, because the key and index take the property objects returned earlier. When
        /// baseEntityType is null, no base type is linked in the model. The BaseEntity members are
        /// still mapped here as ordinary properties of this entity, through reflection on
        /// BaseEntity.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The declared counts agree with what follows. There are sixteen AddProperty calls,
            // one AddIndex with no name, and one AddKey. The zero navigation and complex-property
            // counts match the fact that no relationships or complex types are added.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.PracticeQuestion",
                typeof(global::RalleTo.Domain.Entities.PracticeQuestion),
                baseEntityType,
                propertyCount: 16,
                navigationCount: 0,
                complexPropertyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1);

            // DeclaredOnly makes reflection look for Id on BaseEntity itself, where the property
            // is declared, rather than on PracticeQuestion. Throw as the after-save behavior means
            // that changing Id on an entity that is already saved raises an error. With OnAdd, an
            // Id equal to the given sentinel is treated as unset when the entity is inserted, so a
            // value is generated for it.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // None tells the Npgsql provider not to use an identity or serial strategy for this
            // column. Every property in this method gets the same annotation, so none of them
            // relies on database-side sequences.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable and never generated, so CorrectAnswer may be left null. Whatever the entity
            // holds is written on both insert and update.
            var correctAnswer = runtimeEntityType.AddProperty(
                "CorrectAnswer",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("CorrectAnswer", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<CorrectAnswer>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true);
            correctAnswer.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Not nullable, and its sentinel is the default DateTimeOffset (year 1 at offset
            // zero). ValueGenerated is Never, so nothing is filled in for it: a CreatedAt left at
            // its default is saved as that default value.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), global::System.TimeSpan.Parse("00:00:00", global::System.Globalization.CultureInfo.InvariantCulture)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The nullable argument is omitted, so CreatedBy is required. It is capped at 256
            // characters, the same limit as PublishedBy. Only the after-save behavior is given;
            // the other behaviors keep their defaults.
            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<CreatedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 256);
            createdBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The sentinel false equals the CLR default for bool, so an entity created without
            // setting this flag is indistinguishable from one set to false.
            var isAiGenerated = runtimeEntityType.AddProperty(
                "IsAiGenerated",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("IsAiGenerated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<IsAiGenerated>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            isAiGenerated.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The providerPropertyType of string means the Level enum is stored as text, not as a
            // number. maxLength of 10 bounds that text, so the stored name of every enum member
            // must fit in ten characters.
            var level = runtimeEntityType.AddProperty(
                "Level",
                typeof(global::RalleTo.Domain.Enums.PracticeQuestionLevel),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Level", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Level>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 10,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string, not as an enum value. It is therefore
            // turned into a PracticeQuestionLevel through the property's string conversion when EF
            // needs it.
            level.SetSentinelFromProviderValue("Jhs1");
            level.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable free text with no length limit, saved on both insert and update like
            // CorrectAnswer.
            var markingGuide = runtimeEntityType.AddProperty(
                "MarkingGuide",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("MarkingGuide", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<MarkingGuide>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true);
            markingGuide.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Options is a nullable List<string>, so a question may have no list at all rather
            // than an empty one.
            var options = runtimeEntityType.AddProperty(
                "Options",
                typeof(global::System.Collections.Generic.List<string>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Options", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Options>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true);
            // Declaring string as the element type makes EF treat Options as a primitive
            // collection. The whole list is kept in one column of this table rather than in a
            // related table, and it is converted element by element as strings.
            options.SetElementType(typeof(string));
            options.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Nullable DateTimeOffset, so unlike CreatedAt this property has no non-null sentinel
            // to compare against; null is its unset state.
            var publishedAt = runtimeEntityType.AddProperty(
                "PublishedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("PublishedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<PublishedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true);
            publishedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Optional, unlike CreatedBy, but with the same 256-character cap.
            var publishedBy = runtimeEntityType.AddProperty(
                "PublishedBy",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("PublishedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<PublishedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true,
                maxLength: 256);
            publishedBy.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required and has no maxLength, so the column length is left unbounded by this model.
            var questionText = runtimeEntityType.AddProperty(
                "QuestionText",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("QuestionText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<QuestionText>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            questionText.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Stored as text of at most 20 characters, like Type, so the names of the enum members
            // must fit that bound.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::RalleTo.Domain.Enums.PracticeQuestionStatus),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel for Status is the provider value Draft, read back through the string
            // conversion. A Status equal to that member counts as the property's unset value.
            status.SetSentinelFromProviderValue("Draft");
            status.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required, with a 100-character limit. Subject is also the second column of the
            // composite index below.
            var subject = runtimeEntityType.AddProperty(
                "Subject",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Subject", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Subject>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 100);
            subject.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Required, with a 200-character limit. Topic is not part of the index, so filtering
            // on it alone gets no help from that index.
            var topic = runtimeEntityType.AddProperty(
                "Topic",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Topic", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Topic>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 200);
            topic.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Stored as text of at most 20 characters. Its sentinel comes from the provider value
            // MultipleChoice through the string conversion, in the same way as for Status and
            // Level.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::RalleTo.Domain.Enums.PracticeQuestionType),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.PracticeQuestion).GetField("<Type>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 20,
                providerPropertyType: typeof(string));
            type.SetSentinelFromProviderValue("MultipleChoice");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Declared on BaseEntity like Id and CreatedAt. It is nullable, so a row that was
            // never updated can keep it null.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.DateTimeOffset?),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The key uses the single Id property that was added earlier. Because Id throws when
            // changed after save, the key stays stable once a row exists.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key the primary key is what the after-save Throw on Id protects. The
            // index added next is separate from it and is not unique.
            runtimeEntityType.SetPrimaryKey(key);

            // An unnamed, non-unique composite index with its columns in the order Status,
            // Subject, Level. Lookups that filter on Status, or on Status and Subject, match its
            // leading columns. A filter on Subject or Level alone does not start at the first
            // column.
            var index = runtimeEntityType.AddIndex(
                new[] { status, subject, level });

            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational mapping on an entity type that has already been built; it adds no
        /// properties. Giving the null entries explicitly records that this type maps to a plain
        /// table and not to a function, a raw SQL query or a view.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null means the entity is not read from a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the model's default schema instead of fixing one
            // here.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // Null means no raw SQL query is defined for this entity.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the plural PracticeQuestions, which differs from the entity type
            // name. SQL written by hand against this data must use this name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PracticeQuestions");
            // With no view name, queries go to the table named above.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // Null, since no view is mapped for this entity.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
