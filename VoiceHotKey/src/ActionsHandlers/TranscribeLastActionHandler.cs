/*
 * Handles the TranscribeLast hotkey. Activation finishes at once. Completion builds a recording
 * context tied to the activation, runs the transcribe-last pipeline on it and awaits the result.
 */
using System.Threading;
using System.Threading.Tasks;
using VoiceHotKey.Activation;
using VoiceHotKey.Pipelines;

namespace VoiceHotKey.ActionsHandlers;

/// <summary>
/// Transcribes the newest recording again when the session completes; activation does nothing.
/// </summary>
internal class TranscribeLastActionHandler : IActionHandler
{
    public string Action { get; } = "TranscribeLast";
    private readonly PipelinesFactory _pipelinesFactory;

    public TranscribeLastActionHandler(PipelinesFactory pipelinesFactory)
    {
        _pipelinesFactory = pipelinesFactory;
    }

    public Task ActivateAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public async Task CompleteAsync(ActivationContext activationContext, ActivationContextItem activationContextItem, CancellationToken cancellationToken = default)
    {
        // The context is disposed only after the pipeline has reported completion. Build's finally
        // block reports completion even when a middleware throws, so disposal is always reached.
        using var ctx = _pipelinesFactory.RecordingContext();
        ctx.ActivationContext = activationContext;
        await _pipelinesFactory.TranscribeLastPipeline().InvokeAsync(ctx);
    }
}
