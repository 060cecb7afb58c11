/*
 * Holds one attachment's file name, MIME type and raw bytes.
 */
namespace EvvoRix.Email;

public record EmailAttachment(string FileName, string ContentType, byte[] Content);
