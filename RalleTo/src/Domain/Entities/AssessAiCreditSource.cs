/*
 * Two credit sources; Plan is value 0 and the default.
 */
namespace RalleTo.Domain.Entities;

public enum AssessAiCreditSource { Plan, Pack }
