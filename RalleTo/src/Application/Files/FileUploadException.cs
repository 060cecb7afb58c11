namespace RalleTo.Application.Files;

/// <summary>
/// Raised when a file could not be written to storage; the message is safe to show to users.
/// </summary>
public class FileUploadException : Exception
{
    /// <summary>
    /// The inner exception keeps the storage error for logs while the message stays user-facing.
    /// </summary>
    public FileUploadException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
