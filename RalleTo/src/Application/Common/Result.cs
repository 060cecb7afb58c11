/*
 * Reports success or failure with error messages, and the generic form also carries a payload on
 * success.
 */
namespace RalleTo.Application.Common;

public class Result
{
    public bool Succeeded { get; init; }

    public string[] Errors { get; init; } = Array.Empty<string>();

    public static Result Success() => new() { Succeeded = true };

    public static Result Failure(params string[] errors) => new() { Succeeded = false, Errors = errors };
}

public class Result<T> : Result
{
    public T? Data { get; init; }

    public static Result<T> Success(T data) => new() { Succeeded = true, Data = data };

    /// <summary>
    /// The new keyword hides the base Failure, so Result&lt;T&gt;.Failure returns a typed result
    /// whose Data stays default.
    /// </summary>
    public static new Result<T> Failure(params string[] errors) => new() { Succeeded = false, Errors = errors };
}
