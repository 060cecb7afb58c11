namespace RalleTo.Application.Assess;

// The types the sitting-editor, reader and results records name. Nothing reads a value of them,
// so they carry no members.

public enum AssessAccessRequirement { }

public enum AssessStudentAccessScope { }

public enum AssessGradingMode { }

public enum AssessSplitSplatMode { }

public enum MarkingState { }

public sealed record PaperCueContent;

public sealed record SitFieldRule;

public sealed record AssessFeeLineDto;

public sealed record AssessPeerContingencyDto;
