/*
 * Builds a fixed in-memory catalogue of starter forms, each a Template record holding
 * AssessQuestionDto objects made by small private factory helpers. Follow-up questions are wired
 * by index: Only and OnlyAny set ShowIfPosition to the zero-based place of another question in the
 * same list and ShowIfOptionIndex(es) to zero-based options of that question. In all the shown
 * templates the controlling question sits earlier in the list than its follow-up. Find turns an id
 * carrying Prefix into the template whose Slug matches the rest. All and its question objects are
 * created once and the same instances are handed to every reader.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Ready made forms that ship with Renvovex, so new customers are not starting from
/// nothing. A template is only a starting point: creating one copies its questions
/// into a normal form the customer can change however they like.
/// </summary>
public static class AssessBuiltInTemplates
{
    /// <summary>Template ids start here, so they can never collide with a real form id.</summary>
    public const string Prefix = "builtin:";

    /// <summary>
    /// Slug is the part of a template id after Prefix, and every Slug in All is distinct, so Find's
    /// first match is the only match. Instructions may be null, and CompletionMessage falls back to
    /// null when left out, as the quick-quiz entry does.
    /// </summary>
    public sealed record Template(
        string Slug,
        string Name,
        string Description,
        AssessFormKind Kind,
        string Category,
        string? Instructions,
        IReadOnlyList<AssessQuestionDto> Questions,
        string? CompletionMessage = null);

    /// <summary>A question helper, so each template below reads as a list of
    /// questions rather than as objects.</summary>
    private static AssessQuestionDto Choice(string text, params string[] options) =>
        new() { Type = "MultipleChoice", Text = text, Options = options };

    /// <summary>
    /// The same shape as Choice with Type "Checkboxes", and like Choice it never sets IsRequired.
    /// </summary>
    private static AssessQuestionDto Ticks(string text, params string[] options) =>
        new() { Type = "Checkboxes", Text = text, Options = options };

    /// <summary>
    /// Ratings carry no Options. IsRequired stays false unless required is passed, and several
    /// templates pass it only on their first rating.
    /// </summary>
    private static AssessQuestionDto Rate(string text, bool required = false) =>
        new() { Type = "Rating", Text = text, IsRequired = required };

    /// <summary>
    /// The only free-text helper that can mark its question required, as the name, phone and email
    /// questions do.
    /// </summary>
    private static AssessQuestionDto Short(string text, bool required = false) =>
        new() { Type = "ShortAnswer", Text = text, IsRequired = required };

    /// <summary>
    /// Essay questions made here are never required; the quiz template builds its marked essay
    /// directly so it can set Marks to 3.
    /// </summary>
    private static AssessQuestionDto Long(string text) =>
        new() { Type = "Essay", Text = text };

    /// <summary>
    /// No Options and no correct answer are set here, which is why the quiz template builds its own
    /// TrueFalse question with CorrectOptionIndex 0.
    /// </summary>
    private static AssessQuestionDto YesNo(string text) =>
        new() { Type = "TrueFalse", Text = text };

    /// <summary>
    /// Shows the question for exactly one answer. Both numbers are zero-based: in
    /// customer-feedback, Only(1, 4, ...) shows the short answer only when question 1, "How did you
    /// hear about us?", is answered with option 4, "Other". Inserting, removing or reordering
    /// questions in a list shifts these positions, so every Only and OnlyAny in that template must
    /// be renumbered to match. It returns the same object it was given so it can wrap a helper call
    /// inline.
    /// </summary>
    private static AssessQuestionDto Only(int position, int option, AssessQuestionDto question)
    {
        // Position is counted within the template's own question list, starting at 0.
        question.ShowIfPosition = position;
        question.ShowIfOptionIndex = option;
        return question;
    }

    /// <summary>Shown for any one of several answers, which is how a follow-up
    /// question can live under a list of related options.</summary>
    private static AssessQuestionDto OnlyAny(int position, int[] options, AssessQuestionDto question)
    {
        // Same position rule as Only: a zero-based index into the same question list.
        question.ShowIfPosition = position;
        // The single-index field takes the first listed option, while the full set goes in
        // ShowIfOptionIndexes. An empty array throws IndexOutOfRangeException here. In event-rsvp,
        // OnlyAny(0, [0, 2], ...) stores 0 here and {0, 2}, "Yes" or "Maybe", in the set.
        question.ShowIfOptionIndex = options[0];
        // In feedback-360 and support-satisfaction the set points at options 0 and 1 of a Rating
        // question, which those templates' descriptions treat as the low scores that ask for more
        // detail.
        question.ShowIfOptionIndexes = options;
        return question;
    }

    /// <summary>
    /// Stored with the same Type as Choice; only the AsDropdown flag tells the two apart.
    /// </summary>
    private static AssessQuestionDto Dropdown(string text, params string[] options) =>
        new() { Type = "MultipleChoice", Text = text, Options = options, AsDropdown = true };

    /// <summary>
    /// Like Rate and Short, required stays false unless passed; incident-report passes true so the
    /// date must be given.
    /// </summary>
    private static AssessQuestionDto DatePick(string text, bool required = false) =>
        new() { Type = "Date", Text = text, IsRequired = required };

    /// <summary>
    /// Never marked required, so in incident-report the time may be left blank while the date may
    /// not.
    /// </summary>
    private static AssessQuestionDto TimePick(string text) =>
        new() { Type = "Time", Text = text };

    /// <summary>A marked question, with the right answer already chosen.</summary>
    private static AssessQuestionDto Quiz(string text, int correct, params string[] options) =>
        new()
        {
            Type = "MultipleChoice",
            Text = text,
            Options = options,
            CorrectOptionIndex = correct,
            Marks = 1,
            IsRequired = true
        };

    /// <summary>
    /// Quiz helper questions set CorrectOptionIndex as a zero-based option: "What is 8 x 7?" passes
    /// 2, which picks "56" from "54", "48", "56", "64". The marked short answer is matched through
    /// AcceptedAnswers rather than options. Only quick-quiz uses AssessFormKind.Quiz; every other
    /// entry is a Survey with no marks.
    /// </summary>
    public static readonly IReadOnlyList<Template> All =
    [
        new(
            "customer-feedback",
            "Customer feedback",
            "Find out how people found your service and what to improve.",
            AssessFormKind.Survey,
            "Feedback",
            "It takes about two minutes. Thank you for your honest feedback.",
            new List<AssessQuestionDto>
            {
                Rate("Overall, how satisfied are you with us?", required: true),
                Choice("How did you hear about us?", "A friend or family member", "Social media", "Search online", "An event", "Other"),
                Only(1, 4, Short("Please tell us how you heard about us.")),
                Ticks("What did you like most?", "Quality", "Price", "Friendly people", "Speed", "Convenience"),
                Rate("How likely are you to recommend us to a friend?"),
                Long("What is one thing we could do better?")
            },
            "Thank you for your feedback. It helps us serve you better."),

        new(
            "event-rsvp",
            "Event RSVP",
            "Know who is coming and what they need. Follow-up questions appear based on their answer.",
            AssessFormKind.Survey,
            "Events",
            "Please let us know if you can make it.",
            new List<AssessQuestionDto>
            {
                Choice("Will you be attending?", "Yes", "No", "Maybe"),
                OnlyAny(0, [0, 2], Short("How many people are in your group, including you?")),
                OnlyAny(0, [0, 2], Ticks("Any dietary needs?", "None", "Vegetarian", "Halal", "Allergies")),
                Only(0, 1, Long("We are sorry you cannot make it. Would you like to tell us why?")),
                Long("Anything else we should know?")
            },
            "Thank you. Your response has been received and we look forward to seeing you."),

        new(
            "registration",
            "Simple registration",
            "Collect sign-ups for a class, club or programme.",
            AssessFormKind.Survey,
            "Events",
            null,
            new List<AssessQuestionDto>
            {
                Short("Full name", required: true),
                Short("Phone number", required: true),
                Choice("Which session would you like?", "Morning", "Afternoon", "Evening"),
                YesNo("I agree to the rules of the programme.")
            },
            "You are registered. Thank you for signing up, we will be in touch."),

        new(
            "course-evaluation",
            "Course or class evaluation",
            "Ask learners how a course went.",
            AssessFormKind.Survey,
            "Education",
            "Your answers help us improve. They are not marked.",
            new List<AssessQuestionDto>
            {
                Rate("The lessons were clear.", required: true),
                Rate("The pace of the course was right for me."),
                Rate("The teacher was helpful."),
                Ticks("What helped you learn?", "Examples", "Practice questions", "Group work", "Notes", "Discussions"),
                Long("What should we change?")
            },
            "Thank you. Your feedback helps us improve the course."),

        new(
            "exit-ticket",
            "Exit ticket",
            "A quick check at the end of a lesson.",
            AssessFormKind.Survey,
            "Education",
            null,
            new List<AssessQuestionDto>
            {
                Short("What is the main thing you learned today?"),
                Choice("How confident do you feel about it?", "Not at all", "A little", "Mostly", "Fully"),
                Choice("Is anything still unclear?", "Yes", "No"),
                Only(2, 0, Long("What is still unclear?"))
            },
            "Thank you. Your answer has been sent to your teacher."),

        new(
            "quick-poll",
            "Quick poll",
            "One question, a few choices.",
            AssessFormKind.Survey,
            "Polls",
            null,
            new List<AssessQuestionDto>
            {
                Choice("Which option do you prefer?", "Option A", "Option B", "Option C")
            },
            "Thank you for voting. Your vote has been counted."),

        new(
            "job-application",
            "Job application",
            "Collect applications. Follow-up questions appear based on the role and experience.",
            AssessFormKind.Survey,
            "Hiring",
            "Tell us about yourself. It takes about five minutes.",
            new List<AssessQuestionDto>
            {
                Short("Full name", required: true),
                Short("Email address", required: true),
                Short("Phone number", required: true),
                Choice("Which role are you applying for?", "Teaching", "Administration", "Support staff", "Other"),
                Only(3, 3, Short("Please tell us which role.")),
                Choice("Do you have experience in this field?", "Yes", "No"),
                Only(5, 0, Short("How many years of experience do you have?")),
                Only(5, 1, Long("What draws you to this work?")),
                Choice("When could you start?", "Immediately", "Within a month", "In two to three months"),
                Long("Tell us a little about yourself.")
            },
            "Thank you for applying. We will be in touch if your application moves forward."),

        new(
            "feedback-360",
            "360 degree review",
            "Gather feedback about a person. Low scores ask for specifics.",
            AssessFormKind.Survey,
            "Hiring",
            "Your answers are used to help this person grow. Be honest and kind.",
            new List<AssessQuestionDto>
            {
                Choice("Who is this feedback about?", "Myself", "A colleague", "My manager", "Someone I manage"),
                Rate("Communicates clearly.", required: true),
                OnlyAny(1, [0, 1], Long("What could they do better when communicating?")),
                Rate("Works well with others."),
                Rate("Delivers work on time."),
                OnlyAny(4, [0, 1], Long("What gets in the way of delivering on time?")),
                Rate("Is open to feedback."),
                Ticks("What are their strengths?", "Leadership", "Reliability", "Creativity", "Problem solving", "Teamwork"),
                Choice("Is there something they should improve?", "Yes", "No"),
                Only(8, 0, Long("What should they improve, and how could they?"))
            },
            "Thank you. Your feedback has been recorded."),

        new(
            "incident-report",
            "Incident report",
            "Record what happened. Questions about injuries and other types appear only when they apply.",
            AssessFormKind.Survey,
            "Operations",
            "Describe what happened as clearly as you can.",
            new List<AssessQuestionDto>
            {
                DatePick("When did it happen?", required: true),
                TimePick("At about what time?"),
                Dropdown("Where did it happen?", "Classroom", "Playground", "Corridor", "Office", "Outside the premises", "Other"),
                Choice("What kind of incident was it?", "Safety", "Health", "Damage to property", "Behaviour", "Other"),
                Only(3, 4, Short("Please describe the kind of incident.")),
                Choice("Was anyone hurt?", "Yes", "No"),
                Only(5, 0, Long("Who was hurt, and how?")),
                Long("What happened?"),
                Short("Your name")
            },
            "Thank you. Your report has been sent."),

        new(
            "support-satisfaction",
            "Support satisfaction",
            "Find out how a support request went and what is still open.",
            AssessFormKind.Survey,
            "Feedback",
            "Tell us how we did. It takes a minute.",
            new List<AssessQuestionDto>
            {
                Rate("How satisfied are you with the help you received?", required: true),
                Choice("Was your issue resolved?", "Yes", "Partly", "No"),
                OnlyAny(1, [1, 2], Long("What is still unresolved?")),
                Rate("How quickly did we reply?"),
                OnlyAny(3, [0, 1], Short("What slowed us down?")),
                Long("Anything else you would like to tell us?")
            },
            "Thank you for your feedback. It helps us support you better."),

        new(
            "quick-quiz",
            "Quick quiz",
            "Five marked questions to edit. The answers are already set, change them to yours.",
            AssessFormKind.Quiz,
            "Quizzes",
            "Choose the best answer for each question.",
            new List<AssessQuestionDto>
            {
                Quiz("What is 8 x 7?", 2, "54", "48", "56", "64"),
                Quiz("Which planet is closest to the sun?", 0, "Mercury", "Venus", "Earth", "Mars"),
                new AssessQuestionDto
                {
                    Type = "TrueFalse",
                    Text = "Water boils at 100 degrees Celsius at sea level.",
                    CorrectOptionIndex = 0,
                    Marks = 1,
                    IsRequired = true
                },
                new AssessQuestionDto
                {
                    Type = "ShortAnswer",
                    Text = "What is the capital city of Ghana?",
                    AcceptedAnswers = ["Accra"],
                    Marks = 1,
                    IsRequired = true
                },
                new AssessQuestionDto
                {
                    Type = "Essay",
                    Text = "In a few sentences, explain why we need to drink water.",
                    Marks = 3
                }
            })
    ];

    /// <summary>
    /// The prefix test is ordinal and case-sensitive, and a null id throws rather than returning
    /// null. For "builtin:event-rsvp" the slice after the 8 characters of Prefix gives
    /// "event-rsvp", which matches the RSVP template. An id without the prefix returns null at
    /// once, and a prefixed id with an unknown slug returns null through FirstOrDefault.
    /// </summary>
    public static Template? Find(string id) =>
        id.StartsWith(Prefix, StringComparison.Ordinal)
            ? All.FirstOrDefault(t => t.Slug == id[Prefix.Length..])
            : null;
}
