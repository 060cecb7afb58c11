/*
 * Week is value 0 and the default; Month is 1.
 */
namespace RalleTo.Domain.Enums;

public enum ChartBucket { Week, Month }
