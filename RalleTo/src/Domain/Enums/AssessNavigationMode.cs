/*
 * OnePage is value 0 and the default; OneAtATime is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessNavigationMode { OnePage, OneAtATime }
