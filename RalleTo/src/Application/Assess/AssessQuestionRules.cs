/*
 * Validates question DTOs for a quiz or a survey and builds the stored AssessQuestion entity from
 * each one. Each check returns the first problem it finds as a message numbered from 1, or null
 * when the input passes. Validate runs its checks in a fixed order: type, text, marks, then
 * quiz-only or survey-only types, length limits, the image URL, the answers for each type, the
 * penalty, show-if and end-of-form rules, and finally it fills `cleaned`. ValidateGroups checks
 * the whole list separately, and the survey flag decides whether marking rules or branching rules
 * apply.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The rules about what a question must look like.
/// </summary>
public static class AssessQuestionRules
{
    /// <summary>
    /// CheckOptions uses this upper bound for every type that takes an options list.
    /// </summary>
    public const int MaxOptions = 10;

    /// <summary>
    /// Used as the limit for both section titles and group titles.
    /// </summary>
    public const int GroupTitleMax = 120;

    /// <summary>
    /// Used as the limit for both group instructions and question explanations.
    /// </summary>
    public const int GroupInstructionsMax = 2000;

    /// <summary>Only internal file-proxy URLs, never external links or pictures.</summary>
    public static bool IsStoredFileUrl(string url)
        => url.Length <= 500
            && System.Text.RegularExpressions.Regex.IsMatch(
                url, @"^https://.+/files/[0-9a-fA-F-]{36}$");

    /// <summary>
    /// Validate rejects these types when survey is true.
    /// </summary>
    public static bool QuizOnly(AssessQuestionType t)
        => t is AssessQuestionType.Matching or AssessQuestionType.Ordering;

    /// <summary>
    /// Validate rejects this type when survey is false.
    /// </summary>
    public static bool SurveyOnly(AssessQuestionType t)
        => t is AssessQuestionType.Rating;

    /// <summary>A question another one can depend on.</summary>
    public static bool CanTrigger(AssessQuestionType t)
        => t is AssessQuestionType.MultipleChoice or AssessQuestionType.Checkboxes
            or AssessQuestionType.TrueFalse or AssessQuestionType.Rating;

    /// <summary>
    /// Every question in one group must sit next to the others of that group.
    /// </summary>
    public static string? ValidateGroups(IReadOnlyList<AssessQuestionDto> all)
    {
        // Holds groups whose run has ended, so a later question in one of them means the group was
        // split.
        var closed = new HashSet<Guid>();
        // A null group counts as its own run, so ungrouped questions end the group before them but
        // are never closed themselves. Example: groups A, A, null, B, A close A at index 2 and
        // reject index 4 as "Question 5".
        Guid? currentGroup = null;
        for (var i = 0; i < all.Count; i++)
        {
            var group = all[i].GroupId;
            if (group != currentGroup)
            {
                // The run that just ended can no longer take questions.
                if (currentGroup is { } finished) closed.Add(finished);
                if (group is { } g && closed.Contains(g))
                    return $"Question {i + 1}: the questions of a group must stay together. "
                         + "Move it next to the others, or take it out of the group.";
                currentGroup = group;
            }
        }
        return null;
    }

    /// <summary>Cleaned values, or an error.</summary>
    public static string? Validate(
        AssessQuestionDto dto,
        int index,
        IReadOnlyList<AssessQuestionDto> all,
        bool survey,
        out AssessQuestion cleaned)
    {
        var number = index + 1;
        // On any error, the caller gets this empty entity, not a partly filled one.
        cleaned = new AssessQuestion();

        // The parse ignores case, so "truefalse" and "TrueFalse" both match.
        if (!Enum.TryParse<AssessQuestionType>(dto.Type, true, out var type))
            return $"Question {number}: unknown type.";

        // Trimming comes before the checks, so a question of only spaces counts as empty.
        var text = (dto.Text ?? string.Empty).Trim();
        if (text.Length == 0) return $"Question {number}: write the question.";
        if (text.Length > 4000) return $"Question {number}: keep it to 4000 characters or fewer.";

        // Surveys skip the marks check because survey questions are stored with 0 marks. For
        // quizzes, 0 is rejected and 100 is accepted.
        if (!survey && (dto.Marks <= 0 || dto.Marks > 100))
            return $"Question {number}: marks must be above 0 and at most 100.";

        if (!survey && SurveyOnly(type))
            return $"Question {number}: this type is only for surveys.";
        if (survey && QuizOnly(type))
            return $"Question {number}: this type is only for quizzes.";

        // The length is checked on the raw string, before the trim applied when the entity is
        // built.
        if (dto.Explanation is { Length: > GroupInstructionsMax })
            return $"Question {number}: the explanation must be {GroupInstructionsMax} characters or fewer.";
        if (dto.CorrectFeedback is { Length: > 500 } || dto.IncorrectFeedback is { Length: > 500 })
            return $"Question {number}: feedback must be 500 characters or fewer.";

        if (dto.SectionTitle is { Length: > GroupTitleMax })
            return $"Question {number}: a section title must be {GroupTitleMax} characters or fewer.";
        // Group title and instructions are only checked, and only kept, when the question belongs
        // to a group.
        if (dto.GroupId is not null && dto.GroupTitle is { Length: > GroupTitleMax })
            return $"Question {number}: a group title must be {GroupTitleMax} characters or fewer.";
        if (dto.GroupId is not null && dto.GroupInstructions is { Length: > GroupInstructionsMax })
            return $"Question {number}: group instructions must be {GroupInstructionsMax} characters or fewer.";
        if (dto.Category is { Length: > 60 })
            return $"Question {number}: a category must be 60 characters or fewer.";

        // Only internal file-proxy URLs, as returned by the picture upload.
        if (!string.IsNullOrWhiteSpace(dto.ImageUrl)
            && (dto.ImageUrl.Length > 500
                || !System.Text.RegularExpressions.Regex.IsMatch(
                    dto.ImageUrl, @"^https://.+/files/[0-9a-fA-F-]{36}$")))
            return $"Question {number}: use the picture upload to add an image.";

        // These defaults stay as they are for any type or mode that does not set them. For
        // example, a survey question keeps no correct answers.
        var options = Array.Empty<string>();
        var target = Array.Empty<string>();
        int? correct = null;
        var correctMany = Array.Empty<int>();
        var accepted = Array.Empty<string>();
        decimal? numberAnswer = null, tolerance = null;

        switch (type)
        {
            case AssessQuestionType.MultipleChoice:
            {
                // CleanOptions keeps blank entries, so CheckOptions can reject them instead of
                // them vanishing.
                options = CleanOptions(dto.Options);
                if (CheckOptions(options, number) is { } err) return err;
                if (!survey)
                {
                    // The correct index must fall inside the cleaned options. With three options,
                    // only 0 to 2 pass.
                    if (dto.CorrectOptionIndex is not { } c || c < 0 || c >= options.Length)
                        return $"Question {number}: choose the correct option.";
                    correct = c;
                }
                break;
            }
            case AssessQuestionType.Checkboxes:
            {
                options = CleanOptions(dto.Options);
                if (CheckOptions(options, number) is { } err) return err;
                if (!survey)
                {
                    // Duplicates are removed and the result is sorted, so [2, 0, 2] is stored as
                    // [0, 2]. At least one index must remain.
                    correctMany = (dto.CorrectIndexes ?? [])
                        .Distinct().OrderBy(i => i).ToArray();
                    if (correctMany.Length == 0 || correctMany.Any(i => i < 0 || i >= options.Length))
                        return $"Question {number}: tick every correct option.";
                }
                break;
            }
            case AssessQuestionType.Rating:
                // The options are fixed at five, which matches the 5 used for ratings in the
                // show-if and end-form checks.
                options = ["1", "2", "3", "4", "5"];
                break;
            case AssessQuestionType.TrueFalse:
                options = ["True", "False"];
                if (!survey)
                {
                    // Index 0 means "True" and 1 means "False", following the order of the options
                    // set just above.
                    if (dto.CorrectOptionIndex is not (0 or 1))
                        return $"Question {number}: choose whether the statement is true or false.";
                    correct = dto.CorrectOptionIndex;
                }
                break;
            case AssessQuestionType.ShortAnswer:
            {
                if (!survey)
                {
                    // Answers are trimmed, blanks are dropped and duplicates are removed ignoring
                    // case. For example, ["Paris", " paris", ""] becomes ["Paris"].
                    accepted = (dto.AcceptedAnswers ?? [])
                        .Select(a => a.Trim()).Where(a => a.Length > 0)
                        .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                    if (accepted.Length == 0)
                        return $"Question {number}: add at least one accepted answer.";
                    if (accepted.Any(a => a.Length > 300))
                        return $"Question {number}: each accepted answer must be 300 characters or fewer.";
                }
                break;
            }
            case AssessQuestionType.Number:
            {
                if (!survey)
                {
                    if (dto.NumberAnswer is not { } n)
                        return $"Question {number}: enter the right number.";
                    if (dto.NumberTolerance is < 0)
                        return $"Question {number}: the allowed difference cannot be negative.";
                    numberAnswer = n;
                    // A missing tolerance is stored as 0.
                    tolerance = dto.NumberTolerance ?? 0;
                }
                break;
            }
            case AssessQuestionType.Ordering:
            {
                options = CleanOptions(dto.Options);
                if (CheckOptions(options, number) is { } err) return err;
                break;
            }
            case AssessQuestionType.Grid:
            {
                options = CleanOptions(dto.Options);
                // Here options are the table rows and target holds the columns.
                target = CleanOptions(dto.MatchTargets);
                if (CheckOptions(options, number) is { } err) return err;
                // Columns follow the same rules as options but with their own bounds: 2 to 7 of
                // them, each 1 to 100 characters, and no two equal ignoring case.
                if (target.Length is < 2 or > 7)
                    return $"Question {number}: give the table 2 to 7 different columns.";
                if (target.Any(t => t.Length > 100 || t.Length == 0)
                    || target.Select(t => t.ToLowerInvariant()).Distinct().Count() != target.Length)
                    return $"Question {number}: give the table 2 to 7 different columns.";
                break;
            }
            case AssessQuestionType.Matching:
            {
                options = CleanOptions(dto.Options);
                target = CleanOptions(dto.MatchTargets);
                if (CheckOptions(options, number) is { } err) return err;
                // Each option needs exactly one target, so the counts must be equal and the
                // targets distinct ignoring case.
                if (target.Length != options.Length
                    || target.Any(t => t.Length > 500 || t.Length == 0)
                    || target.Select(t => t.ToLowerInvariant()).Distinct().Count() != target.Length)
                    return $"Question {number}: every item needs a different match.";
                break;
            }
        }

        // A penalty of zero or below, and any penalty on a survey, is stored as 0.
        var penalty = 0m;
        if (!survey && dto.PenaltyMarks > 0)
        {
            // A wrong answer may cost at most the question's own marks. With Marks 2, a penalty of
            // 3 is rejected.
            if (dto.PenaltyMarks > dto.Marks)
                return $"Question {number}: a wrong answer cannot lose more than the question is worth.";
            penalty = dto.PenaltyMarks;
        }

        // Optional, but when one is set it has to point at something that can
        // actually happen, an earlier question with real choices, a true or
        // false one or a rating, or nothing would ever show this question.
        int? showIfPos = null;
        int? showIfOpt = null;
        string? showIfOpts = null;
        // Show-if is only read for surveys; on a quiz it is ignored without an error.
        if (survey && dto.ShowIfPosition is { } triggerPosition)
        {
            // The trigger must come strictly earlier than this question, which is why index has to
            // be this question's position in `all`.
            if (triggerPosition < 0 || triggerPosition >= index)
                return $"Question {number}: it can only depend on a question before it.";
            // The trigger's type and options come from its raw DTO in `all`, not from a cleaned
            // entity.
            if (!Enum.TryParse(all[triggerPosition].Type, true, out AssessQuestionType other) || !CanTrigger(other))
                return $"Question {number}: it can only depend on a choice, tick-box, true or false, or rating question.";
            var otherChoices = other switch
            {
                AssessQuestionType.TrueFalse => 2,
                AssessQuestionType.Rating => 5,
                _ => all[triggerPosition].Options.Length,
            };
            // One answer or several can show this question.
            var chosen = (dto.ShowIfOptionIndexes is { Length: > 0 } many
                    ? many
                    : dto.ShowIfOptionIndex is { } one ? [one] : [])
                .Distinct().Order().ToArray();
            // A non-empty list of indexes wins over the single index. Example: [3, 1, 3] becomes
            // [1, 3], stored as ShowIfOptionIndex 1 and ShowIfOptionIndexes "1,3".
            if (chosen.Length == 0 || chosen.Any(i => i < 0 || i >= otherChoices))
                return $"Question {number}: choose which answer shows this question.";
            showIfPos = triggerPosition;
            showIfOpt = chosen[0];
            // With a single answer, only ShowIfOptionIndex is set and the list stays null.
            if (chosen.Length > 1)
                showIfOpts = string.Join(',', chosen);
        }

        // A survey can end on particular answers of a choice, tick-box,
        // true or false, or rating question.
        string? endsFormOn = null;
        // An empty or missing list means the form does not end here.
        if (dto.EndsFormOnOptionIndexes is { Length: > 0 } ends)
        {
            // Unlike show-if, a non-empty list on a quiz is an error rather than being ignored.
            if (!survey || !CanTrigger(type))
                return $"Question {number}: only a choice, tick-box, true or false, or rating question in a survey can end the form.";
            // For choice and tick-box questions, the bound is this question's own cleaned option
            // count.
            var endOptions = type switch
            {
                AssessQuestionType.TrueFalse => 2,
                AssessQuestionType.Rating => 5,
                _ => options.Length,
            };
            // For example, [2, 0, 2] is stored as "0,2".
            var picked = ends.Distinct().Order().ToArray();
            if (picked.Any(i => i < 0 || i >= endOptions))
                return $"Question {number}: choose which answers end the form.";
            endsFormOn = string.Join(',', picked);
        }

        // Survey questions drop their marks, explanation and feedback. AsDropdown is kept only for
        // choice and tick-box questions.
        cleaned = new AssessQuestion
        {
            Type = type,
            Text = text,
            Marks = survey ? 0 : dto.Marks,
            IsRequired = dto.IsRequired,
            Options = options,
            CorrectOptionIndex = correct,
            CorrectIndexes = correctMany,
            MatchTargets = target,
            AcceptedAnswers = accepted,
            NumberAnswer = numberAnswer,
            NumberTolerance = tolerance,
            PenaltyMarks = penalty,
            Explanation = survey || string.IsNullOrWhiteSpace(dto.Explanation) ? null : dto.Explanation.Trim(),
            CorrectFeedback = survey || string.IsNullOrWhiteSpace(dto.CorrectFeedback) ? null : dto.CorrectFeedback.Trim(),
            IncorrectFeedback = survey || string.IsNullOrWhiteSpace(dto.IncorrectFeedback) ? null : dto.IncorrectFeedback.Trim(),
            SectionTitle = string.IsNullOrWhiteSpace(dto.SectionTitle) ? null : dto.SectionTitle.Trim(),
            GroupId = dto.GroupId,
            GroupTitle = dto.GroupId is not null && !string.IsNullOrWhiteSpace(dto.GroupTitle) ? dto.GroupTitle.Trim() : null,
            GroupInstructions = dto.GroupId is not null && !string.IsNullOrWhiteSpace(dto.GroupInstructions) ? dto.GroupInstructions.Trim() : null,
            Category = string.IsNullOrWhiteSpace(dto.Category) ? null : dto.Category.Trim(),
            ImageUrl = string.IsNullOrWhiteSpace(dto.ImageUrl) ? null : dto.ImageUrl.Trim(),
            ShowIfPosition = showIfPos,
            ShowIfOptionIndex = showIfOpt,
            ShowIfOptionIndexes = showIfOpts,
            AsDropdown = type is AssessQuestionType.MultipleChoice or AssessQuestionType.Checkboxes && dto.AsDropdown,
            EndsFormOnOptionIndexes = endsFormOn,
        };
        return null;
    }

    /// <summary>
    /// A null array becomes empty and null entries become empty strings. Entries are trimmed but
    /// never removed, so their positions stay the same.
    /// </summary>
    private static string[] CleanOptions(string[] raw)
        => (raw ?? []).Select(o => (o ?? string.Empty).Trim()).ToArray();

    private static string? CheckOptions(string[] options, int number)
    {
        // Option counts from 2 to MaxOptions pass.
        if (options.Length < 2 || options.Length > MaxOptions)
            return $"Question {number}: give between 2 and {MaxOptions} options.";
        // Each option needs 1 to 500 characters after trimming.
        if (options.Any(o => o.Length > 500 || o.Length == 0))
            return $"Question {number}: every option needs text of 500 characters or fewer.";
        // Options are compared ignoring case, so "Yes" and "yes" count as the same option.
        if (options.Select(o => o.ToLowerInvariant()).Distinct().Count() != options.Length)
            return $"Question {number}: two options are the same.";
        return null;
    }
}
