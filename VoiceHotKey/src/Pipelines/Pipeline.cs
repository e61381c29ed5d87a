namespace VoiceHotKey.Pipelines;

/// <summary>
/// A built pipeline: runs off the caller's thread and always calls onCompleted with the context,
/// even after an exception nothing caught.
/// </summary>
internal delegate void Pipeline<T>(T context, Action<T> onCompleted);

internal static class PipelineExtensions
{
    public static Task<T> InvokeAsync<T>(this Pipeline<T> pipeline, T context)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        pipeline(context, c => tcs.TrySetResult(c));
        return tcs.Task;
    }
}
