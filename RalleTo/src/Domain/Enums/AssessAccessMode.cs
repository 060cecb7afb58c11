/*
 * Four access modes; SeatCodes is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AssessAccessMode { SeatCodes, SharedCode, SchoolStudents, Open }
