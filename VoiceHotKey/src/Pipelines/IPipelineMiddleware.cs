namespace VoiceHotKey.Pipelines;

/// <summary>
/// One step of a pipeline: works on the context before and/or after calling next.
/// </summary>
internal interface IPipelineMiddleware<T>
{
    Task<T> InvokeAsync(T context, PipelineDelegate<T> next);
}
