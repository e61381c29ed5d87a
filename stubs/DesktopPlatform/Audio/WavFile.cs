// Stand-in helper for the sound card: the Windows program records and plays through WASAPI; here
// sound is 16-bit PCM WAV data read from and written to files.
using System;
using System.IO;
using System.Text;

namespace VoiceHotKey.Desktop.Platforms.Audio;

/// <summary>
/// A 16-bit PCM WAV file: its format and its frames (one sample per channel).
/// </summary>
public sealed class WavFile
{
    public int SampleRate { get; }

    public int Channels { get; }

    /// <summary>
    /// Interleaved samples.
    /// </summary>
    public short[] Samples { get; }

    public int FrameCount => Samples.Length / Channels;

    public int DurationMs => (int)(FrameCount * 1000L / SampleRate);

    public WavFile(int sampleRate, int channels, short[] samples)
    {
        SampleRate = sampleRate;
        Channels = channels;
        Samples = samples;
    }

    public static WavFile Read(string path)
    {
        using var reader = new BinaryReader(File.OpenRead(path));
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
        {
            throw new InvalidDataException($"{path} is not a WAV file");
        }

        reader.ReadInt32();
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
        {
            throw new InvalidDataException($"{path} is not a WAV file");
        }

        int sampleRate = 0, channels = 0;
        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
        {
            var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
            var size = reader.ReadInt32();
            if (id == "fmt ")
            {
                var format = reader.ReadInt16();
                channels = reader.ReadInt16();
                sampleRate = reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt16();
                var bits = reader.ReadInt16();
                if (format != 1 || bits != 16)
                {
                    throw new NotSupportedException($"{path}: only 16-bit PCM WAV is supported");
                }

                reader.BaseStream.Seek(size - 16, SeekOrigin.Current);
            }
            else if (id == "data" && channels > 0)
            {
                size = (int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                var samples = new short[size / 2 / channels * channels];
                for (var i = 0; i < samples.Length; i++)
                {
                    samples[i] = reader.ReadInt16();
                }

                return new WavFile(sampleRate, channels, samples);
            }
            else
            {
                reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
            }
        }

        throw new InvalidDataException($"{path} has no WAV data");
    }

    public void Write(string path)
    {
        using var writer = new BinaryWriter(File.Create(path));
        var dataSize = Samples.Length * 2;
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + dataSize);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)Channels);
        writer.Write(SampleRate);
        writer.Write(SampleRate * Channels * 2);
        writer.Write((short)(Channels * 2));
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(dataSize);
        foreach (var sample in Samples)
        {
            writer.Write(sample);
        }
    }

    /// <summary>
    /// count frames from frame start on, going round to the beginning past the end.
    /// </summary>
    public short[] Frames(long start, long count)
    {
        var result = new short[count * Channels];
        for (long i = 0; i < count; i++)
        {
            Array.Copy(Samples, (start + i) % FrameCount * Channels, result, i * Channels, Channels);
        }

        return result;
    }

    /// <summary>
    /// Peak level, 0..1, of count frames from frame start on (going round past the end).
    /// </summary>
    public double Level(long start, long count)
    {
        var peak = 0;
        for (long i = 0; i < count * Channels; i++)
        {
            peak = Math.Max(peak, Math.Abs((int)Samples[(start * Channels + i) % Samples.Length]));
        }

        return peak / 32768d;
    }
}
