/*
 * Handles the "ShowHistory" action: activation does nothing, and completion opens the History tab
 * by calling ApplicationViewModel.Show on the Avalonia UI thread.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using VoiceHotKey.Activation;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.ActionsHandlers;

internal class ShowHistoryActionHandler : IActionHandler
{
    public string Action { get; } = "ShowHistory";

    public Task ActivateAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default)
    {
        // Nothing happens at activation; the tab opens only when the action completes.
        return Task.CompletedTask;
    }

    [RequiresUnreferencedCode("Calls DynamicBehavior.")]
    public async Task CompleteAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default)
    {
        // Avalonia UI state is changed on the UI thread, so the call goes through the dispatcher,
        // and the await finishes once Show has run.
        await Dispatcher.UIThread.InvokeAsync(() => ApplicationViewModel.Show(MainWindowTabs.History));
    }
}
