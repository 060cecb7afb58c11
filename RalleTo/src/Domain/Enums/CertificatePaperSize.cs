/*
 * A4 is value 0 and the default; A5 is 1.
 */
namespace RalleTo.Domain.Enums;

public enum CertificatePaperSize { A4, A5 }
