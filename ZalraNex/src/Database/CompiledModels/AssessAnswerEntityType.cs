/*
 * Describes to Entity Framework Core how AssessAnswer objects map to the AssessAnswers table in
 * PostgreSQL through the Npgsql provider, building the runtime metadata directly rather than
 * discovering it by convention. Create runs first: it registers the entity, its thirteen scalar
 * properties, its primary key and its two indexes, and returns the entity type that the other
 * methods receive. CreateForeignKey1 and CreateForeignKey2 then find AttemptId and QuestionId by
 * name on that entity and link each one to the Id key of the attempt or question entity type,
 * adding navigation properties. CreateAnnotations then ties the entity to its table.
 */
namespace ZalraNex.Database.CompiledModels
{
    /// <summary>
    /// Marks the class as Entity Framework Core internal API, which is exempt from the usual
    /// compatibility rules, so this class can need changes when the EF Core package version
    /// changes.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssessAnswerEntityType
    {
        /// <summary>
        /// Builds the entity type and everything on it that needs no other entity. When the entity
        /// is part of an inheritance hierarchy, baseEntityType is its parent; otherwise it is null.
        /// AttemptId and QuestionId must exist before CreateForeignKey1 and CreateForeignKey2 run,
        /// because those methods look the properties up by name and do not check the result for
        /// null.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts declare how many members this entity will hold: 13 properties, the
            // Attempt and Question navigations, the Id key, two foreign keys and two indexes
            // without names. The Answers navigation is added to AssessAttempt, not here, so it is
            // not counted. When a property, navigation, key or index is added or removed below,
            // change the matching count as well.
            var runtimeEntityType = model.AddEntityType(
                "RalleTo.Domain.Entities.AssessAnswer",
                typeof(global::RalleTo.Domain.Entities.AssessAnswer),
                baseEntityType,
                propertyCount: 13,
                navigationCount: 2,
                keyCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 2);

            // Id, CreatedAt and UpdatedAt are reflected from BaseEntity instead of AssessAnswer.
            // DeclaredOnly finds a member only on the type that declares it, so looking these up
            // on AssessAnswer would return null. PreferField makes EF Core read and write the
            // compiler-created backing field directly and skip the property's setter. That holds
            // for every property here, so setter logic does not run when rows are loaded.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                jsonValueReaderWriter: null,
                typeMapping: null);

            // ValueGenerated.OnAdd with the strategy set to None means the database column has no
            // identity or serial default, so the database does not supply the key.
            // AfterSaveBehavior.Throw above makes EF Core throw if a tracked answer's Id is
            // changed after the answer has been saved.
            id.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AttemptId is required and stays editable after a save. It is the dependent side of
            // the foreign key built in CreateForeignKey1, and it is also the first column of the
            // unique index built at the end of Create.
            var attemptId = runtimeEntityType.AddProperty(
                "AttemptId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("AttemptId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<AttemptId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                jsonValueReaderWriter: null,
                typeMapping: null);

