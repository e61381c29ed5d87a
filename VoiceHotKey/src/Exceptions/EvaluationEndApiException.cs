/*
 * Gives a license API failure caused by an ended evaluation its own exception type, passing every
 * argument unchanged to the base.
 */
using System.Net;
using VoiceHotKey.Services;

namespace VoiceHotKey.Exceptions;

public class EvaluationEndApiException : LicenseApiException
{
    public EvaluationEndApiException(string action, string url, VoiceHotKeyService.ErrorResponse errorResponse, HttpStatusCode statusCode) 
        : base(action, url, errorResponse, statusCode)
    {
    }
}
