namespace VoiceHotKey.Pipelines;

/// <summary>
/// The rest of a pipeline, as seen by a middleware.
/// </summary>
internal delegate Task<T> PipelineDelegate<T>(T context);