            // Each property gets the strategy None, so the table has no identity or serial column.
            // Every value comes from the application, or from the key setting above in the case of
            // Id.
            attemptId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // AwardedMarks is a nullable decimal stored with precision 7 and scale 2: at most five
            // digits before the decimal point and two after, so the largest value is 99999.99.
            // PostgreSQL rounds extra fraction digits when it stores the value, so 12.345 is saved
            // as 12.35. A value of 100000 or more exceeds the precision, and the save fails.
            var awardedMarks = runtimeEntityType.AddProperty(
                "AwardedMarks",
                typeof(global::System.Nullable<decimal>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("AwardedMarks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<AwardedMarks>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: null,
                precision: 7,
                scale: 2)
                .AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // CreatedAt is not nullable and is never generated, so the database does not fill it
            // in. Unless the application sets it, the entity's default DateTimeOffset, the
            // sentinel given here, is stored as is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTimeOffset),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTimeOffset(new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), new global::System.TimeSpan(0L)));

            // CreatedAt is declared on BaseEntity, so it is mapped the same way on every entity
            // that derives from BaseEntity. A change to this property belongs in each of those
            // entities, not only in this one.
            createdAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Feedback is optional text with a maximum length of 2000. The limit sizes the
            // database column. A longer string that reaches the database is rejected there, not by
            // this metadata.
            var feedback = runtimeEntityType.AddProperty(
                "Feedback",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("Feedback", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<Feedback>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 2000);

            // Strings take the same strategy annotation as the other properties, although it has
            // no effect on non-numeric columns.
            feedback.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // IsCorrect is a nullable bool, so an answer can be stored with neither true nor
            // false. Its nullable flag matches its CLR type, Nullable<bool>. If the two were out
            // of step, EF Core would see a different nullability than the class does.
            var isCorrect = runtimeEntityType.AddProperty(
                "IsCorrect",
                typeof(global::System.Nullable<bool>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("IsCorrect", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<IsCorrect>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Like the other nullable properties, IsCorrect has no sentinel, so null is the only
            // unset value.
            isCorrect.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MarkedAt is a nullable timestamp with an offset. The model does not tie it to
            // MarkedByUserId or AwardedMarks, so any checks that they are set together must happen
            // outside this mapping.
            var markedAt = runtimeEntityType.AddProperty(
                "MarkedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("MarkedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<MarkedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // The strategy on MarkedAt is None as well, so PostgreSQL adds no default timestamp
            // when a row is inserted.
            markedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // MarkedByUserId is only a nullable Guid column. Create adds no foreign key or index
            // for it, so the database does not check that it points at an existing row.
            var markedByUserId = runtimeEntityType.AddProperty(
                "MarkedByUserId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("MarkedByUserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<MarkedByUserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Without an index, queries that filter by MarkedByUserId scan the AssessAnswers
            // table.
            markedByUserId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // NeedsMarking is a non-nullable bool, and its sentinel, false, is the value EF Core
            // treats as not set. Because the flag is never generated and has no database default,
            // a new answer is saved with whatever value the object holds, false included.
            var needsMarking = runtimeEntityType.AddProperty(
                "NeedsMarking",
                typeof(bool),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("NeedsMarking", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<NeedsMarking>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);

            // The strategy annotation for NeedsMarking is None, so nothing fills in the flag
            // during a save.
            needsMarking.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // QuestionId is required and forms the second column of the unique index and the only
            // column of the other index. It also carries the foreign key built in
            // CreateForeignKey2.
            var questionId = runtimeEntityType.AddProperty(
                "QuestionId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("QuestionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<QuestionId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // QuestionId can still be changed after a save. An update then moves the answer to
            // another question, and the change must still satisfy the unique pair with AttemptId.
            questionId.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // SelectedOptionIndex is a nullable int, so an answer can be stored without a chosen
            // option. The model sets no range, so the database accepts any int, including negative
            // values.
            var selectedOptionIndex = runtimeEntityType.AddProperty(
                "SelectedOptionIndex",
                typeof(global::System.Nullable<int>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("SelectedOptionIndex", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<SelectedOptionIndex>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // No check constraint or index covers SelectedOptionIndex. Any limit on its values
            // comes from code outside this mapping.
            selectedOptionIndex.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // Text is optional and limited to 10000 characters, five times the limit on Feedback.
            // The limit becomes the column size, and the database rejects longer strings on save.
            var text = runtimeEntityType.AddProperty(
                "Text",
                typeof(string),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<Text>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 10000);

            // The strategy annotation for Text is None, as on every other property.
            text.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // UpdatedAt comes from BaseEntity and is nullable, so a row that has never been
            // updated can keep null here. Nothing in this mapping sets it during a save.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(global::System.Nullable<global::System.DateTimeOffset>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetProperty("UpdatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.BaseEntity).GetField("<UpdatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // UpdatedAt is the last of the 13 properties declared in the registration count.
            updatedAt.AddAnnotation("Npgsql:ValueGenerationStrategy", global::Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.None);

            // The primary key is made of the single Id column. The principal side of the other
            // entities' foreign keys is found the same way, by looking up an Id key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // SetPrimaryKey makes this key the one EF Core uses to track identity. Two tracked
            // AssessAnswer objects with the same Id conflict in one context.
            runtimeEntityType.SetPrimaryKey(key);

            // This index lets queries filter on QuestionId alone. The composite index below starts
            // with AttemptId, so it does not serve lookups by question only.
            var index = runtimeEntityType.AddIndex(
                new[] { questionId });

            // The unique index on the pair allows at most one answer for each question within an
            // attempt. Inserting a second row with the same AttemptId and QuestionId fails with a
            // unique-constraint error. The same question can still have answers in different
            // attempts.
            var index0 = runtimeEntityType.AddIndex(
                new[] { attemptId, questionId },
                unique: true);

            // The returned entity type is the declaringEntityType passed to the two foreign-key
            // methods and the argument passed to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssessAnswer to its attempt. The principal entity type must already have an Id
        /// property and a key on it, because both lookups use the null-forgiving operator.
        /// Otherwise FindKey receives null or returns null, and the failure happens here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Required with Cascade means that every answer must belong to an attempt, and
            // deleting an attempt also deletes all of its answers, both in the database and for
            // tracked entities.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttemptId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Attempt is the reference navigation on the answer side. eagerLoaded false means
            // queries do not include it automatically, so it stays null unless it is loaded
            // explicitly or with Include.
            var attempt = declaringEntityType.AddNavigation("Attempt",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessAttempt),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("Attempt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<Attempt>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetField | global::System.Reflection.BindingFlags.SetField | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            // Answers is the inverse collection on AssessAttempt, exposed as ICollection. It is
            // added to the principal entity type, which is why it does not appear in this entity's
            // navigation count.
            var answers = principalEntityType.AddNavigation("Answers",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::RalleTo.Domain.Entities.AssessAnswer>),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAttempt).GetProperty("Answers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAttempt).GetField("<Answers>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetField | global::System.Reflection.BindingFlags.SetField | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            // Returns the foreign key to the model-building code that called this method. The
            // Attempt and Answers navigations are already attached to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links AssessAnswer to its question, using the same lookups of Id on the principal as
        /// CreateForeignKey1. This method must run after Create has added QuestionId to the
        /// declaring entity.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // NoAction means that deleting a question does not remove its answers. While any
            // answer still refers to the question, the database's foreign-key check rejects the
            // delete, so the answers must be removed or moved first.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("QuestionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.NoAction,
                required: true);

            // Only the answer side gets a navigation here, the Question reference. This
            // relationship adds no collection of answers to AssessQuestion, and the reference is
            // not loaded unless a query asks for it.
            var question = declaringEntityType.AddNavigation("Question",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::RalleTo.Domain.Entities.AssessQuestion),
                propertyInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetProperty("Question", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::RalleTo.Domain.Entities.AssessAnswer).GetField("<Question>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.GetField | global::System.Reflection.BindingFlags.SetField | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            // Returns the foreign key to the model-building code that called this method, with the
            // Question navigation attached.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping after the entity's members exist. Only the table name
        /// carries a value, so the entity maps to the AssessAnswers table alone.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema places the table in the connection's default schema and does not name
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means rows are read from the table itself, not from a raw SQL
            // definition.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // AssessAnswers is the table name that every query and save for this entity uses.
            // Renaming the table requires changing this value.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssessAnswers");
            // A null view name means the entity is not also mapped to a view for reading.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // The view schema is null because no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
