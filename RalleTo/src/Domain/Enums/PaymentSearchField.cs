/*
 * FirstName is value 0 and the default; ReferenceNo is 4.
 */
namespace RalleTo.Domain.Enums;
public enum PaymentSearchField { FirstName, LastName, AdmissionNumber, BillNumber, ReferenceNo }
