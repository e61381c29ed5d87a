/*
 * Defines the application's exception hierarchy, rooted at AppException. ApiErrorException records
 * the action, URL, error response and HTTP status of a failed call. Its license subclasses share
 * LicenseApiException, so callers can catch the whole license family or just one case. The
 * microphone, connectivity and cancel types cover failures that carry no server response.
 */
using System.Net;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Exceptions;

public class ApiErrorException : AppException
{
    public string Action { get; }
    public string Url { get; }
    public ErrorResponse ErrorResponse { get; }
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// The exception message comes from errorResponse.Message, so errorResponse must not be null or
    /// construction throws before the body runs.
    /// </summary>
    public ApiErrorException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode) : base(
        errorResponse.Message)
    {
        Action = action;
        Url = url;
        ErrorResponse = errorResponse;
        StatusCode = statusCode;
    }
}

public class AppException : ApplicationException
{
    public AppException()
    {
    }

    public AppException(string message) : base(message)
    {
    }

    public AppException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

public class MicrophoneException : AppException
{
    public MicrophoneException()
    {
    }

    public MicrophoneException(string message) : base(message)
    {
    }

    public MicrophoneException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// Derives from MicrophoneException, so a handler for that type also catches the offline case.
/// </summary>
public class MicrophoneOfflineException : MicrophoneException
{
    public MicrophoneOfflineException()
    {
    }

    public MicrophoneOfflineException(string message) : base(message)
    {
    }

    public MicrophoneOfflineException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

public class LicenseApiException : ApiErrorException
{
    public LicenseApiException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode) :
        base(action, url, errorResponse, statusCode)
    {
    }
}

public class LicenseExpiredApiException : LicenseApiException
{
    public LicenseExpiredApiException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode)
        : base(action, url, errorResponse, statusCode)
    {
    }
}

public class NoInternetConnectionException : AppException
{
    public NoInternetConnectionException()
    {
    }

    public NoInternetConnectionException(string message) : base(message)
    {
    }

    public NoInternetConnectionException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Uses the localized CheckInternetConnection text as the message and keeps the original
    /// exception as the inner one.
    /// </summary>
    public NoInternetConnectionException(Exception exception) : this(Resources.CheckInternetConnection, exception)
    {
    }
}

/// <summary>
/// Derives straight from ApiErrorException, so handlers for LicenseApiException do not catch it.
/// </summary>
public class NoOnlineFarmsException : ApiErrorException
{
    public NoOnlineFarmsException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode) :
        base(action, url, errorResponse, statusCode)
    {
    }
}

public class TrialEndApiException : LicenseApiException
{
    public TrialEndApiException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode) :
        base(action, url, errorResponse, statusCode)
    {
    }
}

public class UpgradePlanApiException : LicenseApiException
{
    public UpgradePlanApiException(string action, string url, ErrorResponse errorResponse, HttpStatusCode statusCode) :
        base(action, url, errorResponse, statusCode)
    {
    }

    /// <summary>
    /// Builds the exception without any HTTP exchange, using action "Custom", an empty Url and
    /// status Unauthorized. Handlers written for license API errors therefore also treat this
    /// locally raised case.
    /// </summary>
    public static UpgradePlanApiException Create(string message)
    {
        return new UpgradePlanApiException("Custom", string.Empty, new ErrorResponse("UpgradePlan", message, true), HttpStatusCode.Unauthorized);
    }
}

public class UserCancelException : AppException
{
    public UserCancelException()
    {
    }

    public UserCancelException(string message) : base(message)
    {
    }

    public UserCancelException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
