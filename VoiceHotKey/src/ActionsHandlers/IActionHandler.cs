using System.Threading;
using System.Threading.Tasks;
using VoiceHotKey.Activation;

namespace VoiceHotKey.ActionsHandlers;

/// <summary>
/// Runs a hotkey action that does not record: ActivateAsync when the session starts, CompleteAsync
/// when it completes. Action is the exact action id.
/// </summary>
internal interface IActionHandler
{
    string Action { get; }

    Task ActivateAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default);

    Task CompleteAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default);
}
