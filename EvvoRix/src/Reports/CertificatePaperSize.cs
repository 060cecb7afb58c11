namespace EvvoRix.Reports;

/// <summary>
/// Paper size for a certificate.
/// </summary>
public enum CertificatePaperSize
{
   /// <summary>
   /// Names are used as stored values; renaming or reordering them can break saved choices.
   /// </summary>
   A4,
   A5
}
