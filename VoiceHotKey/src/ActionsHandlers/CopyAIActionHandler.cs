/*
 * Action handler for "CopyAI" whose activation step does nothing; on completion it opens a
 * recording pipeline context, attaches the activation context and runs the selected-text AI
 * pipeline with it.
 */
using System.Threading;
using System.Threading.Tasks;
using VoiceHotKey.Activation;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Settings;

namespace VoiceHotKey.ActionsHandlers;

internal class CopyAIActionHandler : IActionHandler
{
    public string Action { get; } = "CopyAI";
    private readonly PipelinesFactory _pipelinesFactory;

    public CopyAIActionHandler(PipelinesFactory pipelinesFactory)
    {
        _pipelinesFactory = pipelinesFactory;
    }

    public Task ActivateAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = new CancellationToken())
    {
        return Task.CompletedTask;
    }

    public async Task CompleteAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = new CancellationToken())
    {
        // The context is disposed when CompleteAsync returns, after the awaited pipeline has
        // finished.
        using var ctx = _pipelinesFactory.RecordingContext();
        ctx.ActivationContext = activationContext;
        await _pipelinesFactory.SelectedTextAIPipeline().InvokeAsync(ctx);
    }
}
