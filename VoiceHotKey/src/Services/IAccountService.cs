using System;
using System.Threading.Tasks;

namespace VoiceHotKey.Services;

/// <summary>
/// The account as the screens and the pipeline see it; AccountService implements it.
/// </summary>
public interface IAccountService
{
    bool IsTrial { get; }
    bool IsExpired { get; }
    bool IsAuthed { get; }
    bool CanBuySubscription { get; }
    bool CanManageSubscription { get; }
    bool AllowVideo { get; }

    Task<VoiceHotKeyService.UserResponse> SubmitCodeRequestAsync(Guid uuid, string code);
    string GetSubscribeLink();
    string GetManageSubscriptionLink();
    bool IsAISupported();
    Task<VoiceHotKeyService.AuthRequestResponse> AuthRequestAsync(string email);
    Task LogoutAsync();
    Task<VoiceHotKeyService.UserResponse> MeAsync();

    event EventHandler<AuthResult>? AuthCompleted;
}
