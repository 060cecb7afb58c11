/*
 * Four bill states; Pending is 0 and the default, and Cancelled is 3.
 */
namespace RalleTo.Domain.Enums;
public enum BillStatus { Pending, PartiallyPaid, Paid, Cancelled }
