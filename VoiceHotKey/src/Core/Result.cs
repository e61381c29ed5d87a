/*
 * Holds either a success value or a failure message with an optional exception. The constructor is
 * private, so results are made only through the static factories. A failure may still carry a
 * partial value.
 */
namespace VoiceHotKey.Core;

class Result<T>
{
    public T? Value { get; }
    public bool IsSuccess { get; }
    public string? Error { get; }
    public Exception? Exception { get; }


    Result(T? value, bool isSuccess, string? error, Exception? exception = null)
    {
        Value = value;
        IsSuccess = isSuccess;
        Error = error;
        Exception = exception;
    }

    public static Result<T> Success(T value)
    {
        return new Result<T>(value, true, null);
    }

    public static Result<T> Failure(string error, T? value = default)
    {
        return new Result<T>(value, false, error);
    }

    public static Result<T> Failure(Exception exception, T? value = default)
    {
        // Error is taken from the exception's Message.
        return new Result<T>(value, false, exception.Message, exception);
    }

    public static Result<T> Failure(string error, Exception exception, T? value = default)
    {
        return new Result<T>(value, false, error, exception);
    }
}
