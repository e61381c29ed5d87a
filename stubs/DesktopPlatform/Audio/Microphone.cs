// Stand-in for the system's microphone: the Windows program captures the sound card (WASAPI); here
// the one microphone hears the WAV file named by the environment variable VOICEHOTKEY_MICROPHONE,
// over and over. It is offline when the variable is unset or the file is missing.
using System;
using System.IO;
using VoiceHotKey.Platforms.Audio;

namespace VoiceHotKey.Desktop.Platforms.Audio;

/// <summary>
/// The microphone: each recording hears the file on from where the previous recording stopped
/// (from its start for the first one, and again when the variable names another file), going round
/// at its end.
/// </summary>
public sealed class Microphone : IAudioDevice
{
    public const string EnvironmentVariable = "VOICEHOTKEY_MICROPHONE";

    private static Microphone? _current;

    private WavFile? _sound;

    /// <summary>
    /// The frame the next recording starts at.
    /// </summary>
    public long Position { get; set; }

    public string Id { get; }

    public string Name => Path.GetFileNameWithoutExtension(Id);

    public bool Offline => !File.Exists(Id);

    private Microphone(string path)
    {
        Id = path;
    }

    /// <summary>
    /// The microphone the variable names now, or null when it is unset.
    /// </summary>
    public static Microphone? Current()
    {
        var path = Environment.GetEnvironmentVariable(EnvironmentVariable);
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        path = Path.GetFullPath(path);
        var current = _current;
        if (current?.Id != path)
        {
            current = new Microphone(path);
            _current = current;
        }

        return current;
    }

    /// <summary>
    /// What the microphone hears; throws when it is offline.
    /// </summary>
    public WavFile Sound()
    {
        return _sound ??= WavFile.Read(Id);
    }
}
