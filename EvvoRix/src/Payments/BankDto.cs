/*
 * Carries a bank's name, slug and code as an immutable positional record.
 */
namespace EvvoRix.Payments;

public record BankDto(string Name, string Slug, string Code);
