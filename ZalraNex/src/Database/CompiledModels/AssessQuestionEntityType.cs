/*
 * Builds the EF Core runtime metadata for the AssessQuestion entity, which lets the context use
 * this prebuilt description of the table mapping instead of building the model at startup. Create
 * registers 31 scalar properties, the Id primary key and a composite index on PaperId and
 * SortOrder. CreateForeignKey1 then ties PaperId to the principal's Id key and adds a navigation
 * on each side. CreateAnnotations sets the relational table mapping and finishes with the
 * Customize hook. CreateForeignKey1 finds properties and keys by name, so Create must already have
 * run for both this type and the principal type before it is called.
 */
namespace ZalraNex.Database.CompiledModels
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
    using RalleTo.Domain.Entities;
    using RalleTo.Domain.Enums;

    [EntityFrameworkInternal]
    public partial class AssessQuestionEntityType
    {
        /// <summary>
        /// Returns the new entity type after adding it to the model. With the default null for
        /// baseEntityType the type has no base in the model, so Id, CreatedAt and UpdatedAt from
        /// the CLR base class BaseEntity are mapped as ordinary properties of this type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts size the entity's collections and match what follows: 31 properties,
            // one navigation (Paper, added in CreateForeignKey1), one foreign key, one unnamed
            // index and one key, with no derived types. Adding or removing a property below means
            // updating propertyCount with it.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessQuestion",
                typeof(AssessQuestion),
                baseEntityType,
                propertyCount: 31,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1,
                derivedTypesCount: 0);

            // DeclaredOnly limits both reflection lookups to members declared on BaseEntity
            // itself, so moving Id to another class would make them return null. With OnAdd and a
            // Guid.Empty sentinel, an entity added with an empty Id gets a generated value, while
            // any other Guid is kept as given. Throw makes any change to Id after the entity has
            // been saved fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // None tells Npgsql not to treat this column as an identity or serial column; the same
            // annotation is repeated on every property below.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Npgsql maps .NET arrays to PostgreSQL array columns, so AcceptedAnswers is stored as
            // one text[] column rather than as child rows. nullable false means the entity must
            // hold an array, which may be empty, but never null.
            var acceptedAnswers = runtimeEntityType.AddProperty(
                "AcceptedAnswers",
                typeof(string[]),
                propertyInfo: typeof(AssessQuestion).GetProperty("AcceptedAnswers", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<AcceptedAnswers>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false);
            // Marking the element type as string makes this a primitive collection, so EF can
            // translate LINQ over its elements, such as Contains, into array operations in SQL.
            acceptedAnswers.SetElementType(typeof(string));
            acceptedAnswers.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The sentinel is the value EF reads as "not set" when deciding whether to send a
            // property on insert or let a store default apply. Here false plays that role for
            // AsDropdown.
            var asDropdown = runtimeEntityType.AddProperty(
                "AsDropdown",
                typeof(bool),
                propertyInfo: typeof(AssessQuestion).GetProperty("AsDropdown", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<AsDropdown>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            asDropdown.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // maxLength is metadata for the column type and parameter sizing. EF does not check
            // the length itself when saving, so a Category longer than 60 characters is only
            // stopped if the column definition enforces it.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Category>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 60);
            category.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var correctFeedback = runtimeEntityType.AddProperty(
                "CorrectFeedback",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("CorrectFeedback", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<CorrectFeedback>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            correctFeedback.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Same array mapping as AcceptedAnswers, but with int elements, giving an integer[]
            // column that must not be null.
            var correctIndexes = runtimeEntityType.AddProperty(
                "CorrectIndexes",
                typeof(int[]),
                propertyInfo: typeof(AssessQuestion).GetProperty("CorrectIndexes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<CorrectIndexes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false);
            correctIndexes.SetElementType(typeof(int));
            correctIndexes.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A nullable int, separate from the CorrectIndexes array above. Nothing in this model
            // links the two values or checks one against the other.
            var correctOptionIndex = runtimeEntityType.AddProperty(
                "CorrectOptionIndex",
                typeof(int?),
                propertyInfo: typeof(AssessQuestion).GetProperty("CorrectOptionIndex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<CorrectOptionIndex>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            correctOptionIndex.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // With no nullable argument, a DateTimeOffset property is required. The sentinel is
            // default(DateTimeOffset), year 1 at offset zero. There is no value generation, so the
            // value on the entity at insert is what gets written, including that minimum value if
            // nothing set it.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTimeOffset),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // A nullable string with no maxLength maps to unbounded text. Unlike the array
            // properties it has no element type, so EF treats whatever list it holds as plain text
            // and cannot query individual entries.
            var endsFormOnOptionIndexes = runtimeEntityType.AddProperty(
                "EndsFormOnOptionIndexes",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("EndsFormOnOptionIndexes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<EndsFormOnOptionIndexes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            endsFormOnOptionIndexes.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var explanation = runtimeEntityType.AddProperty(
                "Explanation",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("Explanation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Explanation>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 2000);
            explanation.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // GroupId is a nullable Guid, but the only foreign key in this model is on PaperId.
            // The database therefore checks GroupId against no table, and rows sharing a group are
            // related only by equal values.
            var groupId = runtimeEntityType.AddProperty(
                "GroupId",
                typeof(Guid?),
                propertyInfo: typeof(AssessQuestion).GetProperty("GroupId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<GroupId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            groupId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // GroupInstructions allows 2000 characters and GroupTitle, below, allows 120; both may
            // be null.
            var groupInstructions = runtimeEntityType.AddProperty(
                "GroupInstructions",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("GroupInstructions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<GroupInstructions>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 2000);
            groupInstructions.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var groupTitle = runtimeEntityType.AddProperty(
                "GroupTitle",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("GroupTitle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<GroupTitle>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 120);
            groupTitle.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var imageUrl = runtimeEntityType.AddProperty(
                "ImageUrl",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("ImageUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<ImageUrl>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            imageUrl.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var incorrectFeedback = runtimeEntityType.AddProperty(
                "IncorrectFeedback",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("IncorrectFeedback", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<IncorrectFeedback>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 500);
            incorrectFeedback.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var isRequired = runtimeEntityType.AddProperty(
                "IsRequired",
                typeof(bool),
                propertyInfo: typeof(AssessQuestion).GetProperty("IsRequired", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<IsRequired>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);
            isRequired.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Precision 7 with scale 2 describes numeric(7,2): seven digits in total, two after
            // the point. The largest value is therefore 99999.99, and PostgreSQL rounds 1.005 to
            // 1.01. The sentinel 0m marks zero as the unset value.
            var marks = runtimeEntityType.AddProperty(
                "Marks",
                typeof(decimal),
                propertyInfo: typeof(AssessQuestion).GetProperty("Marks", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Marks>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                precision: 7,
                scale: 2,
                sentinel: 0m);
            marks.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var matchTargets = runtimeEntityType.AddProperty(
                "MatchTargets",
                typeof(string[]),
                propertyInfo: typeof(AssessQuestion).GetProperty("MatchTargets", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<MatchTargets>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false);
            matchTargets.SetElementType(typeof(string));
            matchTargets.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Precision 18 with scale 6 describes numeric(18,6): up to 12 digits before the point
            // and 6 after, for example 123456789012.123456. NumberTolerance below has the same
            // shape.
            var numberAnswer = runtimeEntityType.AddProperty(
                "NumberAnswer",
                typeof(decimal?),
                propertyInfo: typeof(AssessQuestion).GetProperty("NumberAnswer", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<NumberAnswer>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                precision: 18,
                scale: 6);
            numberAnswer.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var numberTolerance = runtimeEntityType.AddProperty(
                "NumberTolerance",
                typeof(decimal?),
                propertyInfo: typeof(AssessQuestion).GetProperty("NumberTolerance", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<NumberTolerance>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                precision: 18,
                scale: 6);
            numberTolerance.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var options = runtimeEntityType.AddProperty(
                "Options",
                typeof(string[]),
                propertyInfo: typeof(AssessQuestion).GetProperty("Options", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Options>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false);
            options.SetElementType(typeof(string));
            options.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // PaperId is the non-null dependent column of the required relationship added in
            // CreateForeignKey1. It has no value generation, so its value must name an existing
            // paper. For tracked entities, EF also fills it in from the Paper navigation.
            var paperId = runtimeEntityType.AddProperty(
                "PaperId",
                typeof(Guid),
                propertyInfo: typeof(AssessQuestion).GetProperty("PaperId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<PaperId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            paperId.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Same numeric(7,2) shape as Marks, so the same 99999.99 upper bound and rounding to
            // two decimals apply, with 0m as the unset value.
            var penaltyMarks = runtimeEntityType.AddProperty(
                "PenaltyMarks",
                typeof(decimal),
                propertyInfo: typeof(AssessQuestion).GetProperty("PenaltyMarks", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<PenaltyMarks>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                precision: 7,
                scale: 2,
                sentinel: 0m);
            penaltyMarks.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var sectionTitle = runtimeEntityType.AddProperty(
                "SectionTitle",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("SectionTitle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<SectionTitle>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 120);
            sectionTitle.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // ShowIfOptionIndex, ShowIfOptionIndexes and ShowIfPosition are three independent
            // nullable columns. None of them has a constraint tying it to another property.
            var showIfOptionIndex = runtimeEntityType.AddProperty(
                "ShowIfOptionIndex",
                typeof(int?),
                propertyInfo: typeof(AssessQuestion).GetProperty("ShowIfOptionIndex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<ShowIfOptionIndex>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            showIfOptionIndex.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Stored as unbounded nullable text, like EndsFormOnOptionIndexes, and not as an
            // integer array.
            var showIfOptionIndexes = runtimeEntityType.AddProperty(
                "ShowIfOptionIndexes",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("ShowIfOptionIndexes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<ShowIfOptionIndexes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            showIfOptionIndexes.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            var showIfPosition = runtimeEntityType.AddProperty(
                "ShowIfPosition",
                typeof(int?),
                propertyInfo: typeof(AssessQuestion).GetProperty("ShowIfPosition", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<ShowIfPosition>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            showIfPosition.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // SortOrder is a required int with 0 as its sentinel. It is the second column of the
            // index created below.
            var sortOrder = runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(AssessQuestion).GetProperty("SortOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<SortOrder>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: 0);
            sortOrder.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // Text is the only string here with nullable false, so it is written to a NOT NULL
            // column. Saving a question whose Text is null fails at the database, and the column
            // allows up to 4000 characters.
            var text = runtimeEntityType.AddProperty(
                "Text",
                typeof(string),
                propertyInfo: typeof(AssessQuestion).GetProperty("Text", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Text>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                maxLength: 4000);
            text.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The provider type is string, so the enum is converted and stored as text of at most
            // 20 characters rather than as a number. An enum name longer than 20 characters would
            // not fit the column.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(AssessQuestionType),
                propertyInfo: typeof(AssessQuestion).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssessQuestion).GetField("<Type>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: false,
                maxLength: 20,
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and converted back through the enum's
            // converter. The member stored as "MultipleChoice" is therefore the value EF reads as
            // unset.
            type.SetSentinelFromProviderValue("MultipleChoice");
            type.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity and has no value generation, so it stays null until
            // something assigns it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTimeOffset?),
                propertyInfo: typeof(BaseEntity).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<UpdatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.None);

            // The key is built from Id alone. It must exist before SetPrimaryKey, and lookups with
            // FindKey on Id resolve to this same object.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary is what lets EF identify tracked instances of the entity and
            // build update and delete statements by Id.
            runtimeEntityType.SetPrimaryKey(key);

            // The index is not unique, so two questions of one paper may share a SortOrder.
            // Because PaperId is the leading column, the index serves lookups by paper alone as
            // well as lookups by paper plus SortOrder.
            var index = runtimeEntityType.AddIndex(
                new[] { paperId, sortOrder });

            // Returned without annotations; CreateAnnotations adds the table mapping in a separate
            // call.
            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType is this question type and principalEntityType is the paper type, as
        /// the navigation types below show. FindProperty and FindKey return null if either Create
        /// call has not run yet, so call order matters.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The foreign key is required, so a question cannot exist without a paper. Cascade
            // means deleting a paper also deletes its questions. With EF's default settings, a
            // question removed from its paper's Questions collection is treated as an orphan and
            // deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PaperId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // PreferField makes EF read and write the auto-property backing field directly,
            // bypassing the Paper setter. lazyLoadingEnabled only takes effect when lazy loading
            // is set up on the context; eager loading is off.
            declaringEntityType.AddNavigation("Paper",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssessPaper),
                typeof(AssessQuestion).GetProperty("Paper", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessQuestion).GetField("<Paper>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // Both navigations share runtimeForeignKey, which makes them inverses. When tracked
            // entities are changed through one side, EF updates the other side and PaperId to
            // match.
            principalEntityType.AddNavigation("Questions",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<AssessQuestion>),
                typeof(AssessPaper).GetProperty("Questions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssessPaper).GetField("<Questions>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // The caller receives the foreign key; both navigations are already attached to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Must run after Create, because it annotates the entity type that Create returns.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null FunctionName, Schema, SqlQuery, ViewName and ViewSchema values mean the
            // entity maps to no function, view or raw SQL query. A null schema leaves the table in
            // the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the only mapping target set here. Queries and saves go to the table
            // "AssessQuestions", whose name differs from the entity type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessQuestions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs last, so annotations it adds can override the ones set above.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// In C#, a partial method declared without a body has its calls dropped unless another
        /// part of this partial class supplies one.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
