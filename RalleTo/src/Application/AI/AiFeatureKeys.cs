namespace RalleTo.Application.AI;

/// <summary>Module-gate keys for the AI features.</summary>
public static class AiFeatureKeys
{
    /// <summary>
    /// These strings are lookup keys; renaming one breaks every stored setting that uses the old
    /// text.
    /// </summary>
    public const string AiDraftingEnabled = "AiDraftingEnabled";
    public const string SupportCopilotEnabled = "SupportCopilotEnabled";
    public const string BeceQuestionBankEnabled = "BeceQuestionBankEnabled";

    /// <summary>
    /// Availability key for the admin "upload a spreadsheet" question importer,
    /// switched independently of AI question <c>Generate</c>.
    /// </summary>
    public const string AssessQuestionImportEnabled = "AssessQuestionImportEnabled";

    /// <summary>
    /// Lets the public, sign-in-less demo mount assessments. Off -> demo starts
    /// are blocked.
    /// </summary>
    public const string AssessDemoEnabled = "AssessDemoEnabled";
}
