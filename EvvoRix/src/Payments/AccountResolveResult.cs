/*
 * Account lookup outcome: a success flag, a message, and a nullable account number and name.
 */
namespace EvvoRix.Payments;

public record AccountResolveResult(
    bool Success,
    string Message,
    string? AccountNumber,
    string? AccountName);
