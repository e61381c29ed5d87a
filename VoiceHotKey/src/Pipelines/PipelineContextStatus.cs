/*
 * The stages a pipeline context reports. A later SetError keeps Cancelled.
 */
namespace VoiceHotKey.Pipelines;

internal enum PipelineContextStatus
{
    Idle,
    Recording,
    Transcribing,
    AI,
    Completed,
    Cancelled,
    Error
}
