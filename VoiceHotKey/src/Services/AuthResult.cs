/*
 * Outcome of a sign-in: the user and license, or the error; success means a user is present.
 */
#pragma warning disable CS8618

#region

using System;

#endregion

namespace VoiceHotKey.Services;

public record AuthResult(
    VoiceHotKeyService.UserDto? User,
    VoiceHotKeyService.UserLicenseDto? License,
    Exception? Error)
{
    public bool IsSuccess => User != null;
}
