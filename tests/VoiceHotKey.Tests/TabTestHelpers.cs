using Xunit;
using Avalonia.Threading;

namespace VoiceHotKey.Tests;

/// <summary>
/// Waiting on the UI thread of a headless test, and a WAV file to transcribe.
/// </summary>
internal static class TabTestHelpers
{
    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// One second of a 440 Hz tone, 16 kHz mono 16-bit PCM.
    /// </summary>
    public static string WriteWav()
    {
        const int rate = 16000;
        var path = Path.Combine(Path.GetTempPath(), $"vhk-{Guid.NewGuid():N}.wav");
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8);
        writer.Write(36 + rate * 2);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(rate * 2);
        for (var i = 0; i < rate; i++)
        {
            writer.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 10000));
        }

        return path;
    }
}
