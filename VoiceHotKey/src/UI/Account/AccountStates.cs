/*
 * Steps of the account tab's sign-in flow.
 */
namespace VoiceHotKey.UI.Account;

public enum AccountStates
{
    Unauthorized,
    SubmitAuthRequest,
    Authorized
}
