namespace VoiceHotKey.Pipelines;

/// <summary>
/// What a status listener needs of the context that raised the change.
/// </summary>
internal interface IPipelineContext
{
    Guid Guid { get; }
}
