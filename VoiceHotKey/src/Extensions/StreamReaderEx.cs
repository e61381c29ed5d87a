/*
 * WaitAsync stops the wait on cancellation but not the underlying line read.
 */
namespace VoiceHotKey.Extensions;

static class StreamReaderEx
{
    public static async ValueTask<string?> ReadLineExAsync(this StreamReader reader, CancellationToken token)
    {
        return await reader.ReadLineAsync().WaitAsync(token);
    }
}
