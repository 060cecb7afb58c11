#nullable enable
namespace ZenbeZo.Core.Fees;

/// <summary>
/// A problem a fee file was found to have, reportable back to whoever uploaded it. Kind is the machine-facing category and Severity its weight; BillId/BillNumber/StudentName/AdmissionNumber are optional context where a finding is about a specific bill and/or student; Message is the full human sentence.
/// </summary>
public sealed record FeeFinding(string Kind, string Severity, Guid? BillId, string? BillNumber, string? StudentName, string? AdmissionNumber, string Message);
